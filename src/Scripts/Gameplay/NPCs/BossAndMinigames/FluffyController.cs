/*
 * Moves this character in a chain of arc jumps while playing is on. Each jump goes to the current
 * node of the selector's active sequence or, with no selector assigned, to the player's position
 * at last ground-contact height. Update runs three phases driven by _jumpEndTime and _wasJumping:
 * flight along a sine arc, a single landing frame that fires the land trigger and advances the
 * node index, and a waiting phase that turns toward the target and starts the next jump after
 * _jumpDelay. When the index reaches the sequence's node count, playing turns off and the
 * completion shared trigger is sent.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Sequences;
using Melbetix.Unity.Events;

using UnityEngine;

using Debug = Melbetix.Unity.Debug.DebugMelbetix;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    using Debug = Melbetix.Unity.Debug.DebugMelbetix;
    public class FluffyController : MonoBehaviour
    {
        /// <summary>
        /// Compared squared against the flattened distance, so targets 1.5 units or closer
        /// horizontally do not change the facing target.
        /// </summary>
        private const float MinDistanceToFacePlayer = 1.5f;

        public NodeSequenceSelector SequenceSelector { get; private set; }

        [SerializeField]
        private float _minJumpHeight = 4.0f;

        [SerializeField]
        private float _jumpHeightPerUnitOfDistance = 0.5f;

        [SerializeField]
        private string _jumpAnimTrigger = "Jump";

        [SerializeField]
        private string _landAnimTrigger = "Land";

        [SerializeField]
        private float _jumpDuration = 1.0f;

        [SerializeField]
        private float _jumpDelay = 1.0f;

        [SerializeField]
        private float _rotationSpeed = 360.0f;

        [SerializeField]
        private float _rotationLerpSpeed = 4.0f;

        [SerializeField]
        private Animator _animator;

        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        private string _triggerOnComplete;

        [SerializeField]
        private NodeSequenceSelector _sequenceSelector;

        /// <summary>
        /// _faceRotation is the intermediate rotation that steps toward _faceRotationTarget; the
        /// transform then eases toward _faceRotation.
        /// </summary>
        private Quaternion _faceRotation;
        private Quaternion _faceRotationTarget;

        private Vector3 _jumpStartPosition;
        private Vector3 _jumpEndPosition;
        /// <summary>
        /// This starts at zero, so Update begins in the waiting phase and the first jump starts
        /// once Time.time exceeds _jumpDelay.
        /// </summary>
        private float _jumpEndTime;
        private float _jumpHeight;

        private bool _isPlaying;

        private int _currentNodeIndex;

        private bool _wasJumping;

        #region Public Functions

        /// <summary>
        /// Only a real change does anything. Turning on restarts at node 0, and turning off sends
        /// the completion trigger, whether it comes from sequence completion or from an outside
        /// caller.
        /// </summary>
        public void SetIsPlaying(bool state)
        {
            if (_isPlaying != state)
            {
                _isPlaying = state;
                if (_isPlaying)
                {
                    _currentNodeIndex = 0;
                }
                else
                {
                    SharedTrigger.Send(this, _triggerOnComplete, gameObject);

                }
            }
        }

        #endregion

        #region MonoBehaviour

        private void Start()
        {
            _faceRotation = transform.rotation;
            // Start and end are both set to the current position so the waiting phase, which snaps
            // to _jumpEndPosition, does not move the character before its first jump.
            _jumpStartPosition = _jumpEndPosition = transform.position;
        }

        /// <summary>
        /// With no selector this returns false, so the player-following mode never completes. With
        /// a selector but no active sequence it counts as complete.
        /// </summary>
        private bool GetIsSequenceComplete()
        {
            if (_sequenceSelector == null)
            {
                return false;
            }

            var currentSequence = _sequenceSelector.GetActiveSequence();
            if (currentSequence == null)
            {
                return true;
            }

            // Hard-literal index reference to the current node is technically fine because we aren't modifying the array of nodes on a NodeSequence.
            return _currentNodeIndex >= currentSequence.TransformCount;
        }

        /// <summary>
        /// In both error branches the target is a zero vector and the result is false, so callers
        /// skip the jump and the character stays put. In the player fallback the height comes from
        /// the last ground contact, so jumps land at ground level even while the player is
        /// airborne.
        /// </summary>
        private bool TryGetTargetPosition(out Vector3 targetPosition)
        {
            if (_sequenceSelector != null)
            {
                var currentSequence = _sequenceSelector.GetActiveSequence();
                if (currentSequence != null)
                {
                    // Hard-literal index reference to the current node is technically fine because we aren't modifying the array of nodes on a NodeSequence.
                    var node = currentSequence.GetTransform(_currentNodeIndex);
                    if (node != null)
                    {
                        targetPosition = node.transform.position;
                        return true;
                    }
                    else
                    {
                        Debug.LogErrorFormat("SequenceSelector on {0} referenced by {1} exists and has an active sequence, but doesn't have an active node!", _sequenceSelector.name, this.name);
                        targetPosition = Vector3.zero;
                        return false;
                    }
                }
                else
                {
                    Debug.LogErrorFormat("SequenceSelector on {0} referenced by {1} exists, but doesn't have an active sequence!", _sequenceSelector.name, this.name);
                    targetPosition = Vector3.zero;
                    return false;
                }
            }
            else
            {
                // fallback to the player
                targetPosition = Player.PlayerController.Instance.transform.position;
                targetPosition.y = Player.PlayerController.Instance.LastGroundContactPosition.y;
                return true;
            }
        }

        private void TryJump()
        {
            Vector3 targetPosition;
            if (!TryGetTargetPosition(out targetPosition))
            {
                return;
            }

            // The vector is flattened so jump height depends only on horizontal distance.
            Vector3 toTarget = targetPosition - transform.position;
            toTarget.y = 0.0f;

            _jumpEndTime = Time.time + _jumpDuration;
            _jumpStartPosition = transform.position;
            _jumpEndPosition = targetPosition;
            _jumpEndPosition.y = targetPosition.y;

            // Example: with a minimum of 4 and 0.5 per unit, a 6-unit jump gives 3, which is
            // raised to 4; a 12-unit jump gives 6.
            _jumpHeight = Mathf.Max(_minJumpHeight, _jumpHeightPerUnitOfDistance * toTarget.magnitude);

            if (_animator != null && !string.IsNullOrEmpty(_jumpAnimTrigger))
            {
                _animator.SetTrigger(_jumpAnimTrigger);
            }
        }

        private void DoJumpActiveUpdate()
        {
            // Alpha runs from 0 to 1 over the jump, and sin(alpha·π) is 0 at both ends and 1 at
            // the midpoint. Example: halfway through, the position is the midpoint of start and
            // end raised by the full _jumpHeight.
            float jumpStartTime = _jumpEndTime - _jumpDuration;
            float alpha = (Time.time - jumpStartTime) / _jumpDuration;

            Vector3 pos = Vector3.Lerp(_jumpStartPosition, _jumpEndPosition, alpha);
            pos.y += Mathf.Sin(alpha * Mathf.PI) * _jumpHeight;

            transform.position = pos;
        }

        private void DoJumpPendingUpdate()
        {
            Vector3 targetPosition;
            if (!TryGetTargetPosition(out targetPosition))
            {
                return;
            }

            Vector3 toTarget = targetPosition - transform.position;
            toTarget.y = 0.0f;
            if (toTarget.sqrMagnitude > (MinDistanceToFacePlayer * MinDistanceToFacePlayer))
            {
                _faceRotationTarget = Quaternion.LookRotation(toTarget);
            }

            // The delay is measured from the previous landing time, and the wait ends only once it
            // has passed.
            if (Time.time > (_jumpEndTime + _jumpDelay) )
            {
                TryJump();
            }
            else
            {
                // Don't bother lerping during phases where we aren't actually moving
                transform.position = _jumpEndPosition;
            }
        }

        private void Update()
        {
            // Without a player or while not playing, nothing moves or rotates, even in selector
            // mode, which does not target the player.
            if (Player.PlayerController.Instance == null || !_isPlaying)
            {
                return;
            }

            // The landing branch runs for exactly one frame after a jump, because it clears
            // _wasJumping.
            if (Time.time < _jumpEndTime)
            {
                _wasJumping = true;
                DoJumpActiveUpdate();
            }
            else if (_wasJumping)
            {
                if (_animator != null && !string.IsNullOrEmpty(_landAnimTrigger))
                {
                    _animator.SetTrigger(_landAnimTrigger);
                }
                _wasJumping = false;
                // Completion is checked right after advancing. Example: with 3 nodes, the third
                // landing makes the index 3, which is at least 3, so playing stops.
                _currentNodeIndex++;

                if (GetIsSequenceComplete())
                {
                    SetIsPlaying(false);
                }
            }
            else
            {
                DoJumpPendingUpdate();
            }

            // RotateTowards caps turning at _rotationSpeed degrees per second (360 is one full
            // turn per second). Lerp then moves the actual rotation a further
            // _rotationLerpSpeed·deltaTime fraction of the way each frame.
            _faceRotation = Quaternion.RotateTowards(_faceRotation, _faceRotationTarget, _rotationSpeed * Time.deltaTime);
            transform.rotation = Quaternion.Lerp(transform.rotation, _faceRotation, _rotationLerpSpeed * Time.deltaTime);
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(_triggerOnComplete, this);
        }

        #endregion
    }
}
