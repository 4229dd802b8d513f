/*
 * Passes the exiting collider's game object to the inherited trigger delegate, but only when that
 * object has the configured tag.
 */
using UnityEngine;

public class AkTriggerExitForTag : AkTriggerExit
{
    [SerializeField]
    string _tagName = "PlayerTrigger";

    private void OnTriggerExit(Collider in_other)
    {
        if (triggerDelegate != null && in_other.gameObject.CompareTag(_tagName))
        {
            triggerDelegate(in_other.gameObject);
        }
    }
}
