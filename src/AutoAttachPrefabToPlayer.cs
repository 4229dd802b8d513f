/*
 * Puts an instance of Prefab under a named bone of the player, waiting for the "player_created"
 * event if no player exists yet at Start.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Events;
using UnityEngine;
 
public class AutoAttachPrefabToPlayer : MonoBehaviour {
	public GameObject Prefab;
	public string BoneName;
	public Vector3 OffsetPosition = Vector3.zero;
 
	private void Start() {
		var pc = PlayerController.Instance;
		if (pc == null) {
			GlobalEvents.Node.RegisterEventHandler("player_created", OnPlayerCreated);
		}
		else {
			AttachPrefab();
		}
	}
 
	private void OnPlayerCreated() {
		// The handler is removed first, so the prefab is attached only once.
		GlobalEvents.Node.RemoveEventHandler("player_created", OnPlayerCreated);
		AttachPrefab();
	}
 
	private Transform GetBone(Transform t, string childName) {
		var child = t.FindChildObject(childName);
		// If the bone isn't found, the player's root transform is used.
		return child != null ? child : t;
	}
 
	private void AttachPrefab() {
		var t = PlayerController.Instance.transform;
		var bone = GetBone(t, BoneName);
		var instance = Instantiate(Prefab);
		if (instance != null) {
			// With false, the prefab keeps its own local position, so OffsetPosition is added on
			// top of it.
			instance.transform.SetParent(bone, false);
			instance.transform.localPosition += OffsetPosition;
		}
	}
}
