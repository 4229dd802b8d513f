using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melbetix.Events;
using Melbetix.Unity;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using Melbetix.Unity.Utility;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky.Gameplay.Motors.Player;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Motors;
using Melbetix.SuperLucky.Gameplay.Trinkets;

namespace Melbetix.SuperLucky.Gameplay.Burrow
{
    // This is an interaction that happens when a player begins a burrow above it
    // should have a type that is either Collect an item at a Location (optional)
    // or increase speed or do something on the burrow
    public class CollectPickupOnBurrowInteraction : BurrowInteractable
    {
        // Indicates item can't be collected by normal means. Only when you burrow at its location
        public bool BurrowExclusivePickup = false;

        // If item grants a burrow speed boost or not
        [SerializeField]
        private bool _hasBurrowSpeedBoost = false;

        // Amount to change burrow speed
        [SerializeField]
        private float _amountToModifyBurrowSpeed = 0.0f;

        // Time duration that will be added to change burrow speed
        [SerializeField]
        private float _durationToModifyBurrowSpeed = 0.0f;

        [SerializeField]
        private Trinket _trinket;

        [SerializeField]
        private WorldPickup _worldPickup;

        private bool _pickedUp = false;

        /// <summary>
        /// If neither field is set in the inspector, children are searched and a Trinket takes
        /// priority over a WorldPickup. If nothing is found, no handler is registered, so this
        /// interaction never collects anything.
        /// </summary>
        void Start()
        {
            bool isValid = true;

            // search for the collectible
            if (_trinket == null && _worldPickup == null)
            {
                // search for a trinket or world pickup in children
                _trinket = GetComponentInChildren<Trinket>();
                if (_trinket == null)
                {
                    _worldPickup = GetComponentInChildren<WorldPickup>();
                }

                if (_trinket == null && _worldPickup == null)
                {
                    isValid = false;

                    DebugMelbetix.LogError("No Pickup for Burrow to collect");
                }
            }

            if (isValid)
            {
                // Register Event Handler for BurrowInteractionEvents
                Events.RegisterEventHandler<BurrowInteractionEvent>(PickUp);
            }
        }

        /// <summary>
        /// Runs on every BurrowInteractionEvent. Only the first one does anything.
        /// </summary>
        void PickUp(BurrowInteractionEvent e)
        {
            if (_pickedUp)
            {
                return;
            }

            // Set before collecting so that a repeat event, including one raised during
            // collection, cannot collect twice.
            _pickedUp = true;

            // Only one pickup is collected. When both are assigned, the Trinket wins.
            if (_trinket != null)
            {
                _trinket.TriggerCollect();
            }
            else if (_worldPickup != null)
            {
                _worldPickup.DoPickup(e.Player, false);
            }

            // The boost is sent whichever pickup was collected. The amount and duration go to the
            // player unchanged.
            if (_hasBurrowSpeedBoost)
            {
                // Create Event to change Burrow Speed of Player
                BurrowStateEvent eventToModifyBurrowSpeed = new BurrowStateEvent(this, _amountToModifyBurrowSpeed, _durationToModifyBurrowSpeed);

                // Send Event to change Burrow Speed after Pickup
                PlayerController.Instance.Events.SendEvent(eventToModifyBurrowSpeed);
            }
        }
    }


    [RequireComponent(typeof(NPCElement))]
    public class NpcDamageBurrowInteraction : BurrowInteractable
    {
        [Header("Damage Player Conditions")]
        [SerializeField]
        private bool _canDamagePlayerWhileNpcBurrowing = false;
        [SerializeField]
        private bool _canDamagePlayerWhilePlayerBurrowing = false;
        [SerializeField]
        private bool _canDamagePlayerWhilePlayerNotBurrowing = false;
        [SerializeField]
        private bool _canDamagePlayerWhileNpcNotBurrowing = false;

        [Header("Damage Npc Conditions")]
        [SerializeField]
        private bool _canDamageNpcWhilePlayerBurrowing = false;
        [SerializeField]
        private bool _canDamageNpcWhilePlayerNotBurrowing = false;

        private NPCElement _npc;

        [SerializeField]
        private float _knockBackDurationBeforeDeath = 1.5f;

        /// <summary>
        /// Handlers are registered before _npc is assigned, which is why PlayerChangedBurrowState
        /// null-checks it.
        /// </summary>
        void Start()
        {
            base.Start();

            Events.RegisterEventHandler<BurrowInteractionEvent>(TakeDamage);
            PlayerController.Instance.Events.RegisterEventHandler<BurrowStateEvent>(PlayerChangedBurrowState);
            _npc = GetComponent<NPCElement>();
        }

        /// <summary>
        /// Damage needs both an NPC-state condition and a player-state condition to hold. For
        /// example, if only the NpcNotBurrowing and PlayerNotBurrowing flags are set, the player is
        /// damaged only while neither is burrowing. With all four flags false, the player is never
        /// damaged.
        /// </summary>
        public bool ShouldDamagePlayer()
        {
            return ((_canDamagePlayerWhileNpcNotBurrowing && !_npc.IsBurrowing) || (_canDamagePlayerWhileNpcBurrowing && _npc.IsBurrowing)) &&
                   ((_canDamagePlayerWhilePlayerBurrowing && PlayerController.Instance.IsBurrowing) || (_canDamagePlayerWhilePlayerNotBurrowing && !PlayerController.Instance.IsBurrowing));
        }
        /// <summary>
        /// Unlike PlayerChangedBurrowState, this assumes Start has already assigned _npc.
        /// </summary>
        public void NpcBurrowStateChanged()
        {
            _npc.CanDamagePlayer = ShouldDamagePlayer();
        }
        void PlayerChangedBurrowState(BurrowStateEvent e)
        {
            if (e.StateEventType == BurrowStateEvent.BurrowStateEventType.BurrowSuccessfullyBegan)
            {
                if (_npc != null)
                {
                    _npc.CanDamagePlayer = ShouldDamagePlayer();
                    // Layer names must exist in the project's layer settings, because NameToLayer
                    // returns -1 for an unknown name.
                    gameObject.layer = LayerMask.NameToLayer("OnlyCollidesWithBurrow");
                }
            }
            else if (e.StateEventType == BurrowStateEvent.BurrowStateEventType.BurrowSuccessfullyEnded)
            {
                if (_npc != null)
                {
                    _npc.CanDamagePlayer = ShouldDamagePlayer();
                    gameObject.layer = LayerMask.NameToLayer("Enemy");
                }
            }
        }

        void TakeDamage(BurrowInteractionEvent e)
        {
            // && binds tighter than ||. A bump counts as burrowing for the first flag, and a bump
            // while not burrowing lets either flag cause damage. Each qualifying event deals 1
            // damage.
            if (( PlayerController.Instance.IsBurrowing || PlayerController.Instance.IsBurrowBumping ) && _canDamageNpcWhilePlayerBurrowing ||
                (!PlayerController.Instance.IsBurrowing && _canDamageNpcWhilePlayerNotBurrowing))
            {
                Events.SendEvent(new DamageInteractionEvent(this, DamageType.Burrowed, 1, DeathType.Damage, Vector3.zero, _knockBackDurationBeforeDeath));
            }
        }
    }


    public class DigUpOnBurrowInteraction : BurrowInteractable
    {
        [SerializeField]
        private GameObject _buriedVisual;

        [SerializeField]
        private Animator _unearthAnimator;

        [SerializeField]
        private string _unearthAnimationTrigger;

        [SerializeField]
        private AnimationClip _unearthAnimationClip;

        [SerializeField]
        private GameObject _unearthedGameObject;

        [SerializeField]
        private string _unearthEffectName;

        private Collider _unearthedGameObjectCollider;
        private Rigidbody _unearthedGameObjectRigidBody;


        private bool _isDugUp = false;


        /// <summary>
        /// _unearthedGameObject must be assigned. Only the first Collider and the first Rigidbody
        /// found on it or its children are re-enabled later.
        /// </summary>
        void Start()
        {
            Events.RegisterEventHandler<BurrowInteractionEvent>(DigUp);

            // Search for Colliders in the UnearthedObject
            _unearthedGameObjectCollider = _unearthedGameObject.GetComponentInChildren<Collider>();
            _unearthedGameObjectRigidBody = _unearthedGameObject.GetComponentInChildren<Rigidbody>();
        }

        void DigUp(BurrowInteractionEvent e)
        {
            // Make sure it cant be dug up more than once
            if (!_isDugUp)
            {
                // Set first so that repeated burrows over this spot cannot replay the effect or
                // start a second coroutine.
                _isDugUp = true;

                // Activate UnearthedObject Animation	
                _buriedVisual.SetActive(false);
                _unearthAnimator.SetTrigger(_unearthAnimationTrigger);
                EffectUtil.PlayEffect(this, _unearthEffectName);

                // If Collider or Rigidbody were found, re-enable it
                if (_unearthedGameObjectCollider != null || _unearthedGameObjectRigidBody != null)
                {
                    // Start a Coroutine to trigger this after the animation is done playing
                    StartCoroutine(ReenablePhysics(_unearthAnimationClip.length));
                }
            }
        }

        /// <summary>
        /// The delay is the length of _unearthAnimationClip, so that clip must be assigned whenever
        /// a Collider or Rigidbody was found. Unity stops the coroutine if this GameObject is
        /// deactivated before the delay ends.
        /// </summary>
        IEnumerator ReenablePhysics(float delay)
        {
            yield return new WaitForSeconds(delay);

            // Now Re-enable the Physics Components if they were found earlier
            if (_unearthedGameObjectRigidBody != null)
            {
                _unearthedGameObjectRigidBody.isKinematic = false;
            }

            if (_unearthedGameObjectCollider != null)
            {
                _unearthedGameObjectCollider.enabled = true;
            }
        }
    }
}
