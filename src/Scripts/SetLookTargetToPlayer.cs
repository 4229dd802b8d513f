/*
 * At Start, aims a LookAtTarget on this object at the player's child transform named LookAtBone,
 * searched recursively.
 */
using Melbetix.SuperLucky.Camera;
using UnityEngine;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.Gameplay.Player;

public class SetLookTargetToPlayer : MonoBehaviour {
  private LookAtTarget _target;

  public string LookAtBone = "Bone Head";

  private void Start() {
    if (this._target == null) {
      _target = this.GetComponent<LookAtTarget>();
    }

    if (this._target == null) {
      return;
    }

    // This is checked only once, so a player that appears after Start is never targeted.
    if (PlayerController.Instance != null) {
      this._target.LookTarget = HelperFunctions.FindChildObjectRecursive(PlayerController.Instance.gameObject.transform, LookAtBone);
    }
  }
}
