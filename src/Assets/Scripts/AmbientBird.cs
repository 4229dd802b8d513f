/*
 * Drives a decorative bird through a loop of states. It idles on a perch until the player enters
 * its trigger, flies up toward a point in front of the camera, hovers there for HoverDuration,
 * then flies to a free perch and goes idle again. Position and rotation are integrated in private
 * fields each frame and pushed to the Rigidbody if one exists, or else to the transform. Perches
 * are claimed and released through UnlinkedBirdPerchPosition, starting with one created at the
 * spawn point in Start.
 */
using System;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;
using Melbetix.Unity.Debug;

public class AmbientBird : TriggerOnPlayerTrigger
{
	private enum BirdState
	{
		Idle,
		FlyingToCamera,
		Hovering,
		FlyingToPerch
	}

	private Vector3 _velocity;

	private Vector3 _targetPosition;

	private Vector3 _position;

	private Quaternion _rotation;

	private Quaternion _initialRotation;

	private bool _hasClosingPosition;

	private Vector3 _closingPosition;

	private Animator _animator;
	
	private UnlinkedBirdPerchPosition _currentPerch;

	private float _lastStateChange;

	private AmbientBird.BirdState _state;

	public float UpwardsVelocityOnAlert = 10f;

	public float AccelerationLerp = 8f;

	public float RotationLerp = 8f;

	public float MaxSpeed = 6f;

	public float ClosingSpeed = 1f;

	public float ClosingDistance = 1f;

	public float StateChangeDistance = 0.1f;

	public float HoverDuration = 1f;

	public Vector3 HoverOffsetFromCamera = new Vector3 (0f, 1f, 4f);

	public string IsFlyingAnimBool = "IsMoving";

	private AmbientBird.BirdState State
	{
		get
		{
			return this._state;
		}
		// Runs the transition handler before storing the new state and timestamp; an exception
		// there is logged and the change still completes, so the bird keeps moving between states.
		set
		{
			if (this._state != value)
			{
				try
				{
					this.OnBirdStateChange (value);
				}
				catch (Exception e)
				{
					DebugMelbetix.LogException (e);
				}

				this._lastStateChange = Time.time;
				this._state = value;
			}
		}
	}

	private void OnBirdStateChange (AmbientBird.BirdState newState)
	{
		// Any locked closing point belongs to the previous leg, so it is cleared on every
		// transition.
		this._hasClosingPosition = false;

		switch (newState)
		{
		case AmbientBird.BirdState.Idle:
			this._velocity.Set (0, 0, 0);
			this._animator.SetBool(IsFlyingAnimBool, false);
			break;

		case AmbientBird.BirdState.FlyingToCamera:
			// Starts the alert with an upward burst, which Update then blends toward the steering
			// velocity.
			this._velocity.Set (0, this.UpwardsVelocityOnAlert, 0);
			this._animator.SetBool(IsFlyingAnimBool, true);
			if ( this._currentPerch != null )
				this._currentPerch.Vacate();
			break;

		case AmbientBird.BirdState.Hovering:
			this._velocity.Set (0, 0, 0);
			break;

		case AmbientBird.BirdState.FlyingToPerch:
			// Looks for another free perch; if none is found, it falls back to the current perch
			// when that is vacant. If neither is available, the previous target position is kept.
			UnlinkedBirdPerchPosition newPosition = UnlinkedBirdPerchPosition.GetAvailablePosition(this._currentPerch);
			if ( newPosition == null && this._currentPerch.IsVacant )
				newPosition = this._currentPerch;

			if ( newPosition != null )
			{
				this._currentPerch = newPosition;
				newPosition.Occupy( transform );
				this._targetPosition = newPosition.transform.position;
			}
			
			this._velocity.Set (0, 0, 0);
			break;
		}
	}

	protected override void OnPlayerEnter (PlayerController player)
	{
		this.FlyAway();
	}

	private void Start()
	{
		this._initialRotation = this._rotation = this.transform.rotation;
		this._targetPosition = this._position = this.transform.position;
		this._animator = this.GetComponentInChildren<Animator> ();
		this._currentPerch = UnlinkedBirdPerchPosition.Create(this.transform.position);
		this._currentPerch.Occupy(transform);
	}

	private void FlyAway()
	{
		if (this.State == BirdState.Idle)
		{
			this.State = AmbientBird.BirdState.FlyingToCamera;
		}
	}

	private void Update ()
	{
		// A zero or negative frame time, for example while paused, is skipped; it would also
		// divide by zero in the closing step.
		if (Time.deltaTime <= 0.0f)
		{
			return;
		}

		if (this.State == AmbientBird.BirdState.Idle)
		{
			if (this.PlayerIsInside)
			{
				this.FlyAway ();
			}
		}
		else if (this.State == AmbientBird.BirdState.Hovering)
		{
			if (Time.time > this._lastStateChange + this.HoverDuration)
			{
				this.State = AmbientBird.BirdState.FlyingToPerch;
			}
		}
		else
		{
			Vector3 targetPosition;

			// Once inside ClosingDistance the target is frozen, so a moving camera cannot drag the
			// bird during its final approach.
			if (this._hasClosingPosition)
			{
				targetPosition = this._closingPosition;
			}
			else
			{
				switch (this.State)
				{
				case AmbientBird.BirdState.FlyingToCamera:
					targetPosition = Camera.main.transform.position + this.HoverOffsetFromCamera;
					break;

				case AmbientBird.BirdState.FlyingToPerch:
				default:
					targetPosition = this._targetPosition;
					break;
				}
			}

			Vector3 deltaPosition = targetPosition - this._position;

			float sqrDistance = deltaPosition.sqrMagnitude;

			Quaternion targetRotation;
			Vector3 velocity;

			// Arrival within StateChangeDistance advances the state: the camera leg goes to
			// Hovering, and the perch leg goes to Idle with the perch rotation restored.
			if (sqrDistance <= this.StateChangeDistance * this.StateChangeDistance)
			{
				switch (this.State)
				{
				case AmbientBird.BirdState.FlyingToCamera:
					this.State = AmbientBird.BirdState.Hovering;
					break;
					
				case AmbientBird.BirdState.FlyingToPerch:
					this.State = AmbientBird.BirdState.Idle;
					this._rotation = this._initialRotation;
					break;
				}

				velocity = Vector3.zero;
				targetRotation = this._initialRotation;
			}
			else if (sqrDistance <= this.ClosingDistance * this.ClosingDistance)
			{
				this._hasClosingPosition = true;
				this._closingPosition = targetPosition;
				targetRotation = this._initialRotation;
				// Closes at a steady ClosingSpeed; the velocity is derived back from the step so
				// the shared lerp below still applies.
				Vector3 newPosition = Vector3.MoveTowards (this._position, targetPosition, this.ClosingSpeed * Time.deltaTime);
				velocity = (newPosition - this._position) / Time.deltaTime;
			}
			else
			{
				if (this._velocity.sqrMagnitude > 0f)
				{
					targetRotation = Quaternion.LookRotation (this._velocity);
				}
				else
				{
					targetRotation = this._rotation;
				}
				
				// Steers straight at the target at MaxSpeed, slowing inside one unit: a target 0.5
				// away gives speed 3 with MaxSpeed 6.
				velocity = Vector3.ClampMagnitude (deltaPosition, 1f) * this.MaxSpeed;
			}

			// Lerp factors are rate times frame time, for example 8 x 0.016 = 0.128 of the gap per
			// frame at 60 fps, clamped to 1 on long frames.
			this._velocity = Vector3.Lerp (this._velocity, velocity, this.AccelerationLerp * Time.deltaTime);

			this._position += this._velocity * Time.deltaTime;
			this._rotation = Quaternion.Lerp (this._rotation, targetRotation, this.RotationLerp * Time.deltaTime);

			if (GetComponent<Rigidbody>() != null)
			{
				GetComponent<Rigidbody>().MovePosition(this._position);
				GetComponent<Rigidbody>().MoveRotation(this._rotation);
			}
			else
			{
				this.transform.position = this._position;
				this.transform.rotation = this._rotation;
			}
		}
	}
}
