/*
 * Lets the player perch on a point or spline by sending a reused Request event to the player once
 * they come close enough. A collision interaction remembers the player; Update then measures the
 * squared distance to the anchor (the nearest spline point, or this object's own position) and
 * either sends the request, keeps waiting, or forgets the player once they drift past the loss
 * margin. A swipe from below cancels the swipe and launches the player onto the anchor with a
 * forced request. Update also raises or clears a shared signal while the player's perching motor
 * holds this anchor or spline and they are grounded.
 */
using UnityEngine;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.Gameplay.Player;

namespace Melbetix.SuperLucky.Gameplay.Platforms
{
	public class PlayerPerchPoint : Element
	{
		/// <summary>
		/// Carries the anchor, spline and force flag; Initialize refills an existing instance and
		/// resets its result, so one object can be sent again.
		/// </summary>
		public class Request : Melbetix.SuperLucky.Interactions.InteractionEvent
		{
			public Request(Component source, Transform target, Spline targetSpline, bool forceAnchor = false) : base(source)
			{
				TargetAnchor = target;
				TargetSpline = targetSpline;
				ForceAnchor = forceAnchor;
			}
			
			public Transform TargetAnchor { get; private set; }
			public Spline TargetSpline { get; private set; }
			public bool ForceAnchor { get; private set; }
			
			public void Initialize(Transform newTarget, Spline targetSpline, bool forceAnchor = false)
			{
				TargetAnchor = newTarget;
				TargetSpline = targetSpline;
				ForceAnchor = forceAnchor;
				ResetRequestResult();
			}
		}
		
		/// <summary>
		/// Margin past MaximumPlayerProximity before the player is forgotten; with the defaults
		/// that is 1 + 1 = 2 units.
		/// </summary>
		public const float PlayerLossDistanceBeyondMaximumPlayerProximity = 1f;
		
		[Tooltip("How far away we'll let the player land on us.")]
		public float MaximumPlayerProximity = PlayerPerchPoint.PlayerLossDistanceBeyondMaximumPlayerProximity;
		[Tooltip("If specified, this point will be used instead of our transform.")]
		public Transform AnchorOverride;
		[Tooltip("If specified, this spline will be used instead of our AnchorOverride or transform.")]
		public Spline TargetSpline;
		public float ForcePerchProximity = 0.5f;

		public string SendSignal;
		
		PlayerController _nearPlayer;
		
		PlayerPerchPoint.Request _perchRequest;
		
		bool _signalSet	= false;
		
		Transform AnchorTransform
		{
			get
			{
				return AnchorOverride != null ? AnchorOverride : transform;
			}
		}

		void OnCollisionInteraction(Melbetix.SuperLucky.Interactions.CollisionInteractionEvent e)
		{
			if (e.IsPlayerInteraction)
			{
				_nearPlayer = e.Player;
			}
		}
		
		void OnSwipeInteraction(Melbetix.SuperLucky.Interactions.SwipeInteractionEvent e)
		{
			if (e.IsPlayerInteraction)
			{
				// Only a player below this point who is not already perching is pulled up, and the
				// horizontal velocity is zeroed so the launch alone sets the path.
				if (e.Player.transform.position.y < transform.position.y 
					&& e.Player.ControllerState != Melbetix.SuperLucky.Gameplay.Player.PlayerControllerState.Perching)
				{
					// Cancel player's swipe
					e.Consume();
					e.Player.SetXZVelocity(Vector3.zero);
					e.Player.ForceJumpWithVelocity(
						HelperFunctions.CalculateLaunchVelocity(e.Player,
							(AnchorOverride != null ? AnchorOverride : transform).position,
							/* use fixed time? */ true, // Use a fixed time because it looks nicer on perch
							5f,
							/* grav */ 1000), PlayerJumpType.PerchRecovery);
					SendPerchRequest(e.Player, forceAnchor: true);
				}
			}
		}

		private void Start()
		{
			Events.RegisterEventHandler<Melbetix.SuperLucky.Interactions.CollisionInteractionEvent>(OnCollisionInteraction);
			Events.RegisterEventHandler<Melbetix.SuperLucky.Interactions.SwipeInteractionEvent>(OnSwipeInteraction);
		}
		
		void Update()
		{
			// Update signals
			if (!string.IsNullOrEmpty(SendSignal))
			{
				var signalShouldBeSet = false;
				
				var player = PlayerController.Instance;
				if (player != null && player.ActiveMotor != null)
				{
					var playerPerch = (player.ActiveMotor as Motors.Player.PlayerPerchingMotor);
					signalShouldBeSet = playerPerch != null 
						&& ((AnchorTransform != null && playerPerch.PerchAnchor == AnchorTransform)
						    || (TargetSpline != null && playerPerch.PerchSpline == TargetSpline))
						&& player.MoveState == PlayerMoveState.Grounded;
				}
					
				// The signal goes out only when its state flips, as 1 when set and 0 when cleared,
				// not on every frame.
				if (signalShouldBeSet != _signalSet)
				{
					_signalSet = signalShouldBeSet;
					SharedTrigger.SendSignal(SendSignal, _signalSet ? 1f : 0f, gameObject);
				}
			}			
			
			if (_nearPlayer == null)
				return;
			
			// Anchor is equal to our current point until we calculate if there's a better point
			Vector3 anchor;
			if (TargetSpline != null)
			{
				var p = TargetSpline.GetClosestPointParam(_nearPlayer.transform.position);
				anchor = TargetSpline.GetPositionOnSpline(p);
			}
			else
			{
				anchor = transform.position;
			}

			var diff = (_nearPlayer.transform.position - anchor).sqrMagnitude;
			
			// With the defaults, a player within 0.5 units gets the request even while rising or
			// standing on a non-spline point.
			var forcePerch = diff <= ForcePerchProximity * ForcePerchProximity;
			
			var affectMovement = _nearPlayer.MoveState == PlayerMoveState.Grounded && TargetSpline == null;
			var isPlayerMovingUpwards = _nearPlayer.Velocity.y > 0f;
			
			if (!forcePerch && (isPlayerMovingUpwards || affectMovement))
			{
				return;			
			}
			
			var dist = MaximumPlayerProximity + PlayerPerchPoint.PlayerLossDistanceBeyondMaximumPlayerProximity;
			
			// All checks use squared distances; with the defaults, a player 1.5 units away gives
			// 2.25, which is over 1 so no request, but under 4 so they stay tracked.
			if (diff <= MaximumPlayerProximity * MaximumPlayerProximity)
			{
				SendPerchRequest(_nearPlayer);
			}
			else
			{
				dist *= dist; // sq
				if (diff > dist)
				{
					_nearPlayer = null;
				}
			}
		}
		
		void SendPerchRequest(PlayerController player, bool forceAnchor = false)
		{
			if (player == null)
				return;
			
			// Reuse the request object to avoid producing garbage
			if (_perchRequest == null)
			{
				_perchRequest = new PlayerPerchPoint.Request(this, (AnchorOverride != null ? AnchorOverride : transform), TargetSpline, forceAnchor: forceAnchor);
			}
			else
			{
				_perchRequest.Initialize(AnchorOverride != null ? AnchorOverride : transform, TargetSpline, forceAnchor: forceAnchor);
			}
			
			player.Events.SendEvent(_perchRequest);
		}
		
		void OnDrawGizmos()
		{
			Gizmos.DrawWireSphere(transform.position, MaximumPlayerProximity);
			Gizmos.DrawWireSphere(transform.position, ForcePerchProximity);
		}
	}
}
