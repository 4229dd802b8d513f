/*
 * Cycles one target post between hidden and shown at random intervals. Deactivate hides the target
 * and schedules the next activation. Update starts the post's raise animation early by the clip's
 * length, and the keyframe event named by _activateTargetAnimEvent then calls Activate. Activate
 * shows the existing target or instantiates one from the RandomPrefabPool, and it schedules the
 * deactivation. A hit drops the current target and asks for its destruction, so the next
 * activation spawns a fresh prefab.
 */
using Melbetix.Events;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Utilities;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Minigames.ShootingGallery
{
    public class ShootingGalleryRandomTargetSpawner : MonoBehaviour
    {
        [SerializeField] private Vector2 _waitBeforeActivatingRange;
        [SerializeField] private Vector2 _waitBeforeDeactivatingRange;
        [SerializeField] private GameObject _inactivePost;
        [SerializeField] private Transform _targetSpawnPoint;
        [SerializeField] private AnimationClip _raisePostClip;
        [SerializeField] private string _activateTargetAnimEvent = "Activate_Target";
        [SerializeField] private string _raisePostTrigger = "RaisePost";
        private bool _isRising;
        private bool _isTargetActive;
        /// <summary>
        /// Both times are Time.time values offset by a random x..y wait. For example, deactivating
        /// at 10 with _waitBeforeActivatingRange (2,4) could set 13.
        /// </summary>
        private float _nextActivationTime;
        private float _nextDeactivationTime;
        private RandomPrefabPool _prefabPool;
        private GameObject _currentTarget;
        private AnimationEffects _inactivePostAnimationEffects;
        private Animator _inactivePostAnimator;
        /// <summary>
        /// Stays 0 when no raise clip is assigned, so the raise starts exactly at the activation
        /// time.
        /// </summary>
        private float _raisePostDuration;

        private void Start()
        {
            _prefabPool = GetComponent<RandomPrefabPool>();
            if (_prefabPool == null)
            {
                DebugMelbetix.LogError($"ShootingGalleryTargetRowSpawner[{name}] is missing a RandomPrefabPool.");
            }

            _inactivePostAnimator = _inactivePost.GetComponent<Animator>();
            _inactivePostAnimationEffects = _inactivePost.GetComponent<AnimationEffects>();

            if (_inactivePostAnimationEffects != null)
            {
                _inactivePostAnimationEffects.AnimationCallback += AnimationKeyFrameCallback;
            }

            if (_raisePostClip != null)
            {
                _raisePostDuration = _raisePostClip.length;
            }

            // Schedules the first activation; _currentTarget is still null here, so nothing is
            // hidden.
            Deactivate();
            this.RegisterEventHandler<ShootingGalleryTarget.LocalHitEvent>(OnHitEvent, true);
        }

        private void RaisePost()
        {
            if (_inactivePostAnimator != null)
            {
                _inactivePostAnimator.SetTrigger(_raisePostTrigger);
            }
        }

        private void Activate()
        {
            if (_isTargetActive)
            {
                return;
            }

            // Deactivate only hides a target, so the same object is reused until a hit clears the
            // reference.
            if (_currentTarget == null)
            {
                var newTarget = GetNewTarget();
                if (newTarget != null)
                {
                    _currentTarget = newTarget;
                    // Parenting and placement happen only on instantiation; a reused target keeps
                    // its earlier pose.
                    _currentTarget.transform.parent = transform;
                    _currentTarget.transform.position = _targetSpawnPoint.position;
                    _currentTarget.transform.rotation = _targetSpawnPoint.rotation;
                }
            }
            else
            {
                _currentTarget.SetActive(true);
            }

            _isTargetActive = true;
            // Clears the flag Update set, so the next inactive period can raise the post again.
            _isRising = false;
            _nextDeactivationTime = Time.time + Random.Range(_waitBeforeDeactivatingRange.x, _waitBeforeDeactivatingRange.y);
        }

        private void Deactivate()
        {
            _isTargetActive = false;
            if (_currentTarget != null)
            {
                _currentTarget.SetActive(false);
            }

            _nextActivationTime = Time.time + Random.Range(_waitBeforeActivatingRange.x, _waitBeforeActivatingRange.y);
        }

        private GameObject GetNewTarget()
        {
            if (_prefabPool == null)
            {
                return null;
            }

            var prefab = _prefabPool.GetPrefab();
            if (prefab == null)
            {
                return null;
            }

            return Instantiate(prefab);
        }

        private void OnHitEvent(ShootingGalleryTarget.LocalHitEvent e)
        {
            // The next Activate instantiates a new target. _isTargetActive stays true, so the
            // spawner still waits for the deactivation time before the next cycle begins.
            e.DestroyTarget = true;
            _currentTarget = null;
        }

        private void AnimationKeyFrameCallback(string eventName)
        {
            if (string.Compare(eventName, _activateTargetAnimEvent) == 0)
            {
                Activate();
            }
        }

        private void Update()
        {
            if (_isTargetActive)
            {
                if (Time.time > _nextDeactivationTime)
                {
                    Deactivate();
                }
            }
            else if (Time.time >= _nextActivationTime - _raisePostDuration && !_isRising)
            {
                // Subtracting the clip length makes the raise end near the scheduled time: with
                // activation due at 13 and a 1 s clip, the trigger fires at 12. _isRising stops
                // the trigger from being set on every frame.
                _isRising = true;
                RaisePost();
            }
        }
    }
}
