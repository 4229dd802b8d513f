/*
 * Switches on one target object once DelayTime has passed after Start, scheduling the call through
 * HelperFunctions.DelayAction with this component as its host.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Startup
{
    public class ActivateObjectAfterDelay : MonoBehaviour 
    {
        public GameObject ToSetActive;
        public float DelayTime = 1;
		
        void Start () 
        {
            HelperFunctions.DelayAction(this, SetTargetActive, DelayTime);
        }
		
        void SetTargetActive ()
        {
            // A null target turns the delayed call into a no-op.
            if (ToSetActive != null) 
            {
                ToSetActive.SetActive(true);
            }
        }
    }
}
