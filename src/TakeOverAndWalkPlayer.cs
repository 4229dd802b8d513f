/*
 * Scripted entrance that takes over the player, places them at a start anchor facing an end
 * anchor, opens a door and walks them to the end anchor before closing the door, waving and
 * handing control back. TakeControl does the one-time setup and schedules the door opening. Update
 * drives the walk each frame and, on arrival, sets _ending and schedules CloseDoor and
 * ReleaseControl. ReleaseControl undoes the position lock, forced head look and _ending, and
 * OnDisable calls it if control is still held. With TriggerOnStart the sequence starts by itself
 * only when no checkpoint exists, and the same condition suppresses the player's own wave.
 */
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class TakeOverAndWalkPlayer : PlayerControlOverride
{
	public Transform StartAnchor;
	public Transform EndAnchor;
	public Animator DoorAnimator;
	public string OpenTrigger;
	public string CloseTrigger;
	public string WaveEffect;
	public float WalkSpeed = 3f;
	public string OpenEffect = "HomeDoor";
	public float StartDelay = 1f;
	/// <summary>
	/// Counted from _controlBeginTime, not from the door opening: with StartDelay 1 and
	/// MoveDelayAfterOpen 1, walking starts as the door opens.
	/// </summary>
	public float MoveDelayAfterOpen = 1f;
	public float CloseDelayAfterEndMove = 1f;
	/// <summary>
	/// Seconds between arriving and ReleaseControl running.
	/// </summary>
	public float EndDelay;
	public bool TriggerOnStart;
	public bool StartAtPlayerPosition;
	public bool TakeOverCamera = true;
	public bool FaceCameraOnWave;
	public bool FaceCameraOnStart;
	public bool ReleaseControlOnApproach = true;

	public string WaveTrigger;

	private float _controlBeginTime;

	/// <summary>
	/// Set on arrival so Update stops steering while the delayed release is pending; the camera
	/// freeze still runs.
	/// </summary>
	private bool _ending;

	private PlayerHeadLookController _headLook;

	private void Awake()
	{
		Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler<PlayerVisualController.ShouldThePlayerReallyWave>(OnWaveQuestion);
	}

	/// <summary>
	/// Runs as a coroutine so it can wait frame by frame until the player exists.
	/// </summary>
	private System.Collections.IEnumerator Start()
	{
		if (TriggerOnStart)
		{
			while (PlayerController.Instance == null)
			{
				yield return null;
			}
			if (CheckpointManager.HasCheckpoint)
				yield break;
			TakeControl();
		}
	}

	private void OpenDoor()
	{
		if (DoorAnimator == null)
			return;
		if (!string.IsNullOrEmpty(OpenTrigger))
		{
			DoorAnimator.SetTrigger(OpenTrigger);
		}
		EffectUtil.PlayEffect(DoorAnimator, OpenEffect);
	}

	private void OnWaveQuestion(PlayerVisualController.ShouldThePlayerReallyWave shouldWave)
	{
		// Same condition as Start, so the wave is suppressed only when this sequence will run.
		if (TriggerOnStart && !CheckpointManager.HasCheckpoint)
			shouldWave.DoNotWave();
	}

	private void CloseDoor()
	{
		if (DoorAnimator != null && !string.IsNullOrEmpty(CloseTrigger))
		{
			DoorAnimator.SetTrigger(CloseTrigger);
		}
	}

	private void OnDisable()
	{
		if (IsControllingPlayer)
			ReleaseControl();
	}

	/// <summary>
	/// Declared with new, so calls through a PlayerControlOverride reference run the base method
	/// and skip this setup.
	/// </summary>
	public new void TakeControl()
	{
		if (StartAtPlayerPosition && PlayerController.Instance != null)
		{
			// Replaces the anchor field with the player's own transform, so the start is wherever
			// the player stands.
			StartAnchor = PlayerController.Instance.transform;
		}
		if (StartAnchor == null)
			return;
		if (EndAnchor == null)
			return;

		_controlBeginTime = Time.time;

		base.TakeControl();

		// The base call may not grant control, in which case nothing is moved.
		if (IsControllingPlayer)
		{
			HelperFunctions.DelayAction(this, OpenDoor, StartDelay);
			var player = PlayerController.Instance;
			player.AddPositionLock(this);
			player.SetTargetXZVelocity(Vector3.zero);
			player.transform.position = StartAnchor.position;
			var diff = EndAnchor.position - StartAnchor.position;
			// Flattening keeps the facing rotation level when the anchors differ in height.
			diff.y = 0;
			player.transform.rotation = Quaternion.LookRotation(diff);

			_headLook = player.GetComponent<PlayerHeadLookController>();

			if (TakeOverCamera)
			{
				CameraMotor.WarpAndFreeze(EndAnchor.position, false, true);
			}
			if (FaceCameraOnStart && null != _headLook)
			{
				_headLook.ForcedLookTarget = CameraMotor.Instance.CenterAnchor;
			}
		}
	}

	public new void ReleaseControl()
	{
		PlayerController player = PlayerController.Instance;
		if (player != null)
		{
			player.RemovePositionLock(this);
			player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);

			if (null != _headLook)
			{
				_headLook.ForcedLookTarget = null;
			}
		}
		_ending = false;

		base.ReleaseControl();
	}

	private void Update()
	{
		if (IsControllingPlayer && TakeOverCamera)
		{
			// Done before the _ending check, so the camera stays pinned during the wave and delay.
			CameraMotor.WarpAndFreeze(EndAnchor.position, false, true);
		}

		if (_ending)
			return;

		if (IsControllingPlayer)
		{
			PlayerController player = PlayerController.Instance;

			if (StartAnchor == null || EndAnchor == null)
			{
				// something's gone wrong
				ReleaseControl();
				return;
			}

			if (TakeOverCamera)
				CameraMotor.Instance.FreezeTime = Time.time;

			player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);

			if (Time.time < _controlBeginTime + MoveDelayAfterOpen)
				return;

			var goal = EndAnchor.position - player.transform.position;
			goal.y = 0;

			// 0.1 is a squared distance, about 0.32 units.
			if (goal.sqrMagnitude > 0.1f)
			{
				player.SetTargetXZVelocity(goal.normalized * WalkSpeed);

				player.transform.rotation = Quaternion.LookRotation(goal);
			}
			else
			{
				player.SetTargetXZVelocity(goal);
			}

			// Steps at most WalkSpeed times deltaTime, e.g. 3 × 0.02 = 0.06 units per frame,
			// without overshooting.
			player.transform.position = Vector3.MoveTowards(player.transform.position, EndAnchor.position, WalkSpeed * Time.deltaTime);
			player.OverrideLastGroundContactPosition(player.transform.position);

			var diff = EndAnchor.position - player.transform.position;
			diff.y = 0;
			if (diff.sqrMagnitude < 0.1f && ReleaseControlOnApproach)
			{
				player.transform.position = EndAnchor.position;
			}

			int groundLayerMask = ~0;
			RaycastHit ground;
			// Ray starts 0.25 above and reaches 0.5 down, so the player snaps to ground within
			// 0.25 units either way, on any layer.
			if (Physics.Raycast(player.transform.position + Vector3.up * 0.25f, Vector3.down, out ground, 0.5f, groundLayerMask))
			{
				player.transform.position = ground.point;
			}

			// Uses the distance measured before the ground snap.
			if (diff.sqrMagnitude < 0.1f && ReleaseControlOnApproach)
			{
				// wave and command release
				HelperFunctions.DelayAction(this, CloseDoor, CloseDelayAfterEndMove);
				_ending = true;
				player.SetTargetXZVelocity(Vector3.zero);
				if (!string.IsNullOrEmpty(WaveTrigger))
				{
					player.VisualController.SetAnimTrigger(WaveTrigger);
				}
				if (FaceCameraOnWave)
				{
					var camPos = CameraMotor.Instance.CenterAnchor.position - player.transform.position;
					camPos.y = 0;
					player.VisualController.SetLookForward(camPos);
				}

				EffectUtil.PlayEffect(player, WaveEffect, false, false);
				if (null != _headLook && FaceCameraOnWave)
				{
					_headLook.ForcedLookTarget = CameraMotor.Instance.CenterAnchor;
				}
				HelperFunctions.DelayAction(this, ReleaseControl, EndDelay);
			}
		}
	}
}
