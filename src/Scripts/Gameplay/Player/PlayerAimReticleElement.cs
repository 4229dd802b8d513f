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

		public const float XNormalMultiplier = 4f;

		public const float YNormalMultiplier = 2f;

		public const float XAngleOffset = -30f;

		public const float SpeedStep = 5f;

		public PlayerAimReticleElement.AimType LookType = PlayerAimReticleElement.AimType.LookTarget;

		public float LaunchSpeed = 25f;

		public float MaximumLaunchSpeed = 60f;

		public Transform AimArrow;

		public Transform TargetIndicator;

		public float MaxTraceDistance = 60f;

		public bool HighArc;

		public bool HideAllIndicators;

		public bool HidePathToTarget;

		private PlayerAimReticleElement.AimType _baseLookType;

		private AimReticleState _reticleState;

		private bool _companionCollectableInProgress;

		private static int _traceLayer;

		private void CreateIndicators()
		{
			if (this.AimArrow == null)
			{
				GameObject gameObject = GameDB.CreatePrefab("AimLineIndicator", base.transform.position, base.transform.rotation);
				if (gameObject != null)
				{
					this.AimArrow = gameObject.transform;
					this.AimArrow.parent = base.transform;
					gameObject.SetActive(false);
				}
			}
			if (this.TargetIndicator == null)
			{
				GameObject gameObject2 = GameDB.CreatePrefab("LookTargetIndicator", base.transform.position, base.transform.rotation);
				if (gameObject2 != null)
				{
					this.TargetIndicator = gameObject2.transform;
					this.TargetIndicator.parent = base.transform;
					gameObject2.SetActive(false);
				}
			}
		}

		private bool CalculateLaunchAngleAndSpeed(Vector3 point, out float angle, out float speed)
		{
			Vector3 vector = point - base.transform.position;
			float y = vector.y;
			vector.y = 0f;
			float magnitude = vector.magnitude;
			speed = this.LaunchSpeed;
			while (float.IsNaN(angle = Melbetix.Unity.Physics.Ballistics.CalculateLaunchAngle(magnitude, y, speed, -Physics.gravity.y, this.HighArc)) && speed < this.MaximumLaunchSpeed)
			{
				speed = Mathf.Min(speed + 5f, this.MaximumLaunchSpeed);
			}
			return !float.IsNaN(angle);
		}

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
				Vector3 vector = (Camera.main != null) ? Camera.main.transform.forward : base.transform.forward;
				vector.x *= 4f;
				vector.y *= 2f;
				vector.Normalize();
				if (this.HighArc)
				{
					this.LastForward = Quaternion.LookRotation(vector) * Quaternion.AngleAxis(XAngleOffset, Vector3.right) * Vector3.forward;
				}
				else
				{
					this.LastForward = vector;
				}
				break;
			}
			case PlayerAimReticleElement.AimType.LookTarget:
			{
				Vector3 vector2;
				this.GetLookTarget(out vector2);
				Vector3 vector3 = vector2 - base.transform.position;
				vector3.y = 0f;
				float f;
				float lastSpeed;
				bool flag = this.CalculateLaunchAngleAndSpeed(vector2, out f, out lastSpeed);
				if (flag)
				{
					this.LastSpeed = lastSpeed;
					this.LastForward = Quaternion.LookRotation(vector3) * Quaternion.AngleAxis(f * 57.29578f, Vector3.left) * Vector3.forward;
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
			Vector3 vector = this.CalculateForward();
			if (this.AimArrow != null)
			{
				this.AimArrow.transform.rotation = Quaternion.LookRotation(vector);
				StaticLineRenderer component = this.AimArrow.GetComponent<StaticLineRenderer>();
				if (component != null)
				{
					component.PositionCount = 3;
					Vector3 gravity = Physics.gravity;
					Vector3 position = base.transform.position;
					Vector3 vector2 = vector * this.LastSpeed;
					component[0] = base.transform.position;
					for (int i = 1; i < 3; i++)
					{
						vector2 += gravity * 0.1f;
						position += vector2 * 0.1f;
						component[i] = position;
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
			bool flag = PlayerController.Instance.PerformAlternateAction && !this._companionCollectableInProgress && PlayerController.Instance.CompanionManager.DoesCompanionNeedReticle();
			if (flag)
			{
				this.CreateIndicators();
				this.OrientArrowTowardsPath();
			}
			if (this.HideAllIndicators)
			{
				flag = false;
			}
			bool flag2 = flag && !this.HidePathToTarget;
			if (this.AimArrow != null && this.AimArrow.gameObject.activeSelf != flag2)
			{
				this.AimArrow.gameObject.SetActive(flag2);
			}
			bool flag3 = flag && this.LookType == PlayerAimReticleElement.AimType.LookTarget;
			if (this.TargetIndicator != null && this.TargetIndicator.gameObject.activeSelf != flag3)
			{
				this.TargetIndicator.gameObject.SetActive(flag3);
			}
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
			this._reticleState.IsReticleActive = PlayerController.Instance.PerformAlternateAction;
		}
	}
}
