/*
 * Turns frame-to-frame changes in this object's local rotation into a signed turning value in [-1,
 * 1] and writes it to an animator float. Each Update compares the current local rotation with the
 * one stored on the previous frame. It adds the scaled change to a value that decays toward zero,
 * then stores the rotation for the next frame.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Animators
{
    public class AnimatorTurningPropertyController : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private float _turningValue = 0f;

        [SerializeField]
        private Vector3 _rightDirection = Vector3.right;
        [SerializeField]
        private Vector3 _forwardDirection = Vector3.forward;

        [SerializeField]
        [Tooltip("How much (per second) our turning will move towards 0.")]
        private float _propertyLinearDamping = 1f;

        [SerializeField]
        [Tooltip("How much to multiply the turning values by (turning value of 1 = 180 degree shift)")]
        private float _propertyMultiplier = 4;

        [SerializeField]
        private string _propertyName = "Turning";
        private Quaternion _lastLocalRotation = Quaternion.identity;

        private void Reset()
        {
            _animator = GetComponentInChildren<Animator>();
        }

        private void Update()
        {
            if (_animator == null || string.IsNullOrEmpty(_propertyName))
                return;

            Quaternion localRotation = transform.localRotation;
            // Maps the angle between the old and new forward vectors onto 0..1: the same direction
            // gives a dot of 1 and a result of 0, the opposite direction gives -1 and 1, and a 90
            // degree turn gives 0.5.
            float turnDelta = 1f - (Vector3.Dot(localRotation * _forwardDirection, _lastLocalRotation * _forwardDirection) + 1f) * 0.5f;
            // The sign depends on whether the new forward leans toward the old right direction, so
            // turns toward _rightDirection come out positive.
            turnDelta *= Mathf.Sign(Vector3.Dot(localRotation * _forwardDirection, _lastLocalRotation * _rightDirection));
            turnDelta *= _propertyMultiplier;
            _lastLocalRotation = localRotation;
            // Decay is applied before the new delta is added, so a steady turn holds the value up,
            // while an idle object returns to zero at _propertyLinearDamping per second.
            _turningValue = Mathf.MoveTowards(_turningValue, 0, _propertyLinearDamping * Time.deltaTime);
            _turningValue += turnDelta;
            _turningValue = Mathf.Clamp(_turningValue, -1, 1);
            _animator.SetFloat(_propertyName, _turningValue);
        }
    }
}
