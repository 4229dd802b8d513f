/*
 * A pickup that is collected when the player touches it, when a ball-hit or damage event reaches
 * it, or when a collector companion enters it. Start picks a random tint for its particle effects
 * and renderer materials. It also registers handlers and a stepped update, driven from the player
 * object, that bobs and spins it. PickUp applies the pickup effect, sets _triggered so nothing
 * repeats, disables the colliders and shrinks the object. EndLaunch then leads to Splode, which
 * plays the collect effect and destroys the object after CollectDuration.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Melbetix.Events;
using Melbetix.Unity.Audio;

namespace Melbetix.SuperLucky.Gameplay.Pickups
{
    [Obsolete("Use Trinket instead."), AddComponentMenu("")]
    public class FairyCollectable : TriggerOnPlayerTrigger, IGrantShimmers
    {
        /// <summary>
        /// Sent at the end of PickUp, after the effect, companion and destroy work, carrying which
        /// effect was applied.
        /// </summary>
        public class FairyPickupCollectedEvent
        {
            public FairyPickupCollectedEvent(PickupEffect pickupEffect) { this.PickupEffect = pickupEffect; }
            public PickupEffect PickupEffect { get; private set; }
        }

        public const int CollectScore = 10;
        public const float MaterialColorMultiplier = 0.5f;
        public const float XZOffset = 4;
        [HideInInspector]
        public float YOffset = 0;
        public const float CollectDuration = 0.125f;
        public const float RotationSpeed = 6f;
        public const float Bob = .1f;
        public const float BobSpeed = 2f;

        // Shimmers granted
        public int ShimmersGranted = 1;

        public PickupEffect PickupEffect;

        public string AmbientEffect = "Fairy/FairyAmbientFX";
        public string TrailEffect = "Fairy/FairyTrailFX";
        public string CollectEffect = "Fairy/FairyCollectFX";
        public string CollectSound = "CollectCoin";
        public string SplodeSound = "SmallFairySplode";
        public string CompanionReleaseTrigger;
        public string InitialLaunchEffect = "Star Impact Small";

        public GameObject CoinCountPrefabOverride = null;
        public Vector3 RotationAxis = Vector3.up;

        public Transform ToRotate;

        public bool RocketsAtCamera = false;
        public bool MovesVertically = false;
        public bool SwapMaterialColor = true;

        /// <summary>
        /// Start picks one entry per instance as its tint, used for particle start colors and,
        /// scaled down, for material colors.
        /// </summary>
        public static Color[] Colors = 
        {
            new Color(1f, 0.5f, 0.5f),
            new Color(0.5f, 1f, 0.5f),
            new Color(0.5f, 0.5f, 1f),
            new Color(1f, 1f, 0.5f),
        };
        /// <summary>
        /// Checked by OnPlayerEnter; Awake can hold it false for DelayBeforeCanBeCollected seconds.
        /// </summary>
        private bool _canBeCollected = true;

        public bool CanBeCollected
        {
            get { return _canBeCollected; }
            set { _canBeCollected = value; }
        }

        /// <summary>
        /// Local rest position captured in Start; bobbing oscillates around it in the parent's
        /// space.
        /// </summary>
        Vector3 _initialPosition;

        /// <summary>
        /// Random phase in 0 to π so neighbouring instances do not bob in step.
        /// </summary>
        float _timeOffet = 0;
        /// <summary>
        /// Start sets this to plus or minus BobSpeed, so with the default it is -2 or 2 and flips
        /// the bob direction at random.
        /// </summary>
        float _timeMultiplier = 1;

        [Tooltip("Which prefab, if any, should be instantiated when this item is picked up.")]
        [SerializeField]
        private GameObject _spawnOnPickup = null;

        Transform _nearestPointOfInterest;

        public bool MakesPlayerHappy = false;
        public float BodyRotationSpeed = 360;
        public float FastBodyRotationSpeed = 360 * 2;
        public float JumpInterval = 1;

        /// <summary>
        /// Non-zero only for AddShimmer; with ShimmersGranted 3 and AddShimmer this gives 3 while
        /// SpecialSpawnCount gives 0.
        /// </summary>
        public int ShimmerSpawnCount
        {
            get { return PickupEffect == PickupEffect.AddShimmer ? ShimmersGranted : 0; }
        }

        public int SpecialSpawnCount
        {
            get
            {
                return PickupEffect == PickupEffect.AddSpecialCoin ?
                                        ShimmersGranted
                                        : 0;
            }
        }

        public void SetCanBeCollected(bool state)
        {
            _canBeCollected = state;
        }

        Quaternion _baseRotation;

        Animator _animator = null;
        Color _localColor;

        /// <summary>
        /// Set in PickUp; blocks repeat collection and stops bobbing, while spinning continues.
        /// </summary>
        bool _triggered;

        int _triggerID;

        public float DelayBeforeCanBeCollected = 0f;

        /// <summary>
        /// With RocketsAtCamera the rigidbody is launched toward the camera and Splode waits
        /// CollectDuration; otherwise Splode runs at once.
        /// </summary>
        private void EndLaunch()
        {
            // effect ends...
            if (RocketsAtCamera)
            {
                HelperFunctions.DelayAction(this, Splode, FairyCollectable.CollectDuration);
                HelperFunctions.LaunchAt(GetComponent<Rigidbody>(), (Camera.CameraMotor.Instance.CameraTransform).position, true, 5);
            }
            else
            {
                Splode();
            }
        }

        /// <summary>
        /// Destroy is delayed by CollectDuration, the same span as the shrink started in PickUp, so
        /// the shrink can finish first.
        /// </summary>
        public void Splode()
        {
            PlayColoredEffect(CollectEffect);

            if (!String.IsNullOrEmpty(SplodeSound))
            {
                MelbetixAudio.PostEventAt(SplodeSound, transform.position + Vector3.up * YOffset);
            }

            Destroy(gameObject, CollectDuration);
        }

        GameObject PlayColoredEffect(string name)
        {
            // The effect spawns at the position raised by YOffset; it returns null if no effect
            // was spawned, which the caller must allow for.
            GameObject effect = EffectUtil.PlayEffectAt(this, name, transform.position + Vector3.up * YOffset, false);
            if (SwapMaterialColor && effect != null && effect.GetComponent<ParticleSystem>() != null)
            {
                effect.GetComponent<ParticleSystem>().startColor = _localColor;
            }
            return effect;
        }

        protected override void Awake()
        {
            base.Awake();

            // With a positive delay, the collect flag and every trigger collider are passed false
            // then true with the delay; non-trigger colliders are left alone.
            if (DelayBeforeCanBeCollected > 0)
            {
                Collider[] cols = GetComponentsInChildren<Collider>();

                HelperFunctions.ToggleValue<bool>(SetCanBeCollected, false, true, DelayBeforeCanBeCollected);

                for (int i = 0; i < cols.Length; i++)
                {
                    Collider col = cols[i];
                    if(col.isTrigger)
                        HelperFunctions.ToggleCollider(col, false, true, DelayBeforeCanBeCollected);
                }
            }
        }
        
        void Start ()
        {
            // Damage and ball-hit events on this object go through OnPlayerEnter, so they face the
            // same gates as touching.
            this.Events.RegisterEventHandler<Melbetix.SuperLucky.Interactions.DamageInteractionEvent>(OnDamage);
            this.Events.RegisterEventHandler<BallHitEvent>(OnBallHitEvent);

            _animator = GetComponentInChildren<Animator>();
            _triggerID = Animator.StringToHash("Action");
            // Integer Random.Range excludes the upper bound, so the index is 0 to 3.
            _localColor = Colors[UnityEngine.Random.Range(0, Colors.Length)];

            _initialPosition = transform.localPosition;
            _timeOffet = UnityEngine.Random.value * Mathf.PI;
            _timeMultiplier = (UnityEngine.Random.value < .5f ? -1 : 1);
            _timeMultiplier *= BobSpeed;

            PlayColoredEffect(AmbientEffect);

            if (SwapMaterialColor)
            {
                List<Renderer> children = HelperFunctions.FindComponentsInChildren<Renderer>(this);
                for (int i = 0; i < children.Count; ++i)
                {
                    Renderer child = children[i];
                    if (child != null && child.material != null)
                    {
                        Color localColor = _localColor;
                        // Multiplying scales every channel, alpha too, and alpha is then forced to
                        // 0.5; (1, 0.5, 0.5, 1) becomes (0.5, 0.25, 0.25, 0.5).
                        localColor *= MaterialColorMultiplier;//lower alpha
                        localColor.a = 0.5f;
                        child.material.color = localColor;
                    }
                }
            }

            // The stepped update is attached to the player object; if no player exists at Start,
            // this instance never bobs or spins.
            if (Player.PlayerController.Instance != null)
            {
                DelayedWork.AddDynamicallyStepped(Player.PlayerController.Instance.gameObject, this,
                    SteppedUpdate);
            }

            // Falls back to this transform before capturing _baseRotation, so the spin is applied
            // on top of the authored rotation.
            if (ToRotate == null)
            {
                ToRotate = this.transform;
            }

            _baseRotation = ToRotate.localRotation;
        }

        bool PointOfInterestFilter(PointOfInterest point)
        {
            return point.GetComponent<FairyCollectable>() == null;
        }

        private void OnBallHitEvent(BallHitEvent e)
        {
            // A null event still collects; only an event that explicitly disallows collectable
            // pickups is ignored.
            if (e != null && !e.AllowCollectablePickups)
            {
                return;
            }
            var player = Player.PlayerController.Instance;
            OnPlayerEnter(player);
        }

        private void OnDamage(Melbetix.SuperLucky.Interactions.DamageInteractionEvent e)
        {
            var player = Player.PlayerController.Instance;
            OnPlayerEnter(player);
        }

        protected override void OnPlayerEnter(Player.PlayerController player)
        {
            // Ignored if already collected, if the component is disabled, or while the collect
            // delay holds the flag false.
            if(_triggered || !enabled || !_canBeCollected)
            {
                return;
            }

            var burrowTrigger = this.GetComponentInChildren<Gameplay.Burrow.CollectPickupOnBurrowInteraction>();
            // Pickups reserved for burrow interaction cannot be taken by contact, damage or ball
            // hits.
            if (burrowTrigger != null && burrowTrigger.BurrowExclusivePickup)
            {
                return;
            }

            PickUp();
        }

        public void PickUp()
        {
            GroupActivationMember.Remove(this);

            WorldPickup.DoEffect(PickupEffect, this.transform, ShimmersGranted, CoinCountPrefabOverride);

            // Set only after DoEffect, but nothing between the gate and here re-enters
            // OnPlayerEnter in the shown code.
            _triggered = true;

            BodyRotationSpeed = FastBodyRotationSpeed;

            // It would be nice to just disable VR but script execution order in relation to custom interactability component is
            // not guaranteed for Awake.
            Collider[] cols = GetComponentsInChildren<Collider>();
            // Turning off every child collider stops further trigger callbacks while the object
            // shrinks and waits to be destroyed.
            for (int i = 0; i < cols.Length; i++)
            {
                cols[i].enabled = false;
            }

            transform.scaleTo(CollectDuration, new Vector3(0.01f, 0.01f, 0.01f));

            if (_spawnOnPickup != null)
            {
                GameObject companion = GameObject.Instantiate(_spawnOnPickup, (transform.position), (transform.rotation));

                // Only AddCompanion hands the spawned object to the player's companion manager,
                // with the release trigger name; for other effects the spawned object is left as
                // it is.
                if (PickupEffect == Melbetix.SuperLucky.Gameplay.Pickups.PickupEffect.AddCompanion)
                {
                    companion.GetComponent<Melbetix.SuperLucky.Gameplay.Npc.Companion.CompanionElement>().CompanionReleaseTrigger = CompanionReleaseTrigger;
                    Melbetix.SuperLucky.Gameplay.Player.PlayerController.Instance.CompanionManager.AddCompanion(companion.GetComponent<Melbetix.SuperLucky.Gameplay.Npc.Companion.CompanionElement>());
                }
            }

            if (MakesPlayerHappy)
            {
                Player.PlayerController.Instance.DoEmotion(Player.PlayerVisualController.Emotion.Happy);
            }

            if (!String.IsNullOrEmpty(CollectSound))
            {
                MelbetixAudio.PostEventAt(CollectSound, transform.position);
            }

            if (_animator != null)
            {
                _animator.SetTrigger(_triggerID);
            }
            
            // EndLaunch runs before the event is sent, so the destroy is already scheduled when
            // listeners receive it.
            EndLaunch();

            this.SendExplicitEvent(new FairyPickupCollectedEvent(this.PickupEffect));
        }

        void SteppedUpdate(float deltaTime)
        {
            if(!_triggered && MovesVertically)
            {
                // With _timeOffet 1, multiplier 2 and time 3, sin(8) ≈ 0.989, so the offset is
                // about 0.099 units up.
                float bobOffset = Mathf.Sin((Time.time + _timeOffet) * _timeMultiplier) * Bob;

                // With a parent, the local target is converted to world space for MovePosition, so
                // the bob follows a moving parent.
                if(transform.parent != null)
                    GetComponent<Rigidbody>().MovePosition(transform.parent.TransformPoint(_initialPosition + (Vector3.up * bobOffset)));
                else
                    GetComponent<Rigidbody>().MovePosition(_initialPosition + (Vector3.up * bobOffset));
            }

            // The angle comes from absolute time, not an accumulated value, so raising
            // BodyRotationSpeed in PickUp also jumps the current angle.
            Quaternion newRotation = Quaternion.AngleAxis((Time.time) * BodyRotationSpeed, RotationAxis);

            // Re-targets this transform if the rotation target has been destroyed, resetting the
            // base rotation to match.
            if (ToRotate == null)
            {
                ToRotate = this.transform;
                _baseRotation = ToRotate.localRotation;
            }

            ToRotate.localRotation = _baseRotation * newRotation;
        }

        protected override void OnCompanionEnter(Player.PlayerController player, Collider companionCollider)
        {
            // Only companions carrying a collector element collect. Both the companion and the
            // player get the completion event even when OnPlayerEnter returned early because of
            // its gates.
            if (companionCollider.gameObject.GetComponent<Melbetix.SuperLucky.Gameplay.Npc.Companion.CompanionCollectorElement>() != null)
            {
                OnPlayerEnter(player);
                companionCollider.SendEvent(new Melbetix.SuperLucky.Gameplay.Player.PlayerCompanionCollectionCompletedEvent(this));
                Melbetix.SuperLucky.Gameplay.Player.PlayerController.Instance.SendEvent(new Melbetix.SuperLucky.Gameplay.Player.PlayerCompanionCollectionCompletedEvent(this));
            }
        }

        private void OnDrawGizmos()
        {
            // Companion pickups draw a link to their release trigger in the editor.
            if (this.PickupEffect == Melbetix.SuperLucky.Gameplay.Pickups.PickupEffect.AddCompanion)
            {
                VisualLinkManager.DrawInputTrigger(CompanionReleaseTrigger, this);
            }
        }
    }
}
