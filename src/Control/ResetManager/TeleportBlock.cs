/*
 * Warps a player who touches this block's collider to a target transform, optionally only while
 * they are stomping. Start registers a collision handler that calls WarpPlayer, which starts the
 * PerformWarp coroutine only when a target is assigned. The coroutine disables the colliders on
 * both ends and optionally pulls the player onto the block with a scale pulse. It then warps and
 * launches the player, fades the camera in, and restores the colliders after a delay.
 */
using UnityEngine;
using System.Collections;
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay;

public class TeleportBlock : MonoBehaviour
{
	[SerializeField]
	private Transform _target;
	[SerializeField]
	private bool _requiresPounce;
	[SerializeField]
	private bool _instantlyWarp;
	[SerializeField]
	private float _warpDelay = 1f;
	[SerializeField]
	private float _warpEndDelay = 0.75f;
	[SerializeField]
	private float _playerTweenDuration = 0.25f;
	[SerializeField]
	private float _tweenScale = 1.25f;
	[SerializeField]
	private float _tweenScaleDuration = 0.25f;
	[SerializeField]
	private bool _launchPlayerForward = true;

	private void Start()
    {
		this.RegisterEventHandler<PlayerCollisionEvent>((e) => {
			if(e.Other == GetComponent<Collider>())
            {
				// Without _requiresPounce, any contact with this collider warps; with it, only a
				// stomping player does.
				if(!_requiresPounce || e.Controller.AttackController.IsStomping)
					this.WarpPlayer(e.Controller);
			}
		});
	}

	private void ToggleColliders(bool state)
    {
		if (GetComponent<Collider>() != null)
			GetComponent<Collider>().enabled = state;

		if(_target != null && _target.GetComponent<Collider>() != null)
			_target.GetComponent<Collider>().enabled = state;
	}

	private IEnumerator PerformWarp(PlayerController player)
    {
		// Both colliders stay off until the end of the routine, so the player landing at the
		// target cannot bounce straight back through it.
		this.ToggleColliders(false);
		if(player.AttackController.IsStomping)
			player.EndStomp();

		Vector3[] scalePath = null;

		if (!_instantlyWarp)
		{
			// The scale goes 1 → _tweenScale → 1 (peak 1.25 by default). It is declared outside
			// this branch because the target reuses it below, which only happens when this branch
			// ran.
			scalePath = new Vector3[] { Vector3.one, Vector3.one * _tweenScale, Vector3.one };
			// With defaults the pull lasts 0.25s but the wait is 1s, so the player rests frozen on
			// the block for about 0.75s before warping.
			player.MovementEnabled = false;
			Go.to(player.transform, _playerTweenDuration, new GoTweenConfig().position(transform.position).setEaseType(GoEaseType.Linear));
			Go.to(transform, _tweenScaleDuration, new GoTweenConfig().scalePath(new GoSpline(scalePath)));
			yield return new WaitForSeconds(_warpDelay);
			player.MovementEnabled = true;
		}
		
		player.Warp(_target.transform.position);
		// Launches along this block's forward axis, or straight up when _launchPlayerForward is
		// off.
		player.ForceJump(_launchPlayerForward ? transform.forward : Vector3.up);
		CameraMotor.Instance.FadeIn(0.25f, 0);

		if(!_instantlyWarp)
			Go.to(_target, _tweenScaleDuration, new GoTweenConfig().scalePath(new GoSpline(scalePath)));

		yield return new WaitForSeconds(_warpEndDelay);
		this.ToggleColliders(true);
	}

	private void WarpPlayer(PlayerController player)
    {
		if(_target != null)
			StartCoroutine(this.PerformWarp(player));
	}

	private void OnDrawGizmos()
    {
		if(_target != null)
        {
			Gizmos.color = Color.cyan;
			Gizmos.DrawLine(transform.position, _target.transform.position);
			Gizmos.color = Color.red;
			Gizmos.DrawRay(_target.transform.position, _target.transform.forward * 2f);
        }
    }
}
