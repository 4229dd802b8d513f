using UnityEngine;
using System.Collections;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;

public class TeleportPlayerToSafety : MonoBehaviour
{
	bool _teleporting;
	
	// Update is called once per frame
	void Update ()
	{
		PlayerController thePlayer = PlayerController.Instance;
		if (thePlayer == null) return;
		if (!thePlayer.DoubleJumpUsed && !thePlayer.AttackController.IsStomping) return;
		
		// if we're not in the hole, bail
		if (thePlayer.transform.position.y > thePlayer.LastGroundContactPosition.y - 1.0f) return;
		
		// if player didn't press jump, bail
		if (!thePlayer.Input.JumpDown) return;
		
		// if the player only just pressed jump, bail
		if (Time.time < thePlayer.LastJump + thePlayer.Input.JumpPressDuration) return;
		
		// if we're still over ground, bail
		if (Physics.Raycast(thePlayer.transform.position, Vector3.down, 10.0f)) return;
		
		if (!_teleporting)
		{
			_teleporting = true;
			StartCoroutine(DoTeleportRoutine());
		}
	}
	
	IEnumerator DoTeleportRoutine()
	{
		var player = PlayerController.Instance;
		player.Input.InputEnabled = false;
		player.MovementEnabled = false;
		EffectUtil.PlayEffect(player, "Teleport_Out", enableLighting: false);		
		
		yield return new WaitForSeconds(1.0f);
		player.Warp(player.LastGroundContactPosition);
		CameraMotor.Instance.FadeIn(0.25f, 0f, true);
		EffectUtil.PlayEffect(player, "Teleport_In", enableLighting: false);
		player.Input.InputEnabled = true;
		player.MovementEnabled = true;
		_teleporting = false;
	}
}
