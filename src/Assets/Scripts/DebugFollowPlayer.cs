/*
 * Keeps this object at Offset from the player.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;
using Melbetix.SuperLucky.Gameplay;

public class DebugFollowPlayer : MonoBehaviour {
  public Vector3 Offset = Vector3.zero;

  private void Start() {

  }

  /// <summary>
  /// Running in LateUpdate reads the player's position after Update movement this frame.
  /// </summary>
  private void LateUpdate() {
    var instance = PlayerController.Instance;
    if (instance != null) {
      transform.position = instance.transform.position + Offset;
    }
  }
}
