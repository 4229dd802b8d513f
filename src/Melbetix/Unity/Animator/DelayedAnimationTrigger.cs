/*
 * Each time the object is enabled, waits a random delay and then sets whichever trigger, integer,
 * bool and float parameters have names filled in on an Animator. The float is picked at random
 * from a range.
 */
using System.Collections;
using UnityEngine;

namespace Melbetix.Unity.Animator
{
    public class DelayedAnimationTrigger : UnityEngine.MonoBehaviour
    {
        public UnityEngine.Animator Animator;
        public string AnimationTrigger;
        public string AnimationBoolName;
        public bool AnimationBoolValue;
        public string AnimationIntName;
        public int AnimationInt;
        public string AnimationFloatName;
        public RangeValue AnimationFloatRange;
        public RangeValue RandomDelay = new RangeValue(1f, 2f);

        void Start()
        {
            // Falls back to an Animator on this object only when none was assigned.
            if(Animator == null)
            {
                Animator = GetComponent<UnityEngine.Animator>();
            }
        }

        void OnEnable()
        {
            StartCoroutine(DoWork());
        }

        IEnumerator DoWork()
        {
            // The delay is drawn again on every enable. Deactivating the object during the wait
            // stops the coroutine, so nothing is set.
            yield return new WaitForSeconds(RandomDelay.RandomInRange);

            if(Animator != null)
            {
                if(!string.IsNullOrEmpty(AnimationTrigger))
                {
                    Animator.SetTrigger(AnimationTrigger);
                }

                if(!string.IsNullOrEmpty(AnimationIntName))
                {
                    Animator.SetInteger(AnimationIntName, AnimationInt);
                }

                if(!string.IsNullOrEmpty(AnimationBoolName))
                {
                    Animator.SetBool(AnimationBoolName, AnimationBoolValue);
                }

                if(!string.IsNullOrEmpty(AnimationFloatName))
                {
                    // The float overload of Random.Range includes both ends of the range.
                    Animator.SetFloat(AnimationFloatName, Random.Range(AnimationFloatRange.MinValue, AnimationFloatRange.MaxValue));
                }
            }
        }
    }
}
