/*
 * Forwards an OnLockComplete message to Target and its ancestors, and does nothing when Target is
 * unset.
 */
using UnityEngine;

public class SendMessageOnLockComplete : MonoBehaviour
{
	public GameObject Target;

	void OnLockComplete()
	{
		if(Target == null)
		{
			return;
		}

		Target.SendMessageUpwards("OnLockComplete", SendMessageOptions.DontRequireReceiver);
	}
}
