/*
 * Runs a player-aimed cannon that responds to input only between a round-start and a round-end
 * event. A press of the action button fires a physics ball once the fire cooldown has passed.
 * Strong vertical input steps the pitch through three tiers instead. Ammo is checked through an
 * optional ShootingGalleryAmmoManager on the same object, and each shot that passes the check
 * sends a CannonFiredEvent.
 */
using System;
using Melbetix.SuperLucky.Gameplay.Player;

namespace Melbetix.SuperLucky.Gameplay.Minigames.ShootingGallery
{
    public class ShootingGalleryCannon : UnityEngine.MonoBehaviour
    {
        private const float VerticalInputThreshold = 0.75f;
        [UnityEngine.SerializeField] private UnityEngine.GameObject _ballPrefab;
        [UnityEngine.SerializeField] private UnityEngine.Transform _ballAnchor;
        [UnityEngine.SerializeField] private float _ballForce;
        [UnityEngine.SerializeField] private float _fireCooldown = 1.5f;
        [UnityEngine.SerializeField] private float _angleCooldown = 0.3f;
        /// <summary>
        /// Each component is the X angle for one tier: x for tier 0, y for tier 1 and z for tier 2,
        /// read by Vector3 indexing.
        /// </summary>
        [UnityEngine.SerializeField] private UnityEngine.Vector3 _anglePerTier;
        [UnityEngine.SerializeField] private bool _isAdjustable;
        private float _lastFireTime;
        private float _lastAngleAdjustTime;
        /// <summary>
        /// False until a RoundStartEvent arrives, so Update ignores input before the first round
        /// and after each round ends.
        /// </summary>
        private bool _cannonEnabled;
        private ShootingGalleryAmmoManager _ammoManager;
        private int _currentTier;

        private void Start()
        {
            _currentTier = 0;
            // Only the pitch changes; Y and Z keep the current local euler angles.
            transform.localRotation = UnityEngine.Quaternion.Euler(_anglePerTier[_currentTier], transform.localEulerAngles.y, transform.localEulerAngles.z);
            _ammoManager = GetComponent<ShootingGalleryAmmoManager>();

            if (Melbetix.Unity.Events.GlobalEvents.HasInstance)
            {
                Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler<ShootingGalleryManager.RoundStartEvent>(OnRoundStartEvent);
                Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler<ShootingGalleryManager.RoundEndEvent>(OnRoundEndEvent);
            }
        }

        private void OnDestroy()
        {
            if (Melbetix.Unity.Events.GlobalEvents.HasInstance)
            {
                Melbetix.Unity.Events.GlobalEvents.Node.RemoveEventHandler<ShootingGalleryManager.RoundStartEvent>(OnRoundStartEvent);
                Melbetix.Unity.Events.GlobalEvents.Node.RemoveEventHandler<ShootingGalleryManager.RoundEndEvent>(OnRoundEndEvent);
            }
        }

        private void OnRoundStartEvent(ShootingGalleryManager.RoundStartEvent e)
        {
            _cannonEnabled = true;
        }

        private void OnRoundEndEvent(ShootingGalleryManager.RoundEndEvent e)
        {
            _cannonEnabled = false;
        }

        private void FireBall()
        {
            if (_ammoManager != null)
            {
                // With zero ammo no ball is fired, but Update has already set _lastFireTime, so
                // the cooldown still starts. Without an ammo manager the ball fires with no check
                // and no event.
                if (_ammoManager.GetAmmoCount() == 0)
                {
                    return;
                }

                if (Melbetix.Unity.Events.GlobalEvents.HasInstance)
                {
                    Melbetix.Unity.Events.GlobalEvents.Node.SendExplicitEvent(new ShootingGalleryManager.CannonFiredEvent(1));
                }
            }

            var ball = UnityEngine.Object.Instantiate(_ballPrefab, _ballAnchor.position, _ballAnchor.rotation);
            var ballForce = transform.forward.normalized * _ballForce;
            ball.GetComponent<UnityEngine.Rigidbody>().AddForce(ballForce);
        }

        private void AdjustAngle(bool up)
        {
            var direction = up ? 1 : -1;
            // The tier is clamped to 0..2. At tier 2, moving up gives Clamp(3,0,2)=2, so it
            // returns early without restarting the angle cooldown. From tier 0, Clamp(1,0,2)=1
            // differs, so the tier advances.
            if (_currentTier == UnityEngine.Mathf.Clamp(_currentTier + direction, 0, 2))
            {
                return;
            }

            _lastAngleAdjustTime = UnityEngine.Time.time;
            _currentTier += direction;
            transform.localRotation = UnityEngine.Quaternion.Euler(_anglePerTier[_currentTier], transform.localEulerAngles.y, transform.localEulerAngles.z);
        }

        private void Update()
        {
            if (!_cannonEnabled)
            {
                return;
            }

            var isMovingUp = PlayerController.Instance.Input.RawInput.y > 0;
            // Firing wins over aiming in the same frame. The test is strict, so with a 1.5 s
            // cooldown after a shot at 10.0, the next shot comes only after 11.5.
            if (PlayerController.Instance.Input.ActionButtonDown && UnityEngine.Time.time > _lastFireTime + _fireCooldown)
            {
                _lastFireTime = UnityEngine.Time.time;
                FireBall();
            }
            else if (UnityEngine.Mathf.Abs(PlayerController.Instance.Input.RawInput.y) > VerticalInputThreshold && UnityEngine.Time.time > _lastAngleAdjustTime + _angleCooldown && _isAdjustable)
            {
                // Runs only when |RawInput.y| exceeds 0.75 and the cannon is adjustable; the sign
                // of y picks the direction.
                AdjustAngle(isMovingUp);
            }
        }
    }
}
