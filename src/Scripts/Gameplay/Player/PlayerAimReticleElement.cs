/*
 * While the player holds the alternate action and the companion manager reports that a reticle is
 * needed, each frame works out a launch direction and speed, draws a short predicted arc on an aim
 * arrow and moves a target marker to where the camera's ray lands. The first Update creates an
 * AimReticleState, hands it out in an initialization event and then keeps writing the reticle
 * position and active flag into it. Pressing the action button sends a companion go-to event for a
 * hit interact target, or else a fire event at the reticle position.
 */
using System;
using System.Linq;
using Melbetix.SuperLucky.Gameplay.Npc.Companion;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Player
{
	using Physics = UnityEngine.Physics;
	using Camera = UnityEngine.Camera;
	public class PlayerAimReticleElement : Element
	{
		public enum AimType
		{
			TransformForward,
			LookDirection,
			LookTarget
		}

		public const int ArcSegments = 5;

		public const float ArcStepInterval = 0.05f;

		/// <summary>
		/// In LookDirection mode, x of the camera forward is scaled by this and y by the next
		/// constant before normalising, so (0.6, 0, 0.8) becomes (2.4, 0, 0.8), which is about
		/// (0.95, 0, 0.32).
		/// </summary>
		public const float XNormalMultiplier = 4f;

		public const float YNormalMultiplier = 2f;

		/// <summary>
		/// HighArc adds this pitch in LookDirection and TransformForward modes, and the negative
		/// value tilts the direction 30 degrees upward.
		/// </summary>
		public const float XAngleOffset = -30f;

		/// <summary>
		/// With 25 and a cap of 60, the retries are 25, 30 and so on up to 60, which is eight
		/// tries.
		/// </summary>
		public const float SpeedStep = 5f;

		public PlayerAimReticleElement.AimType LookType = PlayerAimReticleElement.AimType.LookTarget;

		public float LaunchSpeed = 25f;

		public float MaximumLaunchSpeed = 60f;

		public Transform AimArrow;

		public Transform TargetIndicator;

		public float MaxTraceDistance = 60f;

		/// <summary>
		/// Passed to the ballistic solver in LookTarget mode; in the other modes it adds the
		/// XAngleOffset tilt.
		/// </summary>
		public bool HighArc;

		public bool HideAllIndicators;

		public bool HidePathToTarget;

		private PlayerAimReticleElement.AimType _baseLookType;

		/// <summary>
		/// Stays null until the first Update; that null check also guards the one-time handler
		/// registration.
		/// </summary>
		private AimReticleState _reticleState;

		/// <summary>
		/// Set by a go-to at a collectable; hides indicators until the collection-completed event
		/// clears it.
		/// </summary>
		private bool _companionCollectableInProgress;

		/// <summary>
		/// Built lazily once for all instances; zero means not yet built.
		/// </summary>
		private static int _traceLayer;

		/// <summary>
		/// Spawns only the indicators that are not already assigned and leaves them inactive, so
		/// Update decides whether they show; a spawn that fails leaves the field null and is tried
		/// again on the next call.
		/// </summary>
		private void CreateIndicators()
		{
			if (this.AimArrow == null)
			{
				GameObject aimArrowObject = GameDB.CreatePrefab("AimLineIndicator", base.transform.position, base.transform.rotation);
				if (aimArrowObject != null)
				{
					this.AimArrow = aimArrowObject.transform;
					this.AimArrow.parent = base.transform;
					aimArrowObject.SetActive(false);
				}
			}
			if (this.TargetIndicator == null)
			{
				GameObject targetIndicatorObject = GameDB.CreatePrefab("LookTargetIndicator", base.transform.position, base.transform.rotation);
				if (targetIndicatorObject != null)
				{
					this.TargetIndicator = targetIndicatorObject.transform;
					this.TargetIndicator.parent = base.transform;
					targetIndicatorObject.SetActive(false);
				}
			}
		}

		/// <summary>
		/// Splits the offset into height and flat distance, then raises the speed by SpeedStep
		/// until the solver stops returning NaN or the cap is reached; it returns false when even
		/// the last speed fails, and the speed stays at that value.
		/// </summary>
		private bool CalculateLaunchAngleAndSpeed(Vector3 point, out float angle, out float speed)
		{
			Vector3 toPoint = point - base.transform.position;
			float height = toPoint.y;
			toPoint.y = 0f;
			float horizontalDistance = toPoint.magnitude;
			speed = this.LaunchSpeed;
			while (float.IsNaN(angle = Melbetix.Unity.Physics.Ballistics.CalculateLaunchAngle(horizontalDistance, height, speed, -Physics.gravity.y, this.HighArc)) && speed < this.MaximumLaunchSpeed)
			{
				speed = Mathf.Min(speed + SpeedStep, this.MaximumLaunchSpeed);
			}
			return !float.IsNaN(angle);
		}

		/// <summary>
		/// Casts from the main camera, triggers included; a miss uses the point MaxTraceDistance
		/// along the ray and clears the hit transform, so a later press fires instead of sending a
		/// go-to.
		/// </summary>
		private bool GetLookTarget(out Vector3 target)
		{
			if (PlayerAimReticleElement._traceLayer == 0)
			{
				PlayerAimReticleElement._traceLayer |= 1 << LayerMask.NameToLayer("Default");
				PlayerAimReticleElement._traceLayer |= 1 << LayerMask.NameToLayer("DetailSmall");
				PlayerAimReticleElement._traceLayer |= 1 << LayerMask.NameToLayer("DetailLarge");
				PlayerAimReticleElement._traceLayer |= 1 << LayerMask.NameToLayer("Enemy");
				PlayerAimReticleElement._traceLayer |= 1 << LayerMask.NameToLayer("CompanionTarget");
				PlayerAimReticleElement._traceLayer |= 1 << LayerMask.NameToLayer("Water");
			}
			Vector3 forward = Camera.main.transform.forward;
			RaycastHit raycastHit;
			if (Physics.Raycast(Camera.main.transform.position, forward, out raycastHit, this.MaxTraceDistance, PlayerAimReticleElement._traceLayer, QueryTriggerInteraction.Collide))
			{
				target = raycastHit.point;
				this._reticleState.ReticleWorldPosition = target;
				this.LastLookTargetTransform = raycastHit.transform;
				return true;
			}
			target = Camera.main.transform.position + forward * this.MaxTraceDistance;
			this._reticleState.ReticleWorldPosition = target;
			this.LastLookTargetTransform = null;
			return false;
		}

		public Transform LastLookTargetTransform { get; private set; }

		public Vector3 LastForward { get; private set; }

		public float LastSpeed { get; private set; }

		private Vector3 CalculateForward(PlayerAimReticleElement.AimType aimType)
		{
			this.LastSpeed = this.LaunchSpeed;
			switch (this.LookType)
			{
			case PlayerAimReticleElement.AimType.LookDirection:
			{
				Vector3 lookDirection = (Camera.main != null) ? Camera.main.transform.forward : base.transform.forward;
				lookDirection.x *= XNormalMultiplier;
				lookDirection.y *= YNormalMultiplier;
				lookDirection.Normalize();
				if (this.HighArc)
				{
					this.LastForward = Quaternion.LookRotation(lookDirection) * Quaternion.AngleAxis(XAngleOffset, Vector3.right) * Vector3.forward;
				}
				else
				{
					this.LastForward = lookDirection;
				}
				break;
			}
			case PlayerAimReticleElement.AimType.LookTarget:
			{
				Vector3 lookTarget;
				this.GetLookTarget(out lookTarget);
				// Zeroing y leaves only yaw for LookRotation, so pitch comes solely from the
				// solved angle, converted from radians to degrees and applied about left to tilt
				// upward.
				Vector3 flatToTarget = lookTarget - base.transform.position;
				flatToTarget.y = 0f;
				float launchAngle;
				float lastSpeed;
				if (this.CalculateLaunchAngleAndSpeed(lookTarget, out launchAngle, out lastSpeed))
				{
					this.LastSpeed = lastSpeed;
					this.LastForward = Quaternion.LookRotation(flatToTarget) * Quaternion.AngleAxis(launchAngle * 57.29578f, Vector3.left) * Vector3.forward;
				}
				else
				{
					this.LastSpeed = lastSpeed;
					this.LastForward = Camera.main.transform.forward;
				}
				break;
			}
			case PlayerAimReticleElement.AimType.TransformForward:
			default:
			{
				Vector3 forward = base.transform.forward;
				if (this.HighArc)
				{
					this.LastForward = Quaternion.LookRotation(forward) * Quaternion.AngleAxis(XAngleOffset, Vector3.right) * Vector3.forward;
				}
				else
				{
					this.LastForward = forward;
				}
				break;
			}
			}
			return this.LastForward;
		}

		private Vector3 CalculateForward()
		{
			return this.CalculateForward(this.LookType);
		}

		private void OrientArrowTowardsPath()
		{
			Vector3 forward = this.CalculateForward();
			if (this.AimArrow != null)
			{
				this.AimArrow.transform.rotation = Quaternion.LookRotation(forward);
				StaticLineRenderer lineRenderer = this.AimArrow.GetComponent<StaticLineRenderer>();
				if (lineRenderer != null)
				{
					lineRenderer.PositionCount = 3;
					Vector3 gravity = Physics.gravity;
					Vector3 position = base.transform.position;
					Vector3 velocity = forward * this.LastSpeed;
					lineRenderer[0] = base.transform.position;
					// Takes two 0.1 s steps, adding gravity to the velocity before moving; forward
					// (0,0,1) at 25 with gravity -9.81 gives points at z 2.5, y -0.098 and then z
					// 5.0, y -0.294.
					for (int i = 1; i < 3; i++)
					{
						velocity += gravity * 0.1f;
						position += velocity * 0.1f;
						lineRenderer[i] = position;
					}
				}
			}
			if (this.TargetIndicator != null)
			{
				this.TargetIndicator.transform.position = this._reticleState.ReticleWorldPosition;
			}
		}

		private void OnCompanionCollectionCompleted(PlayerCompanionCollectionCompletedEvent e)
		{
			this._companionCollectableInProgress = false;
		}

		private void Update()
		{
			if (this._reticleState == null)
			{
				this._reticleState = new AimReticleState();
				this.Events.SendEvent(new PlayerAimReticleInitializationEvent(this._reticleState));
				this.Events.RegisterEventHandler<PlayerCompanionCollectionCompletedEvent>(new Action<PlayerCompanionCollectionCompletedEvent>(this.OnCompanionCollectionCompleted));
			}
			bool showIndicators = PlayerController.Instance.PerformAlternateAction && !this._companionCollectableInProgress && PlayerController.Instance.CompanionManager.DoesCompanionNeedReticle();
			if (showIndicators)
			{
				this.CreateIndicators();
				this.OrientArrowTowardsPath();
			}
			// Applied after orienting, so the reticle position still updates while everything is
			// hidden.
			if (this.HideAllIndicators)
			{
				showIndicators = false;
			}
			bool showAimArrow = showIndicators && !this.HidePathToTarget;
			// Toggles only on change, so SetActive is not called every frame.
			if (this.AimArrow != null && this.AimArrow.gameObject.activeSelf != showAimArrow)
			{
				this.AimArrow.gameObject.SetActive(showAimArrow);
			}
			bool showTargetIndicator = showIndicators && this.LookType == PlayerAimReticleElement.AimType.LookTarget;
			if (this.TargetIndicator != null && this.TargetIndicator.gameObject.activeSelf != showTargetIndicator)
			{
				this.TargetIndicator.gameObject.SetActive(showTargetIndicator);
			}
			// Acts regardless of the collection flag, using the hit transform and position saved
			// when GetLookTarget last ran, which happens only while indicators are oriented in
			// LookTarget mode.
			if (PlayerController.Instance.Input.ActionButtonPressed && PlayerController.Instance.PerformAlternateAction)
			{
				if (this.LastLookTargetTransform != null && this.LastLookTargetTransform.GetComponent<CompanionInteractTarget>() != null)
				{
					this.Events.SendEvent(new PlayerCompanionGoToEvent(this.LastLookTargetTransform));
					if (this.LastLookTargetTransform.GetComponent<CompanionInteractTarget>().isCollectable)
					{
						this._companionCollectableInProgress = true;
					}
				}
				else
				{
					this.Events.SendEvent(new PlayerCompanionFireEvent(this._reticleState.ReticleWorldPosition));
				}
			}
			// Written every frame so holders of the shared state follow the alternate action even
			// when indicators are hidden.
			this._reticleState.IsReticleActive = PlayerController.Instance.PerformAlternateAction;
		}
	}
}
