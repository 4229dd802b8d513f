/*
 * Rotates a body part toward the rotation its FlyingBugController last aimed for, smoothed over
 * time and limited to MaximumRotation degrees from its rest pose under its parent. A repeated
 * delayed check decides whether the part is near enough to animate.
 */
using UnityEngine;

public class FlyingBugBodyPartLookController : MonoBehaviour
{
	public FlyingBugController Controller;

	public float MaximumRotation = 45f;

	public float LerpSpeed = 8f;

	private Quaternion _initialLocalRotation;

	private Quaternion _lastRotation;

	private Quaternion _baseRotation;

	public bool InVisualSimulationRange { get; private set; }

	private void CheckSimulationRange()
	{
		InVisualSimulationRange = HelperFunctions.ShouldVisuallySimulate(this);
	}

	private void Start()
	{
		_baseRotation = base.transform.localRotation;
		_lastRotation = base.transform.rotation;
		if (Controller == null)
		{
			Controller = HelperFunctions.FindComponent<FlyingBugController>(this);
		}
		// Stores the part's orientation relative to the bug, so the target keeps that same offset.
		_initialLocalRotation = Quaternion.Inverse(Controller.transform.rotation) * base.transform.rotation;
		DelayedWork.AddRepeated(new DelayedWorkAction(this, delegate
		{
			CheckSimulationRange();
		}, null), 100);
	}

	private void LateUpdate()
	{
		if (InVisualSimulationRange && Controller != null)
		{
			_lastRotation = Quaternion.Lerp(_lastRotation, Controller.LastTargetRotation * _initialLocalRotation, LerpSpeed * Time.deltaTime);
			// The rest pose is the parent's current rotation combined with the starting local
			// rotation; RotateTowards then limits the swing to MaximumRotation degrees.
			Quaternion baseRotation = base.transform.parent.rotation * _baseRotation;
			base.transform.rotation = Quaternion.RotateTowards(baseRotation, _lastRotation, MaximumRotation);
		}
	}
}
