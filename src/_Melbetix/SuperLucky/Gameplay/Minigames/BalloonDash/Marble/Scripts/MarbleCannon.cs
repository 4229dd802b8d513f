/*
 * Holds a rigidbody that enters the cannon's trigger at a launch point and launches it along the
 * cannon's forward direction when the player presses jump. HandleTrigger freezes the body, starts
 * the launch timer and disables board control. Update then pins the body in place each frame and
 * counts the timer down. Once the timer runs out it shows the tooltip and waits for jump, then
 * restores physics and applies the base class force. After a cooldown, loading and board control
 * are enabled again.
 */
using Melbetix.SuperLucky.Gameplay.Platforms;
using Melbetix.SuperLucky.Gameplay.Physics;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Minigames.Marble
{
    /// <summary>
    /// This class functions like a cannon. When the player is loaded, it tells the board it controls to stop rotating,
    /// and launches the ball when the player presses the jump button.
    /// </summary>
    public class MarbleCannon : ApplyForceOnCollision
    {
        /// <summary>
        /// Copied into _canLaunchTimer on every load, so it is the wait in seconds before jump can
        /// launch the held body.
        /// </summary>
        [field: SerializeField, Tooltip("Delay before the player can press the fire button.")]
        private float _targetTime = 1f;
        [field: Header("MarbleCannon")]
        [field: SerializeField, Tooltip("The location at which the loaded object is locked to while waiting to be launched.")]
        private Transform _launchPoint;
        /// <summary>
        /// Measured from the launch, not the load; only after this delay can another body be
        /// loaded.
        /// </summary>
        [field: SerializeField, Tooltip("Cooldown before another object can be loaded into the cannon.")]
        private float _timeBetweenLaunches = 0.5f;
        [field: SerializeField, Tooltip("An optional prefab containing display information tos how when a target is loaded into the cannon.")]
        private GameObject _tooltipPrefab;
        [field: SerializeField, Tooltip("The location to place the instantiated tooltip object.")]
        private Transform _tooltipAnchor;
        /// <summary>
        /// False from a load until the post-launch cooldown ends, so the cannon holds at most one
        /// body at a time.
        /// </summary>
        private bool _canLoad = true;
        /// <summary>
        /// Non-null only while a body is held; Update does nothing otherwise.
        /// </summary>
        private Rigidbody _currentCannonBall = null;
        private BallPlayerBoard _marbleBallBoard;
        /// <summary>
        /// Counts down from _targetTime; with _targetTime 1 and frames of about 0.016 s, it reaches
        /// zero after roughly 63 frames.
        /// </summary>
        private float _canLaunchTimer;
        private GameObject _tooltipObjectInstance;

        protected override void Initialize()
        {
            base.Initialize();
            // May find no board, so every later use of it is null-checked.
            _marbleBallBoard = FindObjectOfType<BallPlayerBoard>();

            if(_tooltipPrefab != null)
            { 
                // Spawned under the anchor with its local pose reset so it sits exactly on it,
                // then hidden until a launch is allowed.
                _tooltipObjectInstance = Instantiate(_tooltipPrefab,_tooltipAnchor);
                _tooltipObjectInstance.transform.localPosition = Vector3.zero;
                _tooltipObjectInstance.transform.localRotation = Quaternion.identity;
                _tooltipObjectInstance.SetActive(false);
            }
        }

        private void Update()
        {
            // Keep repositioning Ball to be at launch point
            if (_currentCannonBall != null)
            {
                // The body is kinematic with position frozen, so it follows the launch point only
                // through this per-frame assignment.
                _currentCannonBall.transform.position = GetCurrentLaunchPosition();
                _canLaunchTimer -= Time.deltaTime;
                // The timer keeps decreasing once it is below zero, so the tooltip stays shown and
                // jump is polled every frame until launch.
                if (PlayerController.Instance != null && _canLaunchTimer <= 0)
                {
                    if (_tooltipObjectInstance != null)
                    {
                        _tooltipObjectInstance.SetActive(true);
                    }
                    if (PlayerController.Instance.Input.JumpDown)
                    {         
                        // Physics must be restored before the force, because a kinematic or frozen
                        // body would not respond to it.
                        _currentCannonBall.useGravity = true;
                        _currentCannonBall.isKinematic = false;
                        _currentCannonBall.constraints = RigidbodyConstraints.None;
                        DoApplyForce(_currentCannonBall, _currentCannonBall.transform.position, transform.forward);
                        // Cleared immediately so Update stops pinning the body, while _canLoad
                        // stays false until the delayed callback runs.
                        _currentCannonBall = null;
                        if (_tooltipObjectInstance != null)
                        {
                            _tooltipObjectInstance.SetActive(false);
                        }
                        HelperFunctions.DelayAction(this, () =>
                        {
                            _canLoad = true;
                            if (_marbleBallBoard != null)
                            {
                                _marbleBallBoard.EnableBoardControl();
                            }
                        }, _timeBetweenLaunches);
                    }
                }
            }
        }

        /// <summary>
        /// Handles when a Rigidbody enters this catapult
        /// </summary>
        protected override void HandleTrigger(Rigidbody body)
        {
            // Bodies arriving while one is held, or during the cooldown, are ignored and left
            // untouched.
            if (!_canLoad) { return; }

            // Established Constraints
            body.transform.position = GetCurrentLaunchPosition();
            body.useGravity = false;
            body.isKinematic = true;
            body.constraints = RigidbodyConstraints.FreezePosition |
                                RigidbodyConstraints.FreezeRotation;

            _currentCannonBall = body;
            _canLoad = false;
            // The launch delay is restarted for each newly loaded body.
            _canLaunchTimer = _targetTime;
            if (_marbleBallBoard != null)
            {
                _marbleBallBoard.DisableBoardControl();
            }
        }

        #region HELPERS

        /// <summary>
        /// Returns the launch point's position or this GameObject's position if not set.
        /// </summary>
        private Vector3 GetCurrentLaunchPosition()
        {
            // Falls back to the cannon's own position when no launch point is assigned.
            return _launchPoint != null
                ? _launchPoint.position
                : transform.position;
        }

        #endregion
    }
}
