using Melbetix.Unity.Debug;
using UnityEngine;
 
/// <summary>
/// Spawns one copy of _prefab next to this object on Awake or Start, then removes this component.
/// The counts read the prefab, so templates can sum them before anything spawns.
/// </summary>
public class AutoAttachPrefab : MonoBehaviour, IGrantShimmers {
	public enum AttachPhaseType {
		OnAwake,
		OnStart
	}
 
	public bool IgnoreOffsetPosition = false;	// UHHH poorly named, it actually replaces the start position but maintains position and rotation at spawn.
	[SerializeField]
	private GameObject _prefab;
	[SerializeField]
	private AttachPhaseType _attachPhase = AttachPhaseType.OnStart;
 
	public int ShimmerSpawnCount {
		get { return HelperFunctions.CountShimmersInPrefab(_prefab); }
	}
	// for the template overhaul
	public int SpecialSpawnCount {
		get { return HelperFunctions.CountSpecialsInPrefab(_prefab); }
	}
 
	private void Awake() {
		// if we're disabled, exit out here.
		if (!enabled) return;
 
		if (_attachPhase == AttachPhaseType.OnAwake) {
			AttachPrefab();
		}
	}

	private void AttachPrefab() {
		if (_prefab != null) {
			var localOffset = _prefab.transform.localPosition;
			Vector3 startPos;
			Quaternion startRot;
			// if ignoreoffsetpos is set: keep the initial position where this thing was in the template editor, and use its rotation once spawned
			// else: spawn it in the world at the same position and rotation, and use the initial transform as an offset (position and local rot added)
			if (IgnoreOffsetPosition) {
				startPos = transform.position;
				startRot = _prefab.transform.rotation;
			}
			else {
				startPos = transform.TransformPoint(localOffset);
				startRot = transform.rotation * _prefab.transform.localRotation;
			}
			// Returning here skips DestroyImmediate, so the component stays but nothing retries
			// the spawn.
			if (float.IsNaN(startPos.x) || float.IsNaN(startPos.y) || float.IsNaN(startPos.z)) {
				DebugMelbetix.LogError("INVALID POSITION: " + startPos); // just cancel
				return;
			}
			if (ValidateInMode.CheckObjectIsValid(_prefab)) {
				var spawned = Instantiate(_prefab, startPos, startRot);
				// make sure to use the detach and follow parent script if it's present; this kinda fixes the position snapping when spawning a prefab (that has them) in the editor
				var detachScript = spawned.GetComponent<DetachAndFollowParent>();
				if (detachScript != null) {
					detachScript.ActuallyUseThisParentInstead = transform;	// in case we're being spawned in via a template 
				}
				else {
					// Parenting after Instantiate keeps the world pose computed above.
					spawned.transform.parent = transform;
				}
			}
		}
		// Removes only this component, also when _prefab is null or fails validation, so it
		// attaches at most once. Run from Awake, it also stops Start from being called.
		DestroyImmediate(this);
	}

	private void Start() {
		// Unity calls Start only on enabled components, so unlike Awake no enabled check is
		// needed.
		if (_attachPhase == AttachPhaseType.OnStart) {
			AttachPrefab();
		}
	}
}
