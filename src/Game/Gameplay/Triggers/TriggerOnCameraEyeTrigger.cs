/*
 * Tracks the colliders tagged PlayerEye that are inside this trigger volume. It turns Unity's
 * enter and exit messages into a per-eye hook, plus a hook for the first eye in and one for the
 * last eye out, which subclasses override. Repeated enters are ignored, and so are exits of
 * colliders that were never tracked.
 */
using System.Collections.Generic;
using UnityEngine;

public abstract class TriggerOnCameraEyeTrigger : Element
{
	private List<Collider> Eyes = new List<Collider>();

	private void HandleEyeEnter(Collider eye)
	{
		if (eye != null && !Eyes.Contains(eye))
		{
			Eyes.Add(eye);
			// If OnEyeEnter throws, the exception is logged rather than rethrown, so
			// OnFirstEyeEnter still runs.
			try
			{
				OnEyeEnter();
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
			if (Eyes.Count == 1)
			{
				OnFirstEyeEnter();
			}
		}
	}

	private void HandleEyeExit(Collider eye)
	{
		// Remove returns false for a collider that was never added, so a stray exit fires no
		// hooks.
		if (eye != null && Eyes.Remove(eye))
		{
			try
			{
				OnEyeExit();
			}
			catch (System.Exception exception)
			{
				Debug.LogException(exception);
			}
			if (Eyes.Count == 0)
			{
				OnLastEyeExit();
			}
		}
	}

	protected virtual void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("PlayerEye"))
		{
			HandleEyeEnter(other);
		}
	}

	protected virtual void OnTriggerExit(Collider other)
	{
		if (other.CompareTag("PlayerEye"))
		{
			HandleEyeExit(other);
		}
	}

	protected virtual void OnEyeEnter()
	{
	}

	protected virtual void OnEyeExit()
	{
	}

	protected virtual void OnFirstEyeEnter()
	{
	}

	protected virtual void OnLastEyeExit()
	{
	}
}
