/*
 * Extends the shared triggerable with stimuli and reactions specific to this game. When the base
 * stimulus is ProjectSpecific, Start subscribes to the handlers for the event type chosen by
 * LuckyStimulus. The bonk, swipe, burrow-interaction, pickup, drop and damage handlers call
 * Stimulate and send a telemetry event. The PlayEffect override can place the effect at a tail
 * swipe's impact point. The ProjectSpecificReact override repels, jumps or teleports the player,
 * or explodes reward prefabs. A static last-event reference, shared by all instances, keeps one
 * event object from being reported through SendTelemetryEvent more than once in a row.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Burrow;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Telemetry;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Events;
using Melbetix.Unity.Utility;
using UnityEngine;
using UnityEngine.Serialization;
using Object = System.Object;

namespace Melbetix.SuperLucky.Triggerable
{

    [AddComponentMenu("Melbetix/Jordans Lucky Bag of Tricks(LuckySharedTriggerable)")]
    public class LuckySharedTriggerable : SharedTriggerable
    {
        /// <summary>
        /// Shared by every instance: when several triggerables receive the same event object, only
        /// the first to handle it sends telemetry through SendTelemetryEvent.
        /// </summary>
        private static InteractionEvent lastInteractionEvent = null;

        /// <summary>
        /// Reaction run by ProjectSpecificReact; None matches no branch there, so nothing happens.
        /// </summary>
        private enum LuckyReactionType
        {
            None,
            Repel,
            Jump,
            ExplodeRewards,
            TeleportPlayer
        }

        /// <summary>
        /// Chooses which event Start subscribes to; it is read only when the base stimulus is
        /// ProjectSpecific.
        /// </summary>
        public enum LuckyStimulusType
        {
            OnTailSwipe,
            OnBonkInteraction,
            OnBurrowInteraction,
            OnPickupCarryable,
            OnDropCarryable,
            OnTakeDamage
        }

        [Header("Swipe Trigger Options")]
        [Tooltip("consumes tailswipe event, disabling default feedback")]
        [SerializeField] private bool _shouldConsumeSwipeEvent;
        /// <summary>
        /// With this set, _swipeTriggerFired latches after the first accepted swipe and later
        /// swipes are ignored.
        /// </summary>
        [SerializeField] private bool _onlySwipeTriggerOnce;
        private bool _swipeTriggerFired;

        //burrow parameters
        [SerializeField] private bool _onPlayerTriggerEnter;
        /// <summary>
        /// These burrow flags, together with _onPlayerTriggerEnter, are read only once in Start and
        /// passed to the added BurrowInteractable, so changing them afterwards has no effect.
        /// </summary>
        [SerializeField] private bool _onPlayerTriggerStay;
        [SerializeField] private bool _onPlayerTriggerExit;
        [SerializeField] private bool _onBurrowBumpCollision;
        [SerializeField] private bool _onBurrowExitJump;
        [SerializeField] private bool _onBurrowDive;
        [SerializeField] private bool _endDiveOnDiveInteract;

        // last recieved swipe event.
        [SerializeField] private SwipeInteractionEvent _lastSwipeInteractionEvent;

        /// <summary>
        /// FormerlySerializedAs keeps values saved under the old field name when scenes and prefabs
        /// load.
        /// </summary>
        [SerializeField, FormerlySerializedAs("_luckyStimulus")]
        public LuckyStimulusType LuckyStimulus;

        [SerializeField] private LuckyReactionType _luckyReaction;
        [SerializeField] private bool _playEffectAtImpactPoint;
        [SerializeField] private GameObject _rewardPrefab;
        [SerializeField, Tooltip("Magnitude of jump in forward direction of collider")] private float _jumpForce = 1f;
        /// <summary>
        /// Number of reward bursts allowed; Start copies it into _splosionsRemaining, but only when
        /// the reaction is ExplodeRewards.
        /// </summary>
        [SerializeField] private int _splosionCount = 3;
        private int _splosionsRemaining;
        [SerializeField] private float _splosionSpawnRadius = 2f;
        [SerializeField] private float _splosionLaunchRadius = 6f;
        [SerializeField] private float _splosionMinLaunchSpeed = 16f;
        [SerializeField] private string _rewardSpawnSound;
        [SerializeField] private int _rewardsPerSplosion = 3;
        [SerializeField] private Transform _splosionSourceTransform;
        [SerializeField] private Transform _splosionDestinationTransform;
        [SerializeField] private Transform _teleportPlayerTransform;
        [SerializeField] private bool _teleportCameraWithPlayer = true;

        public override void Start()
        {
            base.Start();
            if (_stimulus == StimulusType.ProjectSpecific)
            {
                if (LuckyStimulus == LuckyStimulusType.OnBonkInteraction)
                    Events.RegisterEventHandler<BonkInteractionEvent>(OnBonkInteraction);
                if (LuckyStimulus == LuckyStimulusType.OnTailSwipe)
                    Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipe);
                if (LuckyStimulus == LuckyStimulusType.OnBurrowInteraction)
                {
                    // Burrow stimuli need a BurrowInteractable on this object, so one is added at
                    // runtime and configured with the flags and the base cooldown.
                    BurrowInteractable burrowInteraction = gameObject.AddComponent<BurrowInteractable>();
                    burrowInteraction.InitializeStimuli(_onBurrowDive, _endDiveOnDiveInteract, _onBurrowBumpCollision, _onBurrowExitJump, _onPlayerTriggerEnter, _onPlayerTriggerStay, _onPlayerTriggerExit, _cooldown);
                    Events.RegisterEventHandler<BurrowInteractionEvent>(OnBurrowInteractionEvent);
                    Events.RegisterEventHandler<BurrowStateEvent>(OnBurrowStateEvent);
                }
                // Pickup and drop form an else-if chain; since LuckyStimulus holds one value, at
                // most one of all these subscriptions is made.
                if (LuckyStimulus == LuckyStimulusType.OnPickupCarryable)
                {
                    Events.RegisterEventHandler<PickupInteractionEvent>(OnCarryablePickedUp);
                }
                else if (LuckyStimulus == LuckyStimulusType.OnDropCarryable)
                {
                    Events.RegisterEventHandler<Gameplay.Pickups.PickupController.DroppedEvent>(OnCarryableDropped);
                }
                if (LuckyStimulus == LuckyStimulusType.OnTakeDamage)
                {
                    Events.RegisterEventHandler<DamageInteractionEvent>(OnTakeDamage);
                }
            }

            // Reset on each Start; with _splosionCount 3, the first three ExplodeRewards calls
            // spawn rewards and later calls do nothing.
            if (_luckyReaction == LuckyReactionType.ExplodeRewards)
                _splosionsRemaining = _splosionCount;

        }

        private void SendTelemetryEvent(InteractionEvent e, string interactionType)
        {
            // Reference comparison: telemetry fires only when this event object differs from the
            // last one reported, so several listeners of one event report it once.
            if (lastInteractionEvent != e)
            {
                TelemetryClientWrapper.ObjectInteractionEvent telemetryEvent = new TelemetryClientWrapper.ObjectInteractionEvent();
                string parentName = transform.parent != null ? transform.parent.name : "No parent";

                telemetryEvent.SetValues(interactionType, "GO: "+ gameObject.name + "Parent GO: " + parentName);
                TelemetryClientWrapper.FireEvent(telemetryEvent);
                lastInteractionEvent = e;
            }
            if (lastInteractionEvent == null)
            {
                lastInteractionEvent = e;
            }
        }

        private void OnBurrowInteractionEvent(BurrowInteractionEvent e)
        {
            // Burrow interactions are accepted and then stimulate, whereas burrow state events are
            // only accepted and trigger nothing.
            e.Accept();
            Stimulate();
            SendTelemetryEvent(e, "Burrow Interaction: ");
        }

        private void OnBurrowStateEvent(BurrowStateEvent e)
        {
            e.Accept();
        }

        private void OnSwipe(SwipeInteractionEvent e)
        {
            if (!gameObject.activeInHierarchy) return;

            // Passes when once-only is off, or when it is on and no swipe has fired yet.
            if ((_onlySwipeTriggerOnce && !_swipeTriggerFired) || !_onlySwipeTriggerOnce)
            {
                // Consuming the swipe disables its default feedback, as the field's tooltip notes.
                if (_shouldConsumeSwipeEvent) 
                        e.Consume();
                // Stored so PlayEffect can raycast against this swipe's target collider.
                _lastSwipeInteractionEvent = e;
                Stimulate();
                _swipeTriggerFired = true;
                SendTelemetryEvent(e, "Tailswipe Interaction: ");
            }
        }

        protected override void PlayEffect()
        {
            var playerController = PlayerController.Instance;

            // Impact-point placement needs all five conditions; if any fails, the base effect
            // plays instead.
            if (_stimulus == StimulusType.ProjectSpecific
                && LuckyStimulus == LuckyStimulusType.OnTailSwipe
                && _lastSwipeInteractionEvent != null
                && playerController != null
                && _playEffectAtImpactPoint)
            {
                RaycastHit raycastHit;
                var raycastLength = 10f;
                // The ray starts at the player and points toward the target's position, plus the
                // sphere center when the target is a SphereCollider; Ray normalises the direction,
                // and the hit is tested against that collider alone within 10 units.
                var onHit = _lastSwipeInteractionEvent.Target.Raycast(new Ray(
                               playerController.transform.position,
                               _lastSwipeInteractionEvent.Target.transform.position + (_lastSwipeInteractionEvent.Target is SphereCollider ? ((SphereCollider)_lastSwipeInteractionEvent.Target).center : Vector3.zero) -
                               playerController.transform.position), out raycastHit, raycastLength);
                // On a miss the swipe is not accepted and no effect plays at all, not even the
                // base one.
                if (onHit)
                {
                    _lastSwipeInteractionEvent.Accept();
                    EffectUtil.PlayEffectAt(this, _effectToPlay, raycastHit.point);
                }
            }
            else
            {
                base.PlayEffect();
            }
        }

        private void OnBonkInteraction(BonkInteractionEvent e)
        {
            Stimulate();
            SendTelemetryEvent(e, "Bonk Interaction: ");
        }

        private void OnCarryableDropped(Gameplay.Pickups.PickupController.DroppedEvent e)
        {
            Stimulate();
            // Drop and pickup build telemetry directly without the last-event check, so every call
            // sends an event.
            TelemetryClientWrapper.ObjectInteractionEvent telemetryEvent = new TelemetryClientWrapper.ObjectInteractionEvent();
            string parentName = transform.parent != null ? transform.parent.name : "No parent";
            telemetryEvent.SetValues("Carryable Dropped Interaction: ", "GO: " + gameObject.name + " Parent GO: " + parentName);
            TelemetryClientWrapper.FireEvent(telemetryEvent); 
        }

        private void OnCarryablePickedUp(PickupInteractionEvent e)
        {
            Stimulate();
            TelemetryClientWrapper.ObjectInteractionEvent telemetryEvent = new TelemetryClientWrapper.ObjectInteractionEvent();
            string parentName = transform.parent != null ? transform.parent.name : "No parent";
            telemetryEvent.SetValues("Carryable Picked Up Interaction: ", "GO: " + gameObject.name + " Parent GO: " + parentName);
            TelemetryClientWrapper.FireEvent(telemetryEvent); 
        }
        
        private void OnTakeDamage(DamageInteractionEvent e)
        {
            Stimulate();
            SendTelemetryEvent(e, "Damage Interaction: ");
        }

        /// <summary>
        /// Runs at most one reaction per call; Repel, Jump and TeleportPlayer act on the
        /// PlayerController singleton.
        /// </summary>
        protected override void ProjectSpecificReact()
        {
            if (_luckyReaction == LuckyReactionType.Repel)
            {
                PlayerController.Instance.RepelFrom(transform);
            }
            else if (_luckyReaction == LuckyReactionType.Jump)
            {
                // The jump velocity is this object's forward axis scaled by _jumpForce, so the
                // player is launched along the collider's facing.
                PlayerController.Instance.JumpWithVelocity(transform.forward*_jumpForce, PlayerJumpType.ForcedJump, true, true, false);
            }
            else if (_luckyReaction == LuckyReactionType.ExplodeRewards)
            {
                ExplodeRewards();
            }
            else if (_luckyReaction == LuckyReactionType.TeleportPlayer)
            {
                TeleportPlayer();
            }
        }

        private void TeleportPlayer()
        {
            // Needs _teleportPlayerTransform assigned; the camera moves with the player when
            // _teleportCameraWithPlayer is true.
            PlayerController.Instance.Warp(_teleportPlayerTransform.position, _teleportCameraWithPlayer);
        }

        private void ExplodeRewards()
        {
            // The counter drops even when _rewardPrefab is null, so a missing prefab still uses up
            // a burst.
            if (_splosionsRemaining > 0)
            {
                if (_rewardPrefab != null)
                {
                    // Without a source transform, rewards spawn from this object and
                    // spawnAbovePlayer is passed true; with one, they spawn from it and the flag
                    // is false.
                    Transform splosionOrigin = _splosionSourceTransform == null ? transform : _splosionSourceTransform;

                    var newRewards = EffectUtil.ExplodePrefabFromArea(_rewardPrefab, _rewardsPerSplosion,
                        splosionOrigin.position, _splosionSpawnRadius, _splosionLaunchRadius, true, _splosionMinLaunchSpeed,
                        instantiationParent: gameObject, spawnAbovePlayer: _splosionSourceTransform == null);

                    bool hasSoundToPlay = !string.IsNullOrEmpty(_rewardSpawnSound);
                    bool hasDestination = _splosionDestinationTransform != null;
                    if (newRewards != null)
                    {
                        // The per-reward loop runs only when there is a sound or a destination;
                        // each reward plays the sound at its own position and/or is launched
                        // toward the destination.
                        if (hasSoundToPlay || hasDestination)
                        {
                            for (int i = 0; i < newRewards.Count; ++i)
                            {
                                Transform t = null;
                                t = newRewards[i].transform;
                                if (hasSoundToPlay)
                                    MelbetixAudio.PostEventAt(_rewardSpawnSound, t.position);

                                if (hasDestination)
                                    HelperFunctions.LaunchAt(t, _splosionDestinationTransform
                                        .position);
                            }

                        }
                    }
                }

                --_splosionsRemaining;
            }
        }
    }
}
