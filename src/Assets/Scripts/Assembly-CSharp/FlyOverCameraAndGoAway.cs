/*
 * Flies an object to a point in front of the main camera, pauses, then flies on to the player, or
 * above the camera if there is no player. On arrival it destroys itself, spawns a physical
 * collectable star and plays DisappearSound. Update recomputes the target through
 * CalculateTargetPosition whenever moving is allowed, lerps velocity toward it and moves the
 * transform directly. A static count of live instances raises speed and acceleration when several
 * exist at once.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class FlyOverCameraAndGoAway : MonoBehaviour
{
	public string DisappearSound;

	public bool ChasePlayer = true;

	[SerializeField]
	private float _speed = 8f;

	[SerializeField]
	private float _rotationSpeed = 90f;

	[SerializeField]
	private bool _startsFacingTarget = true;

	[SerializeField]
	private float _yOffset = 8f;

	[SerializeField]
	private Vector3 _hoverOffsetFromCamera = new Vector3(0f, 1f, 4f);

	[SerializeField]
	private float _distanceToDestroy = 1f;

	[SerializeField]
	private float _distanceToHover = 2f;

	[SerializeField]
	private float _timeAfterSpawnBeforeMoving = 0.5f;

	[SerializeField]
	private float _timeAfterHoverBeforeMoving = 0.5f;

	[SerializeField]
	private float _accelerationLerp = 2f;

	/// <summary>
	/// Incremented in Start and decremented in OnDestroy, so it counts live instances across the
	/// class.
	/// </summary>
	private static int _instanceCount;

	public Vector3 TargetPosition { get; private set; }

	public Vector3 Velocity { get; private set; }

	public bool HasReachedHoverLocation { get; private set; }

	public bool HasFinishedHovering { get; private set; }

	public float MoveTime { get; private set; }

	private void CalculateTargetPosition()
	{
		if (!HasReachedHoverLocation)
		{
			Transform cameraTransform = Camera.main.transform;
			// The offset is in camera axes: x right, y up, z forward; the default (0,1,4) means
			// four units ahead and one up.
			Vector3 hoverOffset = _hoverOffsetFromCamera.x * cameraTransform.right + _hoverOffsetFromCamera.y * cameraTransform.up + _hoverOffsetFromCamera.z * cameraTransform.forward;
			TargetPosition = cameraTransform.position + hoverOffset;
		}
		else if (PlayerController.Instance != null)
		{
			TargetPosition = PlayerController.Instance.Position + Vector3.up;
		}
		else if (Camera.main != null)
		{
			TargetPosition = Camera.main.transform.position + Vector3.up * _yOffset;
		}
		else
		{
			TargetPosition = base.transform.position;
		}
	}

	private void Start()
	{
		_instanceCount++;
		MoveTime = Time.time + _timeAfterSpawnBeforeMoving;
		if (_startsFacingTarget)
		{
			CalculateTargetPosition();
			base.transform.rotation = Quaternion.LookRotation(TargetPosition - base.transform.position);
		}
	}

	private void Update()
	{
		bool canMove = Time.time > MoveTime;
		// With ChasePlayer false, the target is refreshed once after the hover pause, which sets
		// HasFinishedHovering, and is fixed after that.
		if (canMove && (ChasePlayer || !HasFinishedHovering))
		{
			CalculateTargetPosition();
			if (HasReachedHoverLocation)
			{
				HasFinishedHovering = true;
			}
		}
		// Destruction is only checked after the hover point is reached, so passing near the hover
		// point cannot end the flight.
		if (canMove && HasReachedHoverLocation && (TargetPosition - base.transform.position).sqrMagnitude < _distanceToDestroy * _distanceToDestroy)
		{
			Vector3 position = base.transform.position;
			Object.Destroy(base.gameObject);
			PrefabManager.Instance.CreateObject(PrefabManager.PrefabType.PhysicalCollectableStar, position);
			EffectUtil.PlayEffect(this, DisappearSound, false, false);
		}
		else
		{
			Vector3 toTarget = TargetPosition - base.transform.position;
			if (toTarget != Vector3.zero)
			{
				if (TargetPosition != base.transform.position)
				{
					Vector3 lookTarget = TargetPosition;
					// During the hover pause the object faces the camera instead of its target.
					if (HasReachedHoverLocation && !HasFinishedHovering)
					{
						lookTarget = ((Camera.main == null) ? lookTarget : Camera.main.transform.position);
					}
					base.transform.rotation = Quaternion.RotateTowards(base.transform.rotation, Quaternion.LookRotation(lookTarget - base.transform.position), _rotationSpeed * Time.deltaTime);
				}
				// One or two instances give ×1, three give ×1.5 and four give ×2, applied to both
				// top speed and lerp rate.
				float speedMultiplier = Mathf.Max(1f, (float)_instanceCount * 0.5f);
				Velocity = Vector3.Lerp(Velocity, toTarget.normalized * _speed * speedMultiplier, _accelerationLerp * Time.deltaTime * speedMultiplier);
				// Reaching the hover radius starts the hover pause by pushing MoveTime forward.
				if (!HasReachedHoverLocation && toTarget.sqrMagnitude < _distanceToHover * _distanceToHover)
				{
					HasReachedHoverLocation = true;
					MoveTime = Time.time + _timeAfterHoverBeforeMoving;
				}
			}
			// The position still advances when toTarget is zero, so the object coasts on its
			// current velocity.
			base.transform.position += Velocity * Time.deltaTime;
		}
	}

	private void OnDestroy()
	{
		_instanceCount--;
	}
}
