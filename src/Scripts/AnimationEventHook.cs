/*
 * Relays a named animation-event method call up the object's parent chain.
 */
using UnityEngine;

public class AnimationEventHook : MonoBehaviour
{
    public void Send(string methodName)
    {
        this.gameObject.SendMessageUpwards(methodName, null, SendMessageOptions.DontRequireReceiver);
    }
}
