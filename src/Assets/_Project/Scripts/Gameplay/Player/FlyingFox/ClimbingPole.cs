/*
 * Defines a climbable pole between two anchors that the player grabs on touching its trigger. The
 * touch callbacks register it as a nearby pole and try to attach the player; TryEnterPlayer checks
 * the player's state, drops any held pickup and calls EnterClimbingPole. After the player leaves,
 * GoOnCooldown blocks re-grabbing for a short time and marks this as the last pole. Update clears
 * that mark once the player lands or moves to another pole, resetting the flat-screen camera pitch
 * if enabled. Update also mirrors whether the player is on this pole into an optional shared
 * signal.
 */
using UnityEngine;
using Melbetix.Unity;
using Melbetix.Unity.Events;
using Melbetix.Unity.Utility;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay.Motors.Player;
using Melbetix.SuperLucky.EditorHelpers;

namespace Melbetix.SuperLucky.Gameplay
{
    public class ClimbingPole : TriggerOnPlayerTrigger
    {
        /// <summary>
        /// Seconds after GoOnCooldown during which OnPlayerStay will not re-attach the player.
        /// </summary>
        public const float PlayerLeftCooldown = 0.35f;

        /// <summary>
        /// Default for subclasses: this pole does not override the ground position.
        /// </summary>
        public virtual bool DoesOverrideGroundPosition
        {
            get { return false; }
        }

        public Transform StartAnchor;
        public Transform EndAnchor;

        public bool AutoDismountEnabled = true;
        public string SendSignal;
        public bool ShouldTryCameraPitch;

        /// <summary>
        /// Last value sent on SendSignal, so the signal goes out only when the on-pole state
        /// changes.
        /// </summary>
        private bool _signalSet;

        private float _autoPitchResetHeightOffset = 5f;
        private float _nextAvailable;

        /// <summary>
        /// Set when the player leaves this pole. It blocks grabbing the pole again while still
        /// rising, and it lets Update reset the camera pitch after the player leaves.
        /// </summary>
        private bool _wasLastPole;

        /// <summary>
        /// Returns false with a zero vector; subclasses can override it to supply a jump velocity
        /// and return true.
        /// </summary>
        public virtual bool GetJumpVelocity(out Vector3 velocity)
        {
            velocity = Vector3.zero;
            return false;
        }

        public bool CheckIsValid()
        {
            if (StartAnchor == null)
            {
                return false;
            }

            if (EndAnchor == null)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A pole whose two anchors are the same Transform is a single point.
        /// </summary>
        public bool IsPoint()
        {
            return StartAnchor == EndAnchor;
        }

        public bool IsProjectedPointOutsidePole(Vector3 point)
        {
            return MathUtility.IsProjectedPointOutsideRay(StartAnchor.position, EndAnchor.position, point);
        }

        public Vector3 GetNearestPoint(Vector3 point)
        {
            return MathUtility.GetNearestPoint(StartAnchor.position, EndAnchor.position, point);
        }

        public void GoOnCooldown()
        {
            _nextAvailable = Time.time + PlayerLeftCooldown;
            _wasLastPole = true;
        }

        protected virtual void Update()
        {
            var player = PlayerController.Instance;
            if (player == null)
            {
                return;
            }

            var isOnPole = player.ActivePole == this;
            if (!string.IsNullOrEmpty(SendSignal) && isOnPole != _signalSet)
            {
                _signalSet = isOnPole;
                SharedTrigger.SendSignal(SendSignal, isOnPole ? 1 : 0, gameObject);
            }

            if (!_wasLastPole)
            {
                return;
            }

            // Example: the player jumps off this pole and lands, so MoveState is no longer InAir;
            // the mark clears and the camera pitch resets. Grabbing another pole also clears the
            // mark but skips the pitch reset.
            var hasSwitchedPoles = player.ActivePole != null && !isOnPole;
            if (hasSwitchedPoles || player.MoveState != PlayerMoveState.InAir)
            {
                _wasLastPole = false;
                if (!GameConfiguration.InVrCameraMode() && !hasSwitchedPoles && ShouldTryCameraPitch)
                {
                    CameraManager.Instance.GetFlatScreenCamera()
                                 .AutoPitch(false, true, -1f, 33f);
                }
            }
        }

        protected override void OnPlayerEnter(Player.PlayerController player)
        {
            player.AddNearbyPole(this);
            OnPlayerStay(player);
        }

        protected override void OnPlayerExit(Player.PlayerController player)
        {
            player.RemoveNearbyPole(this);
        }

        void OnTriggerStay(Collider collider)
        {
            EvaluateTriggerStay(collider);
        }

        protected override void OnPlayerStay(Player.PlayerController player)
        {
            if (Time.time < _nextAvailable)
            {
                return;
            }

            TryEnterPlayer(player);
        }

        public void TryEnterPlayer(Player.PlayerController player, bool addToNearby = false)
        {
            // Rejects the grab if the player is already on a pole, is rising just after leaving
            // this pole, is stomping, is not in the Move state or is burrow diving.
            if (player == null || player.ActivePole != null || (player.Velocity.y > 0f && _wasLastPole) ||
                player.AttackController.IsStomping || player.ControllerState != PlayerState.Move ||
                player.IsBurrowDiving)
            {
                return;
            }

            if (addToNearby)
            {
                player.AddNearbyPole(this);
            }

            // Attaching again clears the left-this-pole mark, so Update stops watching for a
            // landing.
            _wasLastPole = false;

            // Any held pickup is dropped before the player attaches.
            player.TryDropPickup(true, true);
            player.EnterClimbingPole(this);
            if (ShouldTryCameraPitch && !GameConfiguration.InVrCameraMode())
            {
                CameraManager.Instance.GetFlatScreenCamera()
                             .AutoPitch(true, false, -1f, 33f);
            }
        }

        void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            Gizmos.DrawWireSphere(StartAnchor.transform.position, 0.5f);
            Gizmos.color = Color.green;
            Gizmos.DrawWireSphere(EndAnchor.transform.position, 0.5f);
            Gizmos.color = Color.magenta;
            Gizmos.DrawLine(StartAnchor.transform.position, EndAnchor.transform.position);
        }
    }
}
