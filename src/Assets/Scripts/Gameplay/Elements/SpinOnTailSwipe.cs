/*
 * Spins an object about its up axis when the player tail-swipes it, up to MaximumTriggers times,
 * after which a swipe only rocks it. Each trigger sets full speed, sends SendTrigger, plays the
 * effect and animation, and saves the count to the checkpoint. Update then decays the speed and
 * also turns the object in proportion to its own movement. PlatformActionEvent messages mark when
 * spinning begins and ends.
 */
using UnityEngine;
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.EditorHelpers;

public class SpinOnTailSwipe : TriggerOnPlayerCollision
{
	public float SpinSpeed = 360f * 3f;
	public float ReverseSpinSpeed = 360f * 3f / 4f;
	[SharedTrigger(VisualLinkType.Trigger, true)]
	public string SendTrigger;
	public float SpinSpeedReductionPerSecond = 360f * 3f;
	public float SpinSpeedReductionDelay = 0.35f;
	public Vector3 MovementAxis = Vector3.up;
	public float SpinSpeedPerUnitOfMovement = 90f;
	public int MaximumTriggers;
	public GameObject BonkObject;
	public float BonkTime = 0.25f;
	public string SpinEffect;
	public string SpinFailEffect;
	public Animator SpinAnimator;
	public float SpinAnimResetDuration = 1f;
	public string SpinAnimationTrigger;
	public string SpinResetTrigger;
	public GameObject SpinEffectToEnable;
	
	private float _currentSpinSpeed;
	private float _lastTrigger;
	private Vector3 _lastPosition;
	private int _currentTrigger;
	private Vector3 BonkScaleStart;
	private Vector3 BonkScaleTarget;
	private bool _wasSpinning;
	private bool _reverseSpin;
	
	private void Start()
	{
		if (BonkObject != null)
		{
			BonkScaleStart = BonkObject.transform.localScale;
			BonkScaleTarget = BonkScaleStart * 1.25f;
		}
		_lastPosition = transform.position;
		if (SpinSpeedReductionDelay > 0f)
		{
			// Puts the last trigger far enough back that the decay delay has already elapsed at
			// time zero.
			_lastTrigger = -SpinSpeedReductionDelay;
		}
		
		if (MaximumTriggers > 0)
		{
			int savedTrigger;
			if (CheckpointManager.TryGetResetInfo(this, out savedTrigger) && savedTrigger > 0)
			{
				// Trigger increments the count back to the saved value, so a restored object
				// replays one spin and keeps its used-up count.
				_currentTrigger = savedTrigger - 1;
				Trigger();
			}
		}
	}

	protected override void OnPlayerEnter(PlayerController player)
	{
		if (IsTriggerTailSwipe && !player.AttackController.IsStomping)
		{
			if (BonkObject != null)
			{
				BonkObject.transform.localScale = BonkScaleTarget;
				iTween.ScaleTo(BonkObject, iTween.Hash("scale", BonkScaleStart, "time", BonkTime, "easetype", "easeOutBounce"));
			}

			// A MaximumTriggers of zero or less means unlimited triggers.
			if (MaximumTriggers <= 0 || _currentTrigger < MaximumTriggers)
			{
				Trigger();
			}
			else if (MaximumTriggers > 0)
			{
				//Ignore speed and instead play a small bounce.
				_currentSpinSpeed = 0f;
				// Rocks 60 degrees about local up, then back to the rotation captured here, taking
				// 0.15 s each way.
				Quaternion awayFromPlayer = transform.localRotation * Quaternion.AngleAxis(60f, Vector3.up);
				GoTweenChain chain = new GoTweenChain();
				chain.autoRemoveOnComplete = true;
				chain.append(new GoTween(this.transform, 0.15f, new GoTweenConfig().localRotation(awayFromPlayer)));
				chain.append(new GoTween(this.transform, 0.15f, new GoTweenConfig().localRotation(transform.localRotation).setEaseType(GoEaseType.SineOut)));
				chain.play();
				EffectUtil.PlayEffect(this, SpinFailEffect);
			}
		}
	}

	private void Trigger()
	{
		_currentTrigger++;

		_currentSpinSpeed = SpinSpeed;
		_reverseSpin = false;
		_lastTrigger = Time.time;
		Melbetix.Unity.Events.SharedTrigger.Send(this, SendTrigger, this.gameObject, Melbetix.Unity.Events.ClockworkTriggerType.Manual);
		EffectUtil.PlayEffect(this, SpinEffect);
		CheckpointManager.SetResetInfo(this, _currentTrigger);

		StartSpinAnim();
	}

	public void StartReverseSpin()
	{
		_currentSpinSpeed = ReverseSpinSpeed;
		_reverseSpin = true;
	}

	public void EndReverseSpin()
	{
		_currentSpinSpeed = 0f;
		_reverseSpin = false;
	}

	private void StartSpinAnim()
	{
		if (SpinAnimator != null && !string.IsNullOrEmpty(SpinAnimationTrigger))
		{
			if (!string.IsNullOrEmpty(SpinResetTrigger))
			{
				// Clearing a pending reset trigger first keeps it from cancelling the new spin
				// animation.
				SpinAnimator.ResetTrigger(SpinResetTrigger);
			}
			SpinAnimator.SetTrigger(SpinAnimationTrigger);
		}
		if (SpinEffectToEnable != null)
		{
			SpinEffectToEnable.SetActive(true);
		}
		HelperFunctions.DelayAction(this, EndSpinAnim, SpinAnimResetDuration);
	}

	private void EndSpinAnim()
	{
		if (SpinAnimator != null && !string.IsNullOrEmpty(SpinResetTrigger))
		{
			SpinAnimator.SetTrigger(SpinResetTrigger);
		}
		if (SpinEffectToEnable != null)
		{
			SpinEffectToEnable.SetActive(false);
		}
	}

	private void Update()
	{
		// With the defaults, speed stays at 1080 degrees per second for 0.35 s after a trigger,
		// then falls by 1080 per second and reaches zero one second later; reverse spin is never
		// decayed.
		if (!_reverseSpin && _currentSpinSpeed > 0 && Time.time >= _lastTrigger + SpinSpeedReductionDelay)
		{
			_currentSpinSpeed = Mathf.MoveTowards(_currentSpinSpeed, 0f, SpinSpeedReductionPerSecond * Time.deltaTime);
		}

		//Calculate based on movement
		Vector3 movement = transform.position - _lastPosition;
		// Keeps only the movement along the axes that MovementAxis uses, ignoring their signs.
		movement = Vector3.Scale(movement, new Vector3(Mathf.Abs(MovementAxis.x), Mathf.Abs(MovementAxis.y), Mathf.Abs(MovementAxis.z)));
		// This gives degrees for this frame, not per second: moving 0.1 units up along the default
		// axis gives 0.1 * 90 = 9 degrees, and moving down gives -9.
		float movementSpin = movement.magnitude * Mathf.Sign(Vector3.Dot(movement, MovementAxis)) * SpinSpeedPerUnitOfMovement;

		if (_currentSpinSpeed != 0 || movementSpin != 0)
		{
			if (!_wasSpinning)
			{
				_wasSpinning = true;
				Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginSpinning));
			}

			float speed;
			float spinAmount = _currentSpinSpeed * Time.deltaTime;
			// Whichever turn is larger in magnitude wins, so movement alone can rotate the object.
			if (Mathf.Abs(spinAmount) > Mathf.Abs(movementSpin))
			{
				speed = spinAmount;
			}
			else
			{
				speed = movementSpin;
			}
			if (_reverseSpin)
			{
				speed *= -1f;
			}
			transform.rotation = transform.rotation * Quaternion.AngleAxis(speed, Vector3.up);
		}
		else if(_wasSpinning)
		{
			_wasSpinning = false;
			_reverseSpin = false;
			Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndSpinning));
		}

		_lastPosition = transform.position;
	}
	
	protected virtual void OnDrawGizmos()
	{
		VisualLinkManager.DrawOutputTrigger(SendTrigger, this);
	}
}
