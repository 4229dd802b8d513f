/*
 * A switch that flips on swipe interactions or when other components call Toggle or SilentToggle.
 * Every state change passes through SetOn. SetOn updates both the serialized _on and the runtime
 * _reallyOn, then OnStateChange sends the signal and the on or off trigger, plays the effect,
 * updates the animator and fires telemetry. When RememberToggleState is set, Start registers the
 * switch with the record system. SerializeToObjectTable then saves On or restores it, and a
 * restored value is applied with fromPersistence true.
 */
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Records;
using static Melbetix.SuperLucky.Records.ObjectTable;
using Melbetix.SuperLucky.Telemetry;
using Melbetix.Unity.Debug;
using UnityEngine;
using Melbetix.Unity.Events;

namespace Melbetix.SuperLucky.Triggerable
{
    public class SignalSwitch : Element, ISerializeToObjectTable
    {
        public const float SwitchAngle = 45f;

        public const float SwitchDuration = 0.35f;

        public const float FailShakeDuration = 0.25f;

        public const float FailShakeRotationMagnitude = 4f;

        /// <summary>
        /// Minimum seconds between accepted swipes. _lastTrigger starts at -TriggerCooldown, so a
        /// swipe at time 0 passes the check, because 0 &lt; -0.35 + 0.35 is false.
        /// </summary>
        public const float TriggerCooldown = 0.35f;

        [Tooltip("Signal the switch updates.")]
        [Melbetix.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Signal, true)]
        public string SignalName;

        [Tooltip("Trigger sent when switch is turned on.")]
        [Melbetix.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
        public string OnTrigger;

        [Tooltip("Trigger sent when switch is turned off.")]
        [Melbetix.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
        public string OffTrigger;

        [Tooltip("Trigger sent when switch is turned on from persistence. If this is ")]
        [Melbetix.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
        public string PersistenceOnTrigger;

        public string OnBooleanName = "Active";

        public string StuckTriggerName = "Stuck";

        public Animator SwitchAnimator;

        public string SwitchEffect;

        public string FailEffect;

        public bool CanToggle = true;

        public bool RememberToggleState = false;

        [SerializeField]
        private bool _on;

        public bool On { get { return _reallyOn; } }

        private void SetOn(bool state, bool fromPersistence = false)
        {
            // Compares against _reallyOn rather than _on. Setting the state the switch already has
            // sends nothing, plays nothing and does not mark the record dirty.
            if (_reallyOn != state)
            {
                _reallyOn = _on = state;
                OnStateChange(fromPersistence);
            }
        }

        /// <summary>
        /// Set by the first successful Toggle or SilentToggle. When CanToggle is false, this flag
        /// turns the switch into a one-shot, and every later attempt plays FailEffect and the Stuck
        /// animator trigger instead.
        /// </summary>
        private bool _triggered;

        private bool _reallyOn;

        private GoTween _tween;

        private float _lastTrigger = -TriggerCooldown;

        private RecordElement _record;

        public void Toggle()
        {
            // With CanToggle true this check never blocks. With CanToggle false, the first call
            // passes because _triggered is still false.
            if (_triggered && !CanToggle)
            {
                EffectUtil.PlayEffect(this, FailEffect);

                if (SwitchAnimator != null)
                {
                    SwitchAnimator.SetTrigger(StuckTriggerName);
                }

                return;
            }

            _triggered = true;

            SetOn(!On);
        }

        private bool _silent;

        public void SilentToggle()
        {
            if (_triggered && !CanToggle)
            {
                EffectUtil.PlayEffect(this, FailEffect);

                if (SwitchAnimator != null)
                {
                    SwitchAnimator.SetTrigger(StuckTriggerName);
                }

                return;
            }

            _triggered = true;
            // OnStateChange reads _silent and clears it at its end. SetOn(!On) always differs from
            // the current state, so OnStateChange always runs and the flag never carries over to
            // the next change.
            _silent = true;

            SetOn(!On);
        }

        private void UpdateAnimatorValues()
        {
            if (SwitchAnimator != null)
            {
                SwitchAnimator.SetBool(OnBooleanName, On);
            }
        }

        private void OnStateChange(bool fromPersistence)
        {
            // A state loaded from persistence came from the record itself, so it does not mark the
            // record dirty. _record is null unless RememberToggleState was set in Start.
            if(!fromPersistence && _record != null)
            {
                _record.MarkDirty();    
            }
            if (!_silent)
            {
                SharedTrigger.SendSignal(this, SignalName, On ? 1 : 0, this.gameObject);
            }

            string triggerToSend;
            if (On)
            {
                // PersistenceOnTrigger replaces OnTrigger only when the on state is restored and
                // the string is non-empty. Turning off always uses OffTrigger.
                if (fromPersistence && !string.IsNullOrEmpty(PersistenceOnTrigger))
                {
                    triggerToSend = PersistenceOnTrigger;
                }
                else
                {
                    triggerToSend = OnTrigger;
                }
            }
            else
            {
                triggerToSend = OffTrigger;
            }

            if (!_silent)
            {
                SharedTrigger.Send(this, triggerToSend, this.gameObject);
            }

            // Silent mode suppresses only the signal and the trigger. The effect, the animator
            // bool and telemetry still run.
            EffectUtil.PlayEffect(this, SwitchEffect);

            UpdateAnimatorValues();

            TelemetryClientWrapper.ObjectInteractionEvent telemetryEvt = new TelemetryClientWrapper.ObjectInteractionEvent();
            string switchParent = this.transform.parent != null ? this.transform.parent.name : "No parent";
            telemetryEvt.SetValues("Tailswipe Interaction: ", "GO: " + this.gameObject.name + "Parent GO: " + switchParent);
            TelemetryClientWrapper.FireEvent(telemetryEvt);

            _silent = false;
        }

        private void OnSwipeInteraction(SwipeInteractionEvent e)
        {
            // Example: a swipe at 1.0 sets _lastTrigger to 1.0. A swipe at 1.2 is below 1.35, so
            // it returns without accepting the event. A swipe at 1.4 is accepted and toggles the
            // switch.
            if (Time.time < _lastTrigger + TriggerCooldown)
            {
                return;
            }
            _lastTrigger = Time.time;
            e.Accept();
            Toggle();
        }

        private void Start()
        {
            Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);

            if(RememberToggleState)
            {
                // Without this registration, SerializeToObjectTable has no record to be driven
                // from and state changes mark nothing dirty.
                _record = RecordRootComponent.RegisterAttachedElement(this);    
            }

            UpdateAnimatorValues();

            // This call uses fromPersistence false, so an inspector-set on state sends the signal
            // and OnTrigger and marks the record dirty.
            if (On != _on)
            {
                SetOn(_on);
            }
        }

        public void SerializeToObjectTable(AccessStream stream)
        {
            // One method serves both directions. When writing, the current On is serialized. When
            // reading, Serialize overwrites state, and SetOn applies it as a restored change.
            bool state = On;
            stream.Serialize(ref state);

            if (!stream.IsWriting)
            {
                SetOn(state, true);
            }
        }

        private void OnDrawGizmos()
        {
            // Draws PersistenceOnTrigger alongside OnTrigger and OffTrigger, because any of the
            // three can be sent.
            VisualLinkManager.DrawOutputTrigger(OnTrigger, this);
            VisualLinkManager.DrawOutputTrigger(PersistenceOnTrigger, this);
            VisualLinkManager.DrawOutputTrigger(OffTrigger, this);

            VisualLinkManager.DrawOutputSignal(SignalName, this);
        }
    }
}
