/*
 * Core companion state: join and leave delegates that other components subscribe to, reticle
 * settings, and release handling. Awake points the anchor at the companion itself and, when
 * UsesReticle is set, enables the player's alternate action on joining. CompanionReleaseTrigger
 * runs OnRelease, which detaches the companion, removes it from the player's companion manager and
 * invokes OnLeavingPlayer.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Companion
{
    public class CompanionElement : Element
    {
        [Tooltip("Whether the companion relies on having the reticle present to aim / fire.")] public bool UsesReticle;
        [Tooltip("True if companion needs to know whenever reticle moves, as opposed to just when it fires.")]
        public bool NeedsReticleStateUpdates;
        public GameObject CompanionAnchor;
        public AimReticleState ReticleState;
        public delegate void CompanionBehavior();
        public CompanionBehavior OnJoinedPlayer;
        public CompanionBehavior OnLeavingPlayer;
        public GameObject RewardToSpawn;
        public string CompanionReleaseTrigger = "ReleaseCompanion";


        private void Awake()
        {
            // Overwrites any inspector value, so followers steer toward the companion's own
            // object.
            CompanionAnchor = gameObject;
            if (UsesReticle)
            {
               // Subscribed in Awake, so UsesReticle must already be set when the object wakes.
               // Changing it later has no effect.
               OnJoinedPlayer += AllowAimActions; 
            }
        }

        private void AllowAimActions()
        {
            if (PlayerController.Instance != null)
            {
                // Only done when a player exists, so joining with no player does nothing here.
                PlayerController.Instance.PerformAlternateAction = true;
            }
        }

        /// <summary>
        /// Call to release this companion from the player
        /// </summary>
        private void OnRelease()
        {
            // Unparenting first leaves the companion in the world rather than moving with its
            // former parent.
            transform.parent = null;
            PlayerController.Instance.CompanionManager.RemoveCompanion(this);

            // Checked because OnLeavingPlayer has no subscriber unless another component added
            // one.
            if (OnLeavingPlayer != null)
            {
                OnLeavingPlayer();
            }
        }

        /// <summary>
        /// Default on LeavingPlayer behavior -- spawn reward and destroy gameObject
        /// </summary>
        public void TurnIntoReward()
        {
            if (RewardToSpawn != null)
            {
                // The reward is placed at the companion's position with no rotation. With no
                // RewardToSpawn set, the companion is just destroyed.
                Instantiate(RewardToSpawn, transform.position, Quaternion.identity);
            }

            Destroy(gameObject);
        }

        private void Start()
        {
            SharedTrigger.Listen(this, OnRelease, CompanionReleaseTrigger);
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawInputTrigger(CompanionReleaseTrigger, this);
        }

    }
}
