/*
 * The component's enabled flag records whether a GameObject still counts as present for
 * GroupActivationController.
 */
using UnityEngine;

public class GroupActivationMember : MonoBehaviour {
	public bool PrimeAndPlayEffectOnEnable = true;

	/// <summary>
	/// Disables the marker rather than destroying it, so IsAround reports false from then on.
	/// </summary>
	public static void Remove (GameObject go) {
		HelperFunctions.EnsureComponent<GroupActivationMember>( go ).enabled = false;
	}
	public static void Remove (Component comp) {
		Remove( comp.gameObject );
	}


	/// <summary>
	/// Null counts as gone. A GameObject with no marker gets one added and counts as present.
	/// </summary>
	public static bool IsAround (GameObject go) {
		if (go != null) {
			var member = go.GetComponent<GroupActivationMember>();
			if (member != null) {
				return member.enabled;
			} else {
				go.AddComponent<GroupActivationMember>();
				return true;
			}
		}
		return false;
	}
	public static bool IsAround (Component comp) {
		return IsAround( comp.gameObject );
	}

	void Start () {

	}
}
