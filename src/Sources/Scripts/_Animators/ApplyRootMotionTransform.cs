/*
 * Moves a separate parent transform with the animator's root motion instead of letting the
 * animated object move itself.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Animators
{
    public class ApplyRootMotionTransform : MonoBehaviour
    {
        public Transform ParentTransform;
        private Animator _animator;

        private void Start()
        {
            _animator = GetComponent<Animator>();
        }

        /// <summary>
        /// Implementing this callback makes Unity hand root motion to the script. Rotation is
        /// copied as an absolute value, while position accumulates per-frame deltas.
        /// </summary>
        private void OnAnimatorMove()
        {
            if (!ParentTransform || !_animator)
                return;

            ParentTransform.rotation = _animator.rootRotation;
            ParentTransform.position += _animator.deltaPosition;
        }
    }
}
