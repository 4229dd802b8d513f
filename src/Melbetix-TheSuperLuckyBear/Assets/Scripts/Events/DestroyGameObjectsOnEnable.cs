/*
 * On Start, adds a SelfDestruct component to every listed object and copies this component's
 * Delay, ScaleOut and effect name into each, so all share one setting.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Events
{
    public class DestroyGameObjectsOnEnable : MonoBehaviour
    {
        public GameObject[] DestroyTheseObjects;
        public string DestroyEffect;
        public float Delay = 4.0f;
        public bool ScaleOut = true;

        private void Start()
        {
            foreach (GameObject obj in DestroyTheseObjects)
            {
                SelfDestruct destVFX = obj.AddComponent<SelfDestruct>();
                destVFX.Delay = Delay;
                destVFX.ScaleOut = ScaleOut;
                destVFX.SelfDestructEffect = DestroyEffect;
            }
        }
    }
}
