/*
 * Links activator objects to animators so that an animator's triggers fire when its activator is
 * disabled. In Start, each complete pair gets an ActivatorProxy added to the activator, which
 * holds the animator and the shared trigger list. The start triggers are fired on each paired
 * animator at once. The triggers themselves fire later, from the proxy's OnDisable.
 */
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.Animators
{
    public class ActivationAnimator : MonoBehaviour
    {
        [SerializeField]
        private string[] _toTriggerOnStart;

        [SerializeField]
        private string[] _triggers;

        [SerializeField]
        private ObjectPair[] _objects;

        private void Start()
        {
            if (_objects == null)
                return;

            for (int i = 0; i < _objects.Length; i++)
            {
                ObjectPair pair = _objects[i];
                // Pairs missing either reference get no proxy and no start triggers.
                if (pair.Activator == null || pair.Animator == null)
                    continue;

                ActivatorProxy proxy = pair.Activator.AddComponent<ActivatorProxy>();
                proxy.SetAnimator(pair.Animator);
                // Every proxy receives the same array reference, so all activators fire the same
                // trigger set.
                proxy.SetTriggers(_triggers);

                if (_toTriggerOnStart != null)
                {
                    for (int j = 0; j < _toTriggerOnStart.Length; j++)
                    {
                        string triggerName = _toTriggerOnStart[j];
                        if (string.IsNullOrEmpty(triggerName))
                            continue;

                        // If one animator appears in several pairs, its start triggers are set
                        // once per pair.
                        pair.Animator.SetTrigger(triggerName);
                    }
                }
            }
        }

        [Serializable]
        private class ObjectPair 
        {
            public GameObject Activator;
            public Animator Animator;
        }

        /// <summary>
        /// Added at runtime by ActivationAnimator. It fires the stored triggers on the stored
        /// animator whenever its own GameObject is disabled.
        /// </summary>
        private class ActivatorProxy : MonoBehaviour
        {
            private string[] _triggers;
            private Animator _animator;

            public void SetAnimator(Animator animator)
            {
                _animator = animator;
            }

            public void SetTriggers(string[] triggers)
            {
                _triggers = triggers;
            }

            private void OnDisable()
            {
                // Fires on each disable, so toggling the activator off repeatedly resends the
                // triggers each time.
                if (_animator != null && _triggers.Length > 0)
                {
                    for (int i = 0; i < _triggers.Length; i++)
                    {
                        string triggerName = _triggers[i];
                        if (string.IsNullOrEmpty(triggerName))
                            continue;

                        _animator.SetTrigger(triggerName);
                    }
                }
            }
        }
    }
}
