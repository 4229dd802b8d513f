/*
 * Wires editor-configured stimuli to reactions on one component. A stimulus calls Stimulate.
 * Stimuli include enabling, destruction, trigger-volume entry or exit, proximity polling, an
 * animation key-frame event, a full set of shared triggers, a signal pattern or game progress.
 * Stimulate then either sends a named shared trigger (Sender) or reacts directly (Combined), while
 * a Receiver subscribes to one trigger name in Start and reacts when it arrives. React applies a
 * cooldown and an optional delay, then DelayedReact dispatches on the configured reaction:
 * animator parameters, enabling or toggling targets, audio, effects, time scaling, blackboard
 * writes, signals, quest updates or a log line. Received triggers, active signals, timestamps and
 * live audio objects are kept in fields shared by these paths.
 */
using Melbetix.Events;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Audio;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Events;
using Melbetix.SuperLucky.Extensions;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.Gameplay.GameProgress;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.QuestSystem;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Utilities;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Debug;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace Melbetix.Unity.Events
{
    using Animator = UnityEngine.Animator;
    /// <summary>
    /// A component to assist with wiring in event stimulation directly in the editor
    /// </summary>
    [AddComponentMenu("Melbetix/Sams Handy Bag of Tricks(SharedTriggerable)")]
    public class SharedTriggerable : Element
    {
        /// <summary>
        /// Selects which event calls Stimulate; Start, OnEnable, OnDestroy, Update and the trigger
        /// callbacks each compare against it.
        /// </summary>
        public enum StimulusType
        {
            OnDestroy,
            OnEnable,
            OnAnimEvent,
            OnPlayerEnterExit,
            OnSharedTrigger,
            OnProximity,
            ProjectSpecific,
            OnSignalPattern,
            OnGameProgress,
            OnActiveInHierarchy,
        }
        /// <summary>
        /// Sender forwards a stimulus as a shared trigger, Receiver reacts to the trigger it
        /// listens for, and Combined reacts to its own stimulus without sending anything.
        /// </summary>
        public enum Role
        {
            Sender,
            Receiver,
            Combined
        }
        /// <summary>
        /// Read by DelayedReact, where only the branch matching this value runs.
        /// </summary>
        public enum ReactionType
        {
            SetAnimTrigger,
            Destroy,
            SetEnabled,
            PlaySound,
            PlayEffect,
            ScaleTime,
            ProjectSpecific,
            UpdateBlackboard,
            SetSignalStates,
            SetEnabledMulti,
            UpdateQuest,
            LogString,
            SetAnimBool,
            SetAnimFloat,
            SetAnimInt
        }
        /// <summary>
        /// Pairs a signal name with an on/off state; used as a required state for the
        /// OnSignalPattern stimulus and as a state to send in the SetSignalStates reaction.
        /// </summary>
        [Serializable]
        public class SignalState
        {
            /// <summary>
            /// FormerlySerializedAs lets data serialized under the name SignalName still load into
            /// Name.
            /// </summary>
            [FormerlySerializedAs("SignalName")]
            public string Name;
            /// <summary>
            /// Likewise, data serialized as RequiredState loads into State.
            /// </summary>
            [FormerlySerializedAs("RequiredState")]
            public bool State;
        }
        /// <summary>
        /// One global blackboard write: the key is set to true, or to false when Erased is checked.
        /// </summary>
        [Serializable]
        private class BlackboardState
        {
            public string Key;
            public bool Erased;

            public void FlushToBlackboard(Component source)
            {
                // Writes !Erased, so Erased=false stores true and Erased=true stores false; the
                // calling component is passed along as the source of the change.
                SuperLuckyRecordManager.Instance.GlobalBlackboard.SetBool(Key, !Erased, source);
            }
        }
        /// <summary>
        /// One entry of the SetEnabledMulti reaction, carrying its own targets and flags and
        /// applied by the same rules as the single SetEnabled reaction.
        /// </summary>
        [Serializable]
        private class EnableState
        {
            /// <summary>
            /// Whether or not we're enabling it this time
            /// </summary>
            [Tooltip("Can set enabled to true or to false")]
            public bool Enabled;
            [Tooltip("Toggles enabled after first value is sent")]
            public bool ToggleEnabled;
            [Tooltip("Which object should be enabled or disabled?")]
            public GameObject ObjectToEnable;
            [Tooltip("Which component should be enabled or disabled?")]
            public MonoBehaviour ComponentToEnable;
            [Tooltip("The particle system to turn on or off.")]
            public ParticleSystem ParticleSystemToEnable;
            [Tooltip("The collider to turn on or off.")]
            public Collider ColliderToEnable;
            [Tooltip("The animator to turn on or off.")]
            public Animator AnimatorToEnable;

            /// <summary>
            /// Either flips each assigned target or drives it to Enabled; null targets are skipped,
            /// so an entry may drive any subset of its five targets.
            /// </summary>
            public void TryToggle()
            {
                // With ToggleEnabled set, Enabled is ignored and each target's current state
                // decides its new one.
                if (ToggleEnabled)
                {
                    // set the opposite of what it currently is
                    if (ObjectToEnable != null)
                    {
                        ObjectToEnable.SetActive(!ObjectToEnable.active);
                        
                    }
                    if (ComponentToEnable != null)
                    {
                        ComponentToEnable.enabled = !ComponentToEnable.enabled;
                    }
                    if (ParticleSystemToEnable != null)
                    {
                        // Particle systems are flipped by play state: a playing system is stopped
                        // and an idle one is played.
                        if(ParticleSystemToEnable.isPlaying)
                        {
                            ParticleSystemToEnable.Stop();
                        }
                        else
                        {
                            ParticleSystemToEnable.Play();
                        }
                    }
                    if (ColliderToEnable != null)
                    {
                        ColliderToEnable.enabled = !ColliderToEnable.enabled;
                    }
                    if (AnimatorToEnable != null)
                    {
                        AnimatorToEnable.enabled = !AnimatorToEnable.enabled;
                    }
                }
                else
                {
                    // Without toggling, every assigned target goes to the same Enabled value, e.g.
                    // Enabled=false deactivates the object, disables the component, collider and
                    // animator, and stops the particles.
                    if (ObjectToEnable != null)
                    {
                        ObjectToEnable.SetActive(Enabled);
                    }
                    if (ComponentToEnable != null)
                    {
                        ComponentToEnable.enabled = Enabled;
                    }
                    if (ParticleSystemToEnable != null)
                    {
                        if(Enabled)
                        {
                            ParticleSystemToEnable.Play();
                            
                        }
                        else
                        {
                            ParticleSystemToEnable.Stop();
                        }
                    }
                    if (ColliderToEnable != null)
                    {
                        ColliderToEnable.enabled = Enabled;
                    }
                    if (AnimatorToEnable != null)
                    {
                        AnimatorToEnable.enabled = Enabled;
                    }
                }

                // If the game object is active
                // Find the disable on start it and force it to be disabled
                if (ObjectToEnable != null && ObjectToEnable.activeSelf)
                {
                    // Runs whichever branch above ran, but only when the object ended up active;
                    // disabling its DisableOnStart component keeps that component from running on
                    // the object just switched on.
                    var disableOnStart = ObjectToEnable.GetComponent<DisableOnStart>();
                    if (disableOnStart != null)
                    {
                        disableOnStart.enabled = false;
                    }
                }
            }
        }
        /// <summary>
        /// Filters CheckGameProgress by GameConfiguration.HasJustLoadedScene: Always ignores it,
        /// NeverOnReload skips when it is true, OnlyOnReload skips when it is false.
        /// </summary>
        public enum GameProgressCondition
        {
            Always,
            NeverOnReload,
            OnlyOnReload
        }
        /// <summary>
        /// Bit flags, so Both (3) equals Enter|Exit; each trigger callback tests its own bit with a
        /// bitwise and, so Both passes in OnTriggerEnter and in OnTriggerExit.
        /// </summary>
        [Flags]
        private enum PlayerTriggerStimulus
        {
            Enter = 1,
            Exit = 2,
            Both = 3
        }
        [Header("Basics")]
        [Tooltip("Should this component react to shared triggers, send them, or react directly to its own stimulus")]
        [SerializeField] private Role _role;
        [SerializeField, Tooltip("This is an action that prompts a 'Send'")]
        protected StimulusType _stimulus;
        [Header("Shared Triggers Received")]
        [Tooltip("Must all be unique. Will not Send until all of these sharedTriggers have been received.")]
        [SerializeField] private List<string> _sharedTriggersRequired = new List<string>();
        [Header("Cumulative Shared Triggers Received")]
        [Tooltip("Flush combined shared trigger stimulus when it reacts so that it can be used again")]
        [SerializeField] private bool _clearCumulativeSharedTriggersReceivedOnSimulate;
        /// <summary>
        /// Names received so far for the OnSharedTrigger stimulus; cleared only when the flag above
        /// is set and the set completes.
        /// </summary>
        private List<string> _cumulativeSharedTriggersReceived = new List<string>();
        [Tooltip("The effects component usually on the same GO as the animator. Leave empty if in a child")]
        [SerializeField] private AnimationEffects _animationEffectsIfNotChild;
        /// <summary>
        /// Sent by Stimulate when the role is Sender, and drawn as an output link in OnDrawGizmos.
        /// </summary>
        [Tooltip("The sharedTrigger string to be sent"), SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, true)] private string _sendTrigger;
        /// <summary>
        /// Used only by Receivers: Start listens for it and OnDrawGizmos draws it as an input link.
        /// </summary>
        [Tooltip("The sharedTrigger string to listen for"), SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, false)] private string _receiveTrigger;
        [Tooltip("The behavior that happens after receiving a 'Send'")]
        [SerializeField] private ReactionType _reaction;
        [Tooltip("Can't react to another Send for X seconds after reacting")]
        [SerializeField] protected float _cooldown = 0.1f;
        /// <summary>
        /// Time.time of the last accepted React; Awake seeds it with -_cooldown so the first React
        /// is not blocked.
        /// </summary>
        private float _lastReactTime;
        [Header("Player Trigger Options")]
        [Tooltip("Only send the first time the player enters/exits")]
        [SerializeField] private bool _sendOnce;
        /// <summary>
        /// Set on each player send; with _sendOnce it blocks every later send for the life of the
        /// component.
        /// </summary>
        private bool _sent;
        [Tooltip("Disable input when the player enters/exits")]
        [SerializeField] private bool _disablePlayerInput;
        /// <summary>
        /// Enter by default, so exits are ignored unless Exit or Both is chosen.
        /// </summary>
        [SerializeField] private PlayerTriggerStimulus _playerTriggerStimulus = PlayerTriggerStimulus.Enter;
        [SerializeField] private float _timeToDisablePlayerInput = 1f;
        /// <summary>
        /// When set, a collider counts only if its position is strictly higher than this object's.
        /// </summary>
        [SerializeField] private bool _sendOnlyIfAbove;
        [Header("Proximity Repeat Trigger Options")]
        [Tooltip("distance in game units to check")]
        [SerializeField] private float _proximity = 10f;
        [Tooltip("repeat check / trigger every X seconds")]
        [SerializeField] private float _repeatInterval = 3f;
        /// <summary>
        /// Earliest Time.time at which proximity may send again; advanced by _repeatInterval on
        /// each send.
        /// </summary>
        private float _nextTrigger;
        [Tooltip("only send proximity trigger once")]
        [SerializeField] private bool _triggerOnlyOnce;
        private bool _hasTriggeredProximity;
        [Tooltip("The proximity check will only reevaluate distances every X Update() calls")]
        [SerializeField] private int _step = 10;
        [Tooltip("Track proximity to this gameObject (TargetPlayer must be false!)")]
        [SerializeField] private GameObject _targetObject;
        [Tooltip("If true, component tracks proximity player (TargetObject is ignored)")]
        [SerializeField] private bool _targetPlayer;
        [SerializeField] private List<SignalState> _signalsRequired = new List<SignalState>();
        /// <summary>
        /// Names of signals currently on, as reported through ListenForSignal; a name is added on
        /// an on value and removed on an off value.
        /// </summary>
        private readonly HashSet<string> _signalStatesReceived = new HashSet<string>();
        [SerializeField] private List<GameProgressRequirement> _gameProgressRequirements = new List<GameProgressRequirement>();
        [Tooltip("AFter receiving Send, waits X seconds before doing react behavior")]
        [SerializeField] private float _delayBeforeReacting;
        [Header("Key Frame Event Options")]
        [SerializeField, Tooltip("The string for the event name given by the animation timeline event marker")]
        private string _animEventName = "GentCat_TwirlPoof_Magic";
        [Header("Anim Parameter Options")]
        [SerializeField, Tooltip("The string to set for the animator's SetTrigger call")] private string _animTrigger;
        [SerializeField, Tooltip("The bool to set for the animator's SetBool call")] private string _animBoolParameter;
        [SerializeField] private bool _animBool;
        [SerializeField, Tooltip("The float to set for the animator's SetFloat call")] private string _animFloatParameter;
        [SerializeField] private float _animFloat;
        [SerializeField, Tooltip("The int to set for the animator's SetInt call")] private string _animIntParameter;
        [SerializeField] private int _animInt;
        /// <summary>
        /// Shared by the SetAnimTrigger, SetAnimBool, SetAnimFloat and SetAnimInt reactions.
        /// </summary>
        [SerializeField, Tooltip("animator to call SetTrigger on")] private Animator _animator;
        [Header("Set Enabled Options")]
        [Tooltip("Can set enabled to true or to false")]
        [SerializeField] private bool _enabled;
        [Tooltip("Toggles enabled after first value is sent")]
        [SerializeField] private bool _toggleEnabled;
        private bool _enabledSent;
        [SerializeField]
        [Tooltip("Which object should be enabled or disabled?")]
        private GameObject _objectToEnable;
        [SerializeField]
        [Tooltip("Which component should be enabled or disabled?")]
        private MonoBehaviour _componentToEnable;
        [SerializeField]
        [Tooltip("Which particle system to enable or disable?")]
        private ParticleSystem _particleSystemToEnable;
        [SerializeField]
        [Tooltip("Which collider should be enabled or disabled?")]
        private Collider _colliderToEnable;
        [SerializeField]
        [Tooltip("Which animator should be enabled or disabled?")]
        private Animator _animatorToEnable;
        [Header("Set Enabled Multi Options")]
        [SerializeField] private List<EnableState> _toggleEnableStates = new List<EnableState>();
        [Tooltip("Play attached to this gameObject")]
        [SerializeField] private bool _playAttached = true;
        [SerializeField]
        private bool _playOnce;
        [SerializeField]
        private string _playSoundName;
        [SerializeField]
        private string _loopSoundName;
        [SerializeField]
        private string _stopSoundName;
        [Tooltip("True: Consecutive triggers Start and Stop the sound effect. False: Consecutive triggers Restart the sound effect")]
        [SerializeField]
        private bool _toggleStartStop;
        [Tooltip("How long to fade out when stopping the sound")]
        [SerializeField] private float _stopFadeDuration = 0.25f;
        /// <summary>
        /// PlayAudio caps this at 150, so larger values behave as 150.
        /// </summary>
        [Tooltip("The effect will not trigger when it is at least this far from the player")]
        [SerializeField] private float _ignoreOutsideOfRange = 50;
        /// <summary>
        /// The currently playing sound. Play it or stop it when PlaySound/ClearSound is hit
        /// </summary>
        private MelbetixAudioObject _playSound, _loopSound, _stopSound;
        private bool _playedOnce;
        [SerializeField]
        protected string _effectToPlay;
        /// <summary>
        /// Cache for GetListenerTransform; stays null until a camera with a listener is found.
        /// </summary>
        private Transform _listenerTransform;
        [SerializeField]
        private float _startScale, _endScale, _timeScaleDuration;
        [SerializeField] private List<BlackboardState> _blackboardStateUpdates = new List<BlackboardState>();
        [SerializeField] private List<SignalState> _signalStateUpdates = new List<SignalState>();
        [SerializeField] private Quest _questToUpdate;
        [SerializeField] private QuestInfo.QuestProgressInfo _questProgressToUpdate;
        [SerializeField] private string _debugStringToLog = "Example";
        [SerializeField] private GameProgressCondition _gameProgressCondition;
        /// <summary>
        /// Frame of the last Update; -1 marks that Update has not run yet, so the first Update
        /// stimulates.
        /// </summary>
        private int _lastUpdateFrame = -1;


        /// <summary>
        /// Receivers only subscribe to _receiveTrigger; Senders and Combined components register
        /// for whichever stimulus needs it. OnEnable, OnDestroy, OnPlayerEnterExit and
        /// OnActiveInHierarchy need no registration here because engine callbacks drive them.
        /// </summary>
        public virtual void Start()
        {
            if (_role == Role.Receiver)
            {
                // The lambda adapts React to the callback type; React itself applies the role and
                // cooldown checks.
                SharedTrigger.Listen(this, () => React(), _receiveTrigger);
            }
            else
            {
                if (_stimulus == StimulusType.OnAnimEvent)
                {
                    if (_animationEffectsIfNotChild == null)
                    {
                        _animationEffectsIfNotChild = GetComponentInChildren<AnimationEffects>();
                    }

                    // Without an AnimationEffects on this object's hierarchy or in the field,
                    // key-frame events cannot arrive, so an error is logged instead.
                    if (_animationEffectsIfNotChild != null)
                    {
                        _animationEffectsIfNotChild.AnimationCallback += KeyFrameEventCallback;
                    }
                    else
                    {
                        DebugMelbetix.LogError("Animation effects on " + gameObject.name + "'s shared triggerable is null");
                    }
                }
                else if (_stimulus == StimulusType.OnSharedTrigger)
                {
                    var count = _sharedTriggersRequired.Count;
                    for (var i = 0; i < count; i++)
                    {
                        // A for loop has one variable shared by all iterations, so each lambda
                        // copies it into index; otherwise every callback would read the final
                        // value of i, which is out of range.
                        var index = i;
                        SharedTrigger.Listen(this, () => CumulativeTriggerReceived(_sharedTriggersRequired[index]), _sharedTriggersRequired[index], _cooldown);
                    }
                }
                else if (_stimulus == StimulusType.OnProximity)
                {
                    // Registers proximity polling; distance, repeat interval and once-only checks
                    // all happen in TrySendProximityTrigger.
                    DelayedWork.AddRepeated(new DelayedWorkAction(this, TrySendProximityTrigger), _step);
                }
                else if (_stimulus == StimulusType.OnSignalPattern)
                {
                    var count = _signalsRequired.Count;
                    for (var i = 0; i < count; i++)
                    { 
                        var index = i;
                        // A signal value above 0 counts as on; 0 or negative counts as off.
                        SharedTrigger.ListenForSignal(this, (x) => CumulativeSignalReceived(_signalsRequired[index].Name, x > 0), _signalsRequired[index].Name);
                    }
                }
                else if (_stimulus == StimulusType.OnGameProgress)
                {
                    // Re-evaluates on every progress change event; OnEnable also checks once
                    // without an event.
                    GlobalEvents.Node.RegisterEventHandler<GameProgressRequirement.GameProgressChangedEvent>(CheckGameProgress);
                }
            }
        }
        /// <summary>
        /// Entry into a SharedTrigger circuit. Actor can call this to stimulate an event
        /// </summary>
        public void Stimulate()
        {
            // A Receiver calling Stimulate does nothing; it reacts only to the shared trigger it
            // listens for.
            if (_role == Role.Sender)
            {
                // The sending game object travels with the trigger name.
                SharedTrigger.Send(this, _sendTrigger, gameObject);
            }
            else if (_role == Role.Combined)
            {
                React();
            }
        }

        /// <summary>
        /// Collects trigger names for the OnSharedTrigger stimulus and stimulates once every
        /// required name has arrived. Example: required [A, B]; A arrives (1 of 2), B arrives (2 of
        /// 2) and Stimulate runs. A repeat of A before any clearing is rejected with an error
        /// instead of being counted.
        /// </summary>
        private void CumulativeTriggerReceived(string trigger)
        {
            if (_cumulativeSharedTriggersReceived.Contains(trigger))
            {
                DebugMelbetix.LogError("AllSharedTriggersReceived List already contains this trigger. Either this event is being sent multiple times,or another source is also sending this event. All triggers in this list should be unique.");
                return;
            }
            _cumulativeSharedTriggersReceived.Add(trigger);
            // Count equality works because duplicates are rejected above and listeners are
            // registered only for required names.
            if (_cumulativeSharedTriggersReceived.Count == _sharedTriggersRequired.Count)
            {
                if (_clearCumulativeSharedTriggersReceivedOnSimulate)
                {
                    // Clearing before Stimulate means a trigger arriving during the stimulated
                    // reaction starts a fresh round.
                    _cumulativeSharedTriggersReceived.Clear();
                }
                Stimulate();
            }
        }

        /// <summary>
        /// Tracks the on/off state of each watched signal and stimulates whenever, after a change,
        /// every required entry matches. Example: required A on and B off; A turning on while B is
        /// off stimulates; B then turning on does not; B turning off again stimulates again.
        /// </summary>
        private void CumulativeSignalReceived(string signal, bool state)
        {
            // A repeated on or off report logs an error and returns without re-evaluating the
            // pattern.
            if (state)
            {
                if (_signalStatesReceived.Contains(signal))
                {
                    DebugMelbetix.LogError("Received signal 'on' but is already tracked as on for: "+signal);
                    return;
                }
                _signalStatesReceived.Add(signal);
            }
            else
            {
                if (!_signalStatesReceived.Contains(signal))
                {
                    DebugMelbetix.LogError("Received signal 'off' but is already tracked as off for: " + signal);
                    return;
                }
                _signalStatesReceived.Remove(signal);
            }

            // Is required state satisfied?
            var count = _signalsRequired.Count;
            for (var i = 0; i < count; i++)
            {
                var stateObj = _signalsRequired[i];
                // A mismatch is either a required-on signal missing from the set or a required-off
                // signal present in it; the first mismatch ends the check.
                if ((stateObj.State && !_signalStatesReceived.Contains(stateObj.Name))
                    || (!stateObj.State && _signalStatesReceived.Contains(stateObj.Name)))
                { 
                    return;
                }
            }

            Stimulate();
        }

        /// <summary>
        /// React to a SharedTrigger event. Called by SharedTrigger circuits
        /// </summary>
        private void React()
        {
            // Only Receiver and Combined components react.
            if (_role != Role.Receiver && _role != Role.Combined)
            {
                return;
            }

            // Example: _cooldown 0.1 and last reaction at 5.00 s; a call at 5.05 is dropped, while
            // one at 5.10 passes and becomes the new timestamp.
            if (Time.time < _lastReactTime + _cooldown)
            {
                return;
            }
            // The timestamp is taken when React accepts the call, not when a delayed reaction
            // finally runs.
            _lastReactTime = Time.time;

            if (_delayBeforeReacting == 0)
            {
                DelayedReact();
            }
            else
            {
                // Several delayed reactions can be pending at once when calls are spaced beyond
                // the cooldown but within the delay.
                HelperFunctions.DelayAction(this, DelayedReact, _delayBeforeReacting);
            }
        }

        /// <summary>
        /// Performs the configured reaction; at most one branch runs, and a ReactionType with no
        /// branch here does nothing.
        /// </summary>
        private void DelayedReact()
        {
            if (_reaction == ReactionType.SetAnimTrigger)
            {
                SetAnimTrigger();
            }
            else if (_reaction == ReactionType.Destroy)
            {
                // Destroying the game object also runs this component's OnDestroy, which handles
                // OnDestroy stimuli and stops a receiver's sounds.
                Destroy(gameObject);
            }
            else if (_reaction == ReactionType.SetEnabled)
            {
                // Same rules as EnableState.TryToggle, applied to this component's single-target
                // fields.
                if (_toggleEnabled)
                {
                    // set the opposite of what it currently is
                    if (_objectToEnable != null)
                    {
                        _objectToEnable.SetActive(!_objectToEnable.active);
                    }
                    if (_componentToEnable != null)
                    {
                        _componentToEnable.enabled = !_componentToEnable.enabled;
                    }
                    if (_particleSystemToEnable != null)
                    {
                        if (!_particleSystemToEnable.isPlaying)
                        {
                            _particleSystemToEnable.Play();
                        }
                        else
                        {
                            _particleSystemToEnable.Stop();
                        }
                    }
                    if (_colliderToEnable != null)
                    {
                        _colliderToEnable.enabled = !_colliderToEnable.enabled;
                    }
                    if(_animatorToEnable != null)
                    {
                        _animatorToEnable.enabled = !_animatorToEnable.enabled;
                    }
                }
                else
                {
                    if (_objectToEnable != null)
                    {
                        _objectToEnable.SetActive(_enabled);
                    }
                    if (_componentToEnable != null)
                    {
                        _componentToEnable.enabled = _enabled;
                    }
                    if (_particleSystemToEnable != null)
                    {
                        if (_enabled)
                        {
                            _particleSystemToEnable.Play();
                        }
                        else
                        {
                            _particleSystemToEnable.Stop();
                        }
                    }
                    if (_colliderToEnable != null)
                    {
                        _colliderToEnable.enabled = _enabled;
                    }
                    if (_animatorToEnable != null)
                    {
                        _animatorToEnable.enabled = _enabled;
                    }
                }

                // If the game object is active
                // Find the disable on start it and force it to be disabled
                if (_objectToEnable != null && _objectToEnable.activeSelf)
                {
                    // As in TryToggle, a target that ended up active has its DisableOnStart
                    // component switched off.
                    var disableOnStart = _objectToEnable.GetComponent<DisableOnStart>();
                    if (disableOnStart != null)
                    {
                        disableOnStart.enabled = false;
                    }
                }
            }
            else if (_reaction == ReactionType.SetEnabledMulti)
            {
                // Each entry applies its own toggle or fixed state independently of the others.
                var count = _toggleEnableStates.Count;
                for (var i = 0; i < count; i++)
                {
                    _toggleEnableStates[i].TryToggle();
                }
            }
            else if (_reaction == ReactionType.PlaySound)
            {
                OnPlaySoundTrigger();
            }
            else if (_reaction == ReactionType.PlayEffect)
            {
                PlayEffect();
            }
            else if (_reaction == ReactionType.ScaleTime)
            {
                // Hands the start scale, end scale and duration to TimeController to tween the
                // time scale.
                TimeController.TweenTime(_startScale, _endScale, _timeScaleDuration);
            }
            else if (_reaction == ReactionType.UpdateBlackboard)
            {
                var count = _blackboardStateUpdates.Count;
                for (var i = 0; i < count; i++)
                {
                    // Entries are written in list order, so a key listed twice ends with the later
                    // entry's value.
                    _blackboardStateUpdates[i].FlushToBlackboard(this);
                }
            }
            else if (_reaction == ReactionType.SetSignalStates)
            {
                var count = _signalStateUpdates.Count;
                for (var i = 0; i < count; i++)
                {
                    // Signals carry a number, so true is sent as 1 and false as 0, matching the
                    // above-zero test used by signal listeners in Start.
                    SharedTrigger.SendSignal(_signalStateUpdates[i].Name, _signalStateUpdates[i].State ? 1 : 0, gameObject);
                }
            }
            else if (_reaction == ReactionType.UpdateQuest)
            {
                // The quest event is followed by a game progress change event, so OnGameProgress
                // components re-run CheckGameProgress after the quest update.
                QuestManager.Instance.SendEvent(new QuestEvent(_questToUpdate.name, _questProgressToUpdate));

                GlobalEvents.Node.SendEvent(new GameProgressRequirement.GameProgressChangedEvent());
            }
            else if (_reaction == ReactionType.ProjectSpecific)
            {
                ProjectSpecificReact();
            }
            else if (_reaction == ReactionType.SetAnimBool)
            {
                SetAnimBool();
            }
            else if (_reaction == ReactionType.SetAnimFloat)
            {
                SetAnimFloat();
            }
            else if (_reaction == ReactionType.SetAnimInt)
            {
                SetAnimInt();
            }
            else if (_reaction == ReactionType.LogString)
            {
                UnityEngine.Debug.Log(_debugStringToLog);
            }
        }
        /// <summary>
        /// The base class version is not yet project specific
        /// </summary>
        protected virtual void ProjectSpecificReact()
        {
        }
        /// <summary>
        /// Base class version: plays the configured effect
        /// </summary>
        protected virtual void PlayEffect()
        {
            // Plays _effectToPlay through EffectUtil with this component passed as the caller.
            EffectUtil.PlayEffect(this, _effectToPlay);
        }
        #region Unity Event Functions

        /// <summary>
        /// An OnDestroy stimulus takes precedence; otherwise a Receiver with the PlaySound reaction
        /// fades out its play and loop sounds and posts the stop sound.
        /// </summary>
        private void OnDestroy()
        {
            if (_stimulus == StimulusType.OnDestroy)
            {
                Stimulate();
            }
            else if (_role == Role.Receiver)
            {
                if (_reaction == ReactionType.PlaySound)
                {
                    if (_playSound && _playSound.IsActive())
                    {
                        _playSound.Stop(_stopFadeDuration);
                    }
                    if (_loopSound && _loopSound.IsActive())
                    {
                        _loopSound.Stop(_stopFadeDuration);
                    }
                    if (_stopSound && !_stopSound.IsActive())
                    {
                        _stopSound.Stop(_stopFadeDuration);
                    }
                    // Passing false posts the stop sound at this position rather than attached to
                    // the transform being destroyed.
                    PlayAudio(_stopSoundName, out _stopSound, false);
                }
            }
        }

        private void Awake()
        {
            // Example: with a cooldown of 0.1, _lastReactTime becomes -0.1, so a React at
            // Time.time 0 tests 0 < 0, which is false, and proceeds.
            _lastReactTime = -_cooldown;
        }

        private void OnEnable()
        {
            // OnEnable stimuli fire each time the component or its object becomes enabled, not
            // just the first time.
            if (_stimulus == StimulusType.OnEnable)
            {
                Stimulate();
            }
            else if (_stimulus == StimulusType.OnGameProgress)
            {
                // Checks progress once on enabling, without an event; the null default on the
                // parameter allows this call.
                CheckGameProgress();
            }
        }
        private void Update()
        {
            if (_stimulus == StimulusType.OnActiveInHierarchy)
            {
                // Stimulates when at least one frame passed without Update, i.e. the object was
                // inactive or the component disabled in between. Example: last Update on frame
                // 100; an Update on frame 101 does nothing, but the next Update arriving on frame
                // 105 stimulates.
                if (_lastUpdateFrame < 0 || Time.frameCount > _lastUpdateFrame + 1)
                {
                    Stimulate();
                }
                _lastUpdateFrame = Time.frameCount;
            }
        }

        /// <summary>
        /// Shared by the progress event handler and OnEnable. It applies the reload condition
        /// first, then stimulates only when the stimulus is OnGameProgress, at least one
        /// requirement is listed and GameProgressRequirement reports all of them complete; an empty
        /// list never stimulates.
        /// </summary>
        private void CheckGameProgress(GameProgressRequirement.GameProgressChangedEvent gameProgressChangedEvent = null)
        {
            if (GameConfiguration.HasJustLoadedScene)
            {
                if (_gameProgressCondition == GameProgressCondition.NeverOnReload)
                {
                    return;
                }
            }
            else if (_gameProgressCondition == GameProgressCondition.OnlyOnReload)
            {
                return;
            }
            if (_stimulus == StimulusType.OnGameProgress && _gameProgressRequirements.Count > 0 && GameProgressRequirement.AreAllPrerequisitesComplete(_gameProgressRequirements))
            {
                Stimulate();
            }
        }

        private void OnTriggerEnter(Collider other)
        {
            if (_stimulus == StimulusType.OnPlayerEnterExit && (_playerTriggerStimulus & PlayerTriggerStimulus.Enter) != 0)
            {
                TryOnPlayerEnterExit(other);
            }
        }

        private void OnTriggerExit(Collider other)
        {
            if (_stimulus == StimulusType.OnPlayerEnterExit && (_playerTriggerStimulus & PlayerTriggerStimulus.Exit) != 0)
            {
                TryOnPlayerEnterExit(other);
            }
        }

        /// <summary>
        /// The height filter runs before the _sendOnce and player tests, so a rejected collider
        /// never marks the component as sent.
        /// </summary>
        private void TryOnPlayerEnterExit(Collider other)
        {
            if (_sendOnlyIfAbove)
            {
                if (other.transform.position.y <= transform.position.y)
                {
                    return;
                }
            }
            // Equivalent to !_sendOnce || !_sent: without _sendOnce every qualifying player entry
            // or exit sends.
            var shouldSend = (!_sent && _sendOnce) || !_sendOnce;
            // Colliders that IsPlayerCollider does not accept are ignored.
            if (shouldSend && other.IsPlayerCollider())
            {
                _sent = true;
                Stimulate();
                if (_disablePlayerInput)
                {
                    var controller = other.GetComponentInParent<PlayerController>();
                    if (controller)
                    {
                        controller.Input.InputEnabled = false;
                        // Input is restored after _timeToDisablePlayerInput seconds by a delayed
                        // action that captures the controller found here.
                        HelperFunctions.DelayAction(this, () => { controller.Input.InputEnabled = true; }, _timeToDisablePlayerInput);
                    }
                }
            }
        }
        #endregion Unity Event Functions
        /// <summary>
        /// Subscribed to AnimationEffects.AnimationCallback in Start; names are compared ignoring
        /// case, so an event named Poof matches poof.
        /// </summary>
        private void KeyFrameEventCallback(string eventName)
        {
            if (string.Compare(eventName, _animEventName, StringComparison.OrdinalIgnoreCase) == 0)
            {
                Stimulate();
            }
        }

        private void SetAnimTrigger()
        {
            // Does nothing without an animator or a trigger name; the bool, float and int setters
            // below check only the animator.
            if (_animator != null && !string.IsNullOrEmpty(_animTrigger))
            {
                _animator.SetTrigger(_animTrigger);
            }
        }

        private void SetAnimBool()
        {
            if (_animator != null)
            {
                _animator.SetBool(_animBoolParameter, _animBool);
            }
        }

        private void SetAnimFloat()
        {
            if (_animator != null)
            {
                _animator.SetFloat(_animFloatParameter, _animFloat);
            }
        }

        private void SetAnimInt()
        {
            if (_animator != null)
            {
                _animator.SetInteger(_animIntParameter, _animInt);
            }
        }

        /// <summary>
        /// Polled through DelayedWork; sends when the target is inside _proximity, at most once per
        /// _repeatInterval, and only once ever when _triggerOnlyOnce is set.
        /// </summary>
        private void TrySendProximityTrigger()
        {
            // With _targetPlayer set and no player present, the check is skipped until a player
            // exists.
            if (_targetPlayer && PlayerController.Instance == null)
            {
                return;
            }

            // && binds tighter than ||, so this reads (_triggerOnlyOnce && _hasTriggeredProximity)
            // || still within the repeat interval.
            if (_triggerOnlyOnce && _hasTriggeredProximity || Time.time < _nextTrigger)
            {
                return;
            }

            // _targetPlayer wins over _targetObject; a missing target skips the check.
            var target = _targetPlayer ? PlayerController.Instance.gameObject : _targetObject;
            if (target == null)
            {
                return;
            }

            // Squared distances avoid a square root. Example: _proximity 10 gives 100; a target 8
            // units away gives 64, which sends and, with the default interval, sets the next
            // allowed time to now plus 3 seconds.
            var sqrDistance = (transform.position - target.transform.position).sqrMagnitude;
            if (sqrDistance < _proximity * _proximity)
            {
                _nextTrigger = Time.time + _repeatInterval;
                _hasTriggeredProximity = true;
                Stimulate();
            }
        }

        /// <summary>
        /// Any play or loop sound still active is faded out and the stop sound posted first. Then,
        /// unless _toggleStartStop is set and something was playing, the play and loop sounds
        /// start, subject to _playOnce. Example with toggling: the first trigger starts the loop,
        /// the second stops it and plays the stop sound, the third starts it again.
        /// </summary>
        private void OnPlaySoundTrigger()
        {
            var playing = _playSound && _playSound.IsActive();
            var loopPlaying = _loopSound && _loopSound.IsActive();
            var hadOngoingSound = playing || loopPlaying;
            if (hadOngoingSound)
            {
                if (playing)
                {
                    _playSound.Stop(_stopFadeDuration);
                }
                if (loopPlaying)
                {
                    _loopSound.Stop(_stopFadeDuration);
                }
                PlayAudio(_stopSoundName, out _stopSound);
            }

            if (!_toggleStartStop || !hadOngoingSound)
            {
                if (!_playOnce || !_playedOnce)
                {
                    if (!string.IsNullOrEmpty(_playSoundName))
                    {
                        PlayAudio(_playSoundName, out _playSound);
                    }
                    if (!string.IsNullOrEmpty(_loopSoundName))
                    {
                        PlayAudio(_loopSoundName, out _loopSound);
                    }
                    // _playedOnce is set even when both sound names are empty.
                    _playedOnce = true;
                }
            }
        }

        /// <summary>
        /// Looks up the flat-screen camera's listener on demand and caches it; returns null while
        /// no CameraManager, camera or listener exists, and retries on the next call.
        /// </summary>
        private Transform GetListenerTransform()
        {
            if (_listenerTransform == null && CameraManager.Instance != null)
            {
                var framingCamera = CameraManager.Instance.GetFlatScreenCamera();
                if (framingCamera != null && framingCamera.MyListener != null)
                {
                    _listenerTransform = framingCamera.MyListener.transform;
                }
            }
            return _listenerTransform;
        }

        /// <summary>
        /// Posts a sound unless the listener is farther away than the effect range; without a
        /// listener the sound plays with no range check. On a skip, audioObject is set to null,
        /// replacing whatever the caller's field held.
        /// </summary>
        private void PlayAudio(string soundName, out MelbetixAudioObject audioObject, bool playAttached)
        {
            // Example: the default range 50 gives 2500; a listener 60 units away (3600) skips the
            // sound. Ranges over 150 are cut to 150.
            var effectRange = Mathf.Min(_ignoreOutsideOfRange, 150f);
            var effectRangeSqr = effectRange * effectRange;
            var listenerTransform = GetListenerTransform();
            if (listenerTransform != null)
            {
                var relativeDistanceSqr = (listenerTransform.position - transform.position).sqrMagnitude;
                if (relativeDistanceSqr > effectRangeSqr)
                {
                    audioObject = null;
                    return;
                }
            }
            // For OnDestroy stimuli, sounds are posted at a position instead of attached to this
            // transform, whatever the caller asked for.
            if (_stimulus == StimulusType.OnDestroy)
            {
                playAttached = false;
            }

            if (playAttached)
            {
                MelbetixAudio.PostEventAttached(soundName, transform, out audioObject);
            }
            else
            {
                MelbetixAudio.PostEventAt(soundName, transform.position, out audioObject);
            }
        }

        private void PlayAudio(string soundName, out MelbetixAudioObject audioObject)
        {
            // Uses the component's _playAttached setting for attachment.
            PlayAudio(soundName, out audioObject, _playAttached);
        }
        #region Gizmos


        /// <summary>
        /// Editor drawing: Receivers draw their input link, Senders their output link and Combined
        /// neither; OnProximity also draws the proximity radius as a wire sphere.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (_role == Role.Receiver)
            {
                VisualLinkManager.DrawInputTrigger(_receiveTrigger, this);
            }
            else if (_role == Role.Sender)
            {
                VisualLinkManager.DrawOutputTrigger(_sendTrigger, this);
            }

            if (_stimulus == StimulusType.OnProximity)
            {
                Gizmos.color = Color.white;
                Gizmos.DrawWireSphere(transform.position, _proximity);
            }
        }
        /// <summary>
        /// Changes the delay for later React calls; reactions already scheduled keep the delay they
        /// were scheduled with.
        /// </summary>
        public void SetDelayBeforeReacting(float newTime)
        {
            _delayBeforeReacting = newTime;
        }
        #endregion Gizmos
    }
}
