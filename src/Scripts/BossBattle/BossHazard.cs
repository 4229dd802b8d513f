/*
 * Slides a hazard along its approach anchor's local X axis to line up with the target, and fires
 * an attack trigger on a cooldown. Update adopts the player as the target when none is set, then
 * approaches, then attacks. The _attacking flag stops movement and blocks new triggers until the
 * OnAttackEnd animation callback clears it.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public class BossHazard : MonoBehaviour
    {
        [SerializeField] private Animator _animator;
        [SerializeField] private Transform _approachAnchor;
        [SerializeField] private float _moveSpeed = 1f, _moveLerpSpeed = 2f, _rotationLerpSpeed = 2f;
        [SerializeField] private string _attackTriggerName = "Attack";
        [SerializeField] private float _attackDelay = 2f;
        [SerializeField] private Transform _target;

        private bool _attacking = false;
        private float _nextAttack = 0f;

        // Animation Callbacks
        private void OnAttackEnd()
        {
            _attacking = false;
            // The delay counts from the end of the swing, not from its start.
            _nextAttack = Time.time + _attackDelay;
        }

        private void OnAttackSwipe()
        {
        }

        private void OnAttackBegin()
        {
            _attacking = true;
        }

        private void UpdateApproach()
        {
            if (_approachAnchor == null || _target == null || _attacking) return;

            Vector3 currentPos = transform.position;
            Vector3 approachTargetPos = _approachAnchor.InverseTransformPoint(_target.position);

            // Y and Z are zeroed in anchor space, so only the target's offset along the anchor's X
            // axis is tracked; a local point of (3, 1, 5) becomes (3, 0, 0).
            approachTargetPos.z = 0f;
            approachTargetPos.y = 0f;

            approachTargetPos = _approachAnchor.TransformPoint(approachTargetPos);

            // Lerp closes a fraction of the gap each frame, and MoveTowards then moves up to
            // _moveSpeed units per second further, so the hazard arrives instead of only easing
            // closer.
            currentPos = Vector3.Lerp(currentPos, approachTargetPos, _moveLerpSpeed * Time.deltaTime);
            currentPos = Vector3.MoveTowards(currentPos, approachTargetPos, _moveSpeed * Time.deltaTime);

            transform.position = currentPos;

            transform.rotation = Quaternion.Lerp(transform.rotation, _approachAnchor.rotation, _rotationLerpSpeed * Time.deltaTime);
        }

        private void UpdateAttack()
        {
            if (_attacking || _target == null || _animator == null || string.IsNullOrEmpty(_attackTriggerName)) return;

            if (Time.time > _nextAttack)
            {
                _attacking = true;
                _animator.SetTrigger(_attackTriggerName);
            }
        }

        private void Update()
        {
            if (_target == null && PlayerController.Instance != null)
            {
                _target = PlayerController.Instance.transform;
            }

            UpdateApproach();
            UpdateAttack();
        }
    }
}
