/*
 * Lets a carried object be aimed and thrown. While the player holds it, LateUpdate recomputes a
 * launch direction and speed every frame, draws a short predicted arc on the aim arrow and places
 * a target indicator; a player throw event then applies that velocity to the Rigidbody. The
 * direction comes from one of three aim modes. In the look-target mode, a camera raycast picks a
 * point and a ballistic solver finds the angle, raising the speed or shortening the distance until
 * a solution exists. CalculateForward stores its results in LastForward, LastSpeed and
 * LastLookTarget, and DoThrow reads them, so the calculation must run before the throw uses them.
 */
using System;
using UnityEngine;

public class AimableThrowable : Element
{
	/// <summary>
	/// Selects how CalculateForward builds the launch direction: the object's flattened forward,
	/// the camera's reshaped forward, or a ballistic arc to a raycast point.
	/// </summary>
	public enum AimType
	{
		TransformForward,
		LookDirection,
		LookTarget
	}

	public AimableThrowable.AimType LookType = AimableThrowable.AimType.LookTarget;

	public Transform AimArrow;

	public Transform TargetIndicator;

	/// <summary>
	/// Starting speed for the solver when the aim ray hits something; it may be raised up to
	/// MaximumLaunchSpeed.
	/// </summary>
	public float LaunchSpeed = 45f;

	public float MaximumLaunchSpeed = 45f;

	public float MinNoTargetLaunchSpeed = 10f;

	public float MaxNoTargetLaunchSpeed = 25f;

	public float MaxTraceDistance = 10f;

	public bool HighArc;

	public const int ArcSegments = 5;

	public const float ArcStepInterval = 0.05f;

	public const float XNormalMultiplier = 4f;

	public const float YNormalMultiplier = 2f;

	public const float XAngleOffset = -30f;

	public static readonly Color TargetInRangeColor = Color.green;

	public static readonly Color TargetOutOfRangeColor = Color.white;

	public const float SpeedStep = 5f;

	public const float DistanceStep = 1f;

	public bool HideIndicators;

	public const float DefaultMaxThrowTraceDistance = 10f;

	public const float DefaultMinThrowSpeed = 45f;

	public const float DefaultMaxThrowSpeed = 45f;

	public const float DefaultMinNoTargetLaunchSpeed = 10f;

	public const float DefaultMaxNoTargetLaunchSpeed = 25f;

	public const bool DefaultHighArc = false;

	public bool UseThrowableDefaults;

	private bool _triedForMaterial;

	private Material _colorMaterial;

	private Color _baseColor;

	/// <summary>
	/// Layer mask shared by all instances; zero means it has not been built yet.
	/// </summary>
	private static int _traceLayer = 0;

	private Melbetix.SuperLucky.Interactions.MomentumFudge _fudge;

	private NPCElement _npc;

	private AimableThrowable.AimType _baseLookType;

	/// <summary>
	/// Held state as of the last LateUpdate, used to detect when holding starts and to gate
	/// OnPlayerThrow.
	/// </summary>
	private bool _wasHeld;

	public string PlayerVoxEffectThrowNear;

	public string PlayerVoxEffectThrowFar;

	public float PlayerVoxEffectThrowNearLimit = 35.0f;

	/// <summary>
	/// Fetches or adds the MomentumFudge component on first access and caches it; DoThrow hands it
	/// the throw direction.
	/// </summary>
	public Melbetix.SuperLucky.Interactions.MomentumFudge Fudge
	{
		get
		{
			if (this._fudge == null)
			{
				this._fudge = HelperFunctions.EnsureComponent<Melbetix.SuperLucky.Interactions.MomentumFudge> (this);
			}

			return this._fudge;
		}
	}

	/// <summary>
	/// When no NPCElement is found the field stays null, so the upward search runs again on each
	/// access.
	/// </summary>
	public NPCElement NPC
	{
		get
		{
			if (this._npc == null)
			{
				this._npc = HelperFunctions.FindComponentUpwards<NPCElement> (this, false);
			}

			return this._npc;
		}
	}

	public bool IsBeingHeld
	{
		get
		{
			return Melbetix.SuperLucky.Gameplay.Player.PlayerController.IsHolding (this.transform);
		}
	}

	public Vector3 LastLookTarget
	{
		get;
		private set;
	}

	public Vector3 LastForward
	{
		get;
		private set;
	}

	public float LastSpeed
	{
		get;
		private set;
	}

	/// <summary>
	/// Casts a ray along the camera's forward, stopping at the point on that ray nearest to
	/// throwOrigin + forward * maxTraceDistance. It returns true with the hit point, or false with
	/// that limit point as the target.
	/// </summary>
	public static bool GetAimLookTarget (Vector3 throwOrigin, float maxTraceDistance, out Vector3 target)
	{
		// The mask is built on the first call only and reused afterwards.
		if (AimableThrowable._traceLayer == 0)
		{
			AimableThrowable._traceLayer |= 1 << LayerMask.NameToLayer ("Default");
			AimableThrowable._traceLayer |= 1 << LayerMask.NameToLayer ("DetailSmall");
			AimableThrowable._traceLayer |= 1 << LayerMask.NameToLayer ("DetailLarge");
			AimableThrowable._traceLayer |= 1 << LayerMask.NameToLayer ("Enemy");
		}

		Transform cameraTransform = Camera.main.transform;

		Vector3 throwDirection = cameraTransform.forward;
		Vector3 aimRayOrigin = cameraTransform.position;

		Vector3 maxDistanceThrowTarget = Melbetix.Unity.Utility.MathUtility.GetNearestPointOnRay (aimRayOrigin, throwDirection, throwOrigin + throwDirection * maxTraceDistance);

		RaycastHit hitInfo;

		bool hitSomething = Physics.Raycast (aimRayOrigin, throwDirection, out hitInfo, (maxDistanceThrowTarget - cameraTransform.position).magnitude, AimableThrowable._traceLayer);

		if (hitSomething)
		{
			target = hitInfo.point;
			return true;
		}
		else
		{
			target = maxDistanceThrowTarget;
			return false;
		}
	}

	/// <summary>
	/// On the first call only, clones the indicator renderer's shared material and assigns the copy
	/// back, so tinting changes just this indicator and not every object sharing the original;
	/// later calls only set the color.
	/// </summary>
	public void SetColor (Color desiredColor)
	{
		if (!this._triedForMaterial)
		{
			this._triedForMaterial = true;

			if (this.TargetIndicator != null)
			{
				Renderer renderer = this.TargetIndicator.GetComponentInChildren<Renderer> ();
				if (renderer != null && renderer.sharedMaterial != null)
				{
					this._colorMaterial = new Material (renderer.sharedMaterial);
					renderer.sharedMaterial = this._colorMaterial;
					this._baseColor = this._colorMaterial.GetColor ("_Color");
				}
			}
		}

		if (this._colorMaterial != null)
		{
			// Keeps the material's original alpha so the range colors change hue without changing
			// transparency.
			Color color = new Color (desiredColor.r, desiredColor.g, desiredColor.b, this._baseColor.a);
			this._colorMaterial.SetColor ("_Color", color);
		}
	}

	/// <summary>
	/// Apply the default throwable values. Your best bet is probably adding it to Awake/Start
	/// and calling it once when the object is enabled.
	/// </summary>
	public void ApplyThrowableDefaults ()
	{
		this.LaunchSpeed = AimableThrowable.DefaultMinThrowSpeed;
		this.MaximumLaunchSpeed = AimableThrowable.DefaultMaxThrowSpeed;
		this.MaxTraceDistance = AimableThrowable.DefaultMaxThrowTraceDistance;
		this.MinNoTargetLaunchSpeed = AimableThrowable.DefaultMinNoTargetLaunchSpeed;
		this.MaxNoTargetLaunchSpeed = AimableThrowable.DefaultMaxNoTargetLaunchSpeed;
		this.HighArc = AimableThrowable.DefaultHighArc;
	}

	/// <summary>
	/// Spawns the indicator prefab only when none is assigned, starting it hidden; LateUpdate
	/// decides when to show it.
	/// </summary>
	private void CreateIndicators ()
	{
		if (this.TargetIndicator == null)
		{
			GameObject indicator = GameDB.CreatePrefab ("LookTargetIndicator", 
			                                       	this.transform.position, 
			                                       	this.transform.rotation);
			
			if (indicator != null)
			{
				this.TargetIndicator = indicator.transform;
				indicator.SetActive (false);
			}
		}
	}

	private void OnDisable ()
	{
		if (this.TargetIndicator != null)
		{
			this.TargetIndicator.gameObject.SetActive (false);
		}
	}

	/// <summary>
	/// The indicator is destroyed along with this object, including one assigned in the inspector.
	/// </summary>
	private void OnDestroy ()
	{
		if (this.TargetIndicator != null)
		{
			GameObject.Destroy (this.TargetIndicator.gameObject);
		}
	}

	/// <summary>
	/// Records the starting aim mode, subscribes to throw events and ensures a Carryable is
	/// present; when enabled, the defaults overwrite the inspector speeds here.
	/// </summary>
	protected virtual void Start ()
	{
		this._baseLookType = this.LookType;

		Events.RegisterEventHandler<Melbetix.SuperLucky.Interactions.ThrowInteractionEvent>(this.OnPlayerThrow);

		HelperFunctions.EnsureComponent<Melbetix.SuperLucky.Gameplay.Interactables.Carryable>(this);

		if (this.UseThrowableDefaults)
		{
			this.ApplyThrowableDefaults ();
		}
	}

	/// <summary>
	/// Keeps the target fixed and tries speeds from minSpeed upward in SpeedStep increments, capped
	/// at maxSpeed, until the solver returns a non-NaN angle. With minSpeed 30 and maxSpeed 45 it
	/// tries 30, 35, 40 and 45; with the defaults (45 and 45) only one speed is tried. Returns
	/// false when even maxSpeed cannot reach the point.
	/// </summary>
	private bool CalculateLaunchAngleAndSpeed (Vector3 point, out float angle, out float speed, float minSpeed, float maxSpeed)
	{
		Vector3 toPosition = point - this.transform.position;

		float verticalDistance = toPosition.y;
		toPosition.y = 0;
		float horizontalDistance = toPosition.magnitude;

		speed = minSpeed;

		// The condition assigns angle on each pass; NaN means the point is out of reach at this
		// speed. Gravity is passed as a positive magnitude.
		while (float.IsNaN(angle = Melbetix.Unity.Physics.Ballistics.CalculateLaunchAngle (horizontalDistance, verticalDistance, speed, -Physics.gravity.y, this.HighArc)) && speed < maxSpeed)
		{
			speed = Mathf.Min (speed + AimableThrowable.SpeedStep, maxSpeed);
		}

		return !float.IsNaN (angle);
	}

	/// <summary>
	/// Keeps the speed fixed and pulls the target back toward this object along the straight line
	/// to it, one unit per pass, until an angle exists or the distance reaches 1. For a point 8
	/// units away it retries at 7, 6 and so on down to 1. Only the angle is returned; the caller
	/// still aims along the original horizontal direction.
	/// </summary>
	private bool CalculateLaunchAngleAndDistance (Vector3 point, out float angle, float maxSpeed, float maxDistance)
	{
		Vector3 toPosition = point - this.transform.position;

		Vector3 normalizedToPosition = toPosition.normalized;
		Vector3 horizontalDisplacement = toPosition;

		float verticalDistance = toPosition.y;
		horizontalDisplacement.y = 0;
	
		// The first attempt caps the horizontal distance at maxDistance; later passes recompute
		// both components from the shortened vector.
		float horizontalDistance = Mathf.Min (horizontalDisplacement.magnitude, maxDistance);

		float distance = toPosition.magnitude;

		while (float.IsNaN (angle = Melbetix.Unity.Physics.Ballistics.CalculateLaunchAngle (horizontalDistance, verticalDistance, maxSpeed, -Physics.gravity.y, this.HighArc)) && distance > 1.0f)
		{
			distance = Mathf.Max (distance - AimableThrowable.DistanceStep, 1.0f);
			horizontalDisplacement = normalizedToPosition * distance;
			verticalDistance = horizontalDisplacement.y;
			horizontalDisplacement.y = 0.0f;

			horizontalDistance = horizontalDisplacement.magnitude;
		}

		return !float.IsNaN (angle);
	}

	public bool GetLookTarget (out Vector3 target)
	{
		bool hitSomething = AimableThrowable.GetAimLookTarget (this.GetThrowOrigin (), this.MaxTraceDistance, out target);

		this.LastLookTarget = target;

		return hitSomething;
	}

	/// <summary>
	/// Computes the launch direction for the given mode, stores it in LastForward and sets
	/// LastSpeed. LastSpeed stays LaunchSpeed except in look-target mode, where the solver chooses
	/// it.
	/// </summary>
	public Vector3 CalculateForward (AimableThrowable.AimType aimType)
	{
		this.LastSpeed = this.LaunchSpeed;

		switch (aimType)
		{
		case AimableThrowable.AimType.LookDirection:
		{
			Vector3 swingDirection = Camera.main != null ? Camera.main.transform.forward : this.transform.forward;

			// Stretching x by 4 and y by 2 before normalizing weights sideways and vertical camera
			// tilt more than depth; for example, (0.3, -0.2, 0.93) becomes (1.2, -0.4, 0.93)
			// before normalization.
			swingDirection.x *= AimableThrowable.XNormalMultiplier;
			swingDirection.y *= AimableThrowable.YNormalMultiplier;
			swingDirection.Normalize ();
			
			if (this.HighArc)
			{
				// Rotating by -30 degrees about the local right axis pitches the direction 30
				// degrees upward for a lofted throw.
				this.LastForward = Quaternion.LookRotation (swingDirection) * Quaternion.AngleAxis (AimableThrowable.XAngleOffset, Vector3.right) * Vector3.forward;
			}
			else
			{
				this.LastForward = swingDirection;
			}
		}
			break;
		
		case AimableThrowable.AimType.LookTarget:
		{
			Vector3 lookTarget;

			bool hitSomething = this.GetLookTarget (out lookTarget);

			// The indicator turns green when the ray hit something and white when it fell back to
			// the maximum-distance point.
			this.SetColor (hitSomething ? AimableThrowable.TargetInRangeColor : AimableThrowable.TargetOutOfRangeColor);

			Vector3 projectedForwardTarget = lookTarget - this.transform.position;
			projectedForwardTarget.y = 0.0f;

			float launchAngle;
			float launchSpeed;

			bool calculatedAngle = false;

			if (hitSomething)
			{
				// A real hit keeps the exact target and may raise the speed from LaunchSpeed to
				// MaximumLaunchSpeed.
				calculatedAngle = this.CalculateLaunchAngleAndSpeed (lookTarget, out launchAngle, out launchSpeed, this.LaunchSpeed, this.MaximumLaunchSpeed);
			}
			else
			{
				// With no hit, the speed is fixed at MaxNoTargetLaunchSpeed and only the distance
				// may shrink.
				calculatedAngle = this.CalculateLaunchAngleAndDistance (lookTarget, out launchAngle, this.MaxNoTargetLaunchSpeed, this.MaxTraceDistance);
				launchSpeed = this.MaxNoTargetLaunchSpeed;
			}

			if (calculatedAngle)
			{
				launchAngle = launchAngle * Mathf.Rad2Deg;
			}
			else
			{
				// When no solution exists, a 45-degree launch is used with the last speed tried.
				launchAngle = 45.0f;
			}

			this.LastSpeed = launchSpeed;

			// Tilts the flattened direction to the target upward by the launch angle; rotating
			// about Vector3.left makes a positive angle pitch up.
			this.LastForward = Quaternion.LookRotation (projectedForwardTarget) * Quaternion.AngleAxis (launchAngle, Vector3.left) * Vector3.forward;
		}
			break;

		case AimableThrowable.AimType.TransformForward:
		default:
		{
			Vector3 forward = this.transform.forward;

			// Ignore y-difference when calculating direction
			forward = Vector3.ProjectOnPlane (forward, Vector3.up);
			
			if (this.HighArc)
			{
				this.LastForward = Quaternion.LookRotation (forward) * Quaternion.AngleAxis (AimableThrowable.XAngleOffset, Vector3.right) * Vector3.forward;
			}
			else
			{
				this.LastForward = forward;
			}
		}
			break;

		}

		return this.LastForward;
	}

	public Vector3 CalculateForward ()
	{
		return CalculateForward (LookType);
	}

	/// <summary>
	/// Acts only when a Rigidbody is present. It records the direction and speed, flags an owning
	/// NPC as thrown, sets the velocity directly (replacing any current motion), gives
	/// MomentumFudge the direction, turns the player toward the throw and plays the near or far
	/// voice effect.
	/// </summary>
	public void DoThrow (Vector3 forward, float speed)
	{
		Rigidbody body = this.GetComponent<Rigidbody> ();
		if (body != null)
		{
			this.LastForward = forward;
			this.LastSpeed = speed;
			
			if (this.NPC != null)
			{
				this.NPC.KnockedBack = true;
				this.NPC.Thrown = true;
			}

			body.velocity = forward * speed;
			
			this.Fudge.MomentumDirection = forward;
			
			Quaternion curRot = Quaternion.LookRotation (forward);
			Melbetix.SuperLucky.Gameplay.Player.PlayerController.Instance.Events.SendEvent (new Melbetix.SuperLucky.Gameplay.Player.ForceDirectionChangeEvent (curRot));

			// Compares squared distances to avoid a square root; with the 35 limit, a look target
			// more than 35 units away (squared 1225) plays the far effect.
			if ((this.LastLookTarget - this.transform.position).sqrMagnitude > this.PlayerVoxEffectThrowNearLimit * this.PlayerVoxEffectThrowNearLimit)
			{
				EffectUtil.PlayEffect (this, this.PlayerVoxEffectThrowFar, true, false);
			}
			else
			{
				EffectUtil.PlayEffect (this, this.PlayerVoxEffectThrowNear, true, false);
			}
		}
	}

	/// <summary>
	/// Splits a velocity into a unit direction and a magnitude; a zero vector gives a zero
	/// direction and zero speed.
	/// </summary>
	public void DoThrowWithVelocity (Vector3 velocity)
	{
		this.DoThrow (velocity.normalized, velocity.magnitude);
	}

	/// <summary>
	/// CalculateForward must run first because it sets the LastSpeed passed on. A second direction
	/// event follows with the direction flattened, so the player ends up facing horizontally.
	/// </summary>
	public void DoThrow ()
	{
		Vector3 forward = this.CalculateForward ();

		this.DoThrow (forward, this.LastSpeed);
		
		forward.y = 0.0f;
		Quaternion rotation = Quaternion.LookRotation (forward);
		Melbetix.SuperLucky.Gameplay.Player.PlayerController.Instance.Events.SendEvent (new Melbetix.SuperLucky.Gameplay.Player.ForceDirectionChangeEvent (rotation));
	}

	/// <summary>
	/// Reacts only if the object was held as of the last LateUpdate, and marks the event consumed
	/// before throwing.
	/// </summary>
	protected virtual void OnPlayerThrow (Melbetix.SuperLucky.Interactions.ThrowInteractionEvent throwEvent)
	{
		if (this._wasHeld)
		{
			throwEvent.Consume ();
			this.DoThrow ();
		}
	}

	/// <summary>
	/// While carried, aim traces are measured from one unit above the player rather than from the
	/// object itself.
	/// </summary>
	private Vector3 GetThrowOrigin ()
	{
		if (this.IsBeingHeld)
		{
			return Melbetix.SuperLucky.Gameplay.Player.PlayerController.Instance.transform.position + Vector3.up;
		}
		else
		{
			return this.transform.position;
		}
	}
	
	/// <summary>
	/// Runs on each held frame: refreshes the aim (and with it the look target and indicator
	/// color), points the arrow along it and fills a three-point line preview.
	/// </summary>
	private void OrientArrowTowardsPath ()
	{
		Vector3 forward = this.CalculateForward ();

		// Set the aim arrow towards where the object will actually go
		if (this.AimArrow != null)
		{
			this.AimArrow.transform.rotation = Quaternion.LookRotation (forward);
			StaticLineRenderer lr = this.AimArrow.GetComponent<StaticLineRenderer> ();
			if (lr != null)
			{
				lr.PositionCount = 3;
				
				Vector3 gravity = Physics.gravity;
				Vector3 position = this.transform.position;
				Vector3 velocity = forward * this.LastSpeed;
				
				lr[0] = this.transform.position;
				
				// Steps 0.1 seconds at a time, updating velocity by gravity before position; at
				// speed 45 along a level forward, the points sit about 4.5 and 9 units ahead and
				// drop about 0.1 and 0.29 units.
				for (int i = 1; i < 3; i++)
				{
					velocity += gravity * 0.1f;
					position += velocity * 0.1f;
					lr[i] = position;
				}
			}
		}

		if (this.TargetIndicator != null)
		{
			this.TargetIndicator.transform.position = this.LastLookTarget;
		}
	}

	private void LateUpdate ()
	{
		// Indicators are created on the first frame holding begins, so they exist before the aim
		// refresh below tints them.
		if (this.IsBeingHeld && !this._wasHeld)
		{
			this.CreateIndicators ();
		}

		// _wasHeld is updated here, so OnPlayerThrow sees the held state from the latest
		// LateUpdate.
		bool held = this._wasHeld = this.IsBeingHeld;

		if (held)
		{
			this.OrientArrowTowardsPath ();
		}

		// HideIndicators hides the visuals only; the aim is still computed above.
		if (this.HideIndicators)
		{
			held = false;
		}

		if (this.AimArrow != null && this.AimArrow.gameObject.activeSelf != held)
		{
			this.AimArrow.gameObject.SetActive (held);
		}

		// The target marker is shown only in look-target mode.
		bool enableTargetIndicator = held && this.LookType == AimableThrowable.AimType.LookTarget;

		if (this.TargetIndicator != null && this.TargetIndicator.gameObject.activeSelf != enableTargetIndicator)
		{
			this.TargetIndicator.gameObject.SetActive (enableTargetIndicator);
		}
	}
}
