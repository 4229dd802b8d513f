/*
 * Sets one animator trigger after an optional delay when the object starts.
 */
using System.Collections;
using UnityEngine;

namespace Melbetix.SuperLucky.Animators
{
    public class SetAnimationTriggerOnStart : MonoBehaviour
    {
        [SerializeField]
        private Animator _animator;

        [SerializeField]
        private float _delay = 0f;

        [SerializeField]
        private bool _doViaStaticRoutine = false;

        [SerializeField]
        private string _trigger = "Reset";

        private IEnumerator TriggerRoutine()
        {
            // A delay of zero or less skips the wait, so the trigger is set in the same frame as
            // Start.
            if (_delay > 0)
                yield return new WaitForSeconds(_delay);

            if (_animator != null)
                _animator.SetTrigger(_trigger);
        }

        private void Start()
        {
            if (_doViaStaticRoutine)
                StaticCoroutine.Do(TriggerRoutine());
            else
                StartCoroutine(TriggerRoutine());
        }
    }
}
