/*
 * Listens for a named shared trigger and, after a delay, switches a target on or off according to
 * SetEnabled. Start makes this GameObject the target when none is set, then registers the
 * listener. Each trigger schedules a delayed action that picks the switching call from the
 * target's runtime type. OnDrawGizmos draws the trigger's input link in the editor.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Triggerable
{
 	/// <summary>
    /// Enables or disables a target object, component or renderer when a shared trigger is received, after an optional delay.
    /// </summary>
    public class EnableOnSharedTrigger
        : Element
    {
        [SharedTrigger(VisualLinkType.Trigger)]
        public string SharedTriggerName;

        public Object ToEnable;
        
        [SerializeField]
        private float _delay;
        public bool SetEnabled = true;

        private void Start()
        {
            if (ToEnable == null)
                ToEnable = gameObject;

            SharedTrigger.Listen(this, OnSharedTrigger, SharedTriggerName);
        }

        private void OnSharedTrigger()
        {
            HelperFunctions.DelayAction(this, () =>
            {
                // The target is checked again when the delayed action runs, since it may have been
                // destroyed during the delay; Unity's == null also catches destroyed objects.
                if (ToEnable == null)
                    return;

                if (ToEnable is Behaviour)
                {
                    var toEnable = (ToEnable as Behaviour);
                    toEnable.enabled = SetEnabled;
                }
                else if (ToEnable is Renderer)
                {
                    var toEnable = (ToEnable as Renderer);
                    toEnable.enabled = SetEnabled;
                }
                else if (ToEnable is GameObject)
                {
                    var toEnable = (ToEnable as GameObject);
                    toEnable.SetActive(SetEnabled);
                }
                else if (ToEnable is Transform)
                {
                    var toEnable = (ToEnable as Transform);
                    toEnable.gameObject.SetActive(SetEnabled);
                }
                else
                {
                    // Any other type, such as a Collider, is left unchanged and only logged.
                    DebugMelbetix.LogError("ToEnable is not Behaviour, Renderer, or GameObject");
                }
            }, _delay);
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawInputTrigger(SharedTriggerName, this);
        }

    }
}
