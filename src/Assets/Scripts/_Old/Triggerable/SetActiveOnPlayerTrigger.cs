/*
 * Reacts to player trigger and collision events, optionally only while the player is stomping.
 * When either event arrives, it first spawns an optional object at an offset from itself. It then
 * either destroys ObjectToActivate or sets that object's active state to Active. Both handlers are
 * registered in Start and share Activate. Nothing happens at all, not even the spawn, while
 * ObjectToActivate is unset.
 */
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Events;
using Melbetix.SuperLucky.Global;
using UnityEngine;

namespace Melbetix.SuperLucky._Old.Triggerable
{
    public class SetActiveOnPlayerTrigger : Element
    {
        public GameObject ObjectToActivate;
        public bool NeedsStomp = false;
        /// <summary>
        /// The active state ObjectToActivate is switched to; false turns it off.
        /// </summary>
        public bool Active = true;
        public bool DestroyInstead = false;

        [Header("Spawn Something?")]
        public GameObject ObjectToSpawn;
        public bool InheritRotation = false;
        public bool SpawnAsChild = false;
        
        public Vector3 worldOffset = Vector3.zero;

        private void Activate()
        {
            if (ObjectToActivate == null)
            {
                return;
            }
            
            // Spawn it
            if (ObjectToSpawn != null)
            {
                // The offset is in world space and is not rotated with this object.
                GameObject spawned = Instantiate(ObjectToSpawn, transform.position + worldOffset, Quaternion.identity);
                if (InheritRotation)
                {
                    spawned.transform.rotation = transform.rotation;
                }
                
                if (SpawnAsChild)
                {
                    // Assigning transform.parent keeps the spawned object's world position and
                    // rotation.
                    spawned.transform.parent = this.transform;
                }
            }
            
            // Destroying takes precedence over the Active setting.
            if (DestroyInstead)
            {
                UnityEngine.Object.Destroy(ObjectToActivate);
            }
            else if (ObjectToActivate.activeSelf != Active)
            {
                ObjectToActivate.SetActive(Active);
            }
        }

        private void OnPlayerTrigger(PlayerTriggerEvent e)
        {
            // Registration does not depend on enabled, so disabled components must ignore events
            // here.
            if (!enabled || (NeedsStomp && !e.Controller.AttackController.IsStomping))
            {
                return;
            }
            Activate();
        }

        private void OnPlayerHit(PlayerCollisionEvent e)
        {
            // Same gate as trigger events, so collisions and triggers behave alike.
            if (!enabled || (NeedsStomp && !e.Controller.AttackController.IsStomping))
            {
                return;
            }
            Activate();
        }

        private void Start()
        {
            Events.RegisterEventHandler<PlayerTriggerEvent>(OnPlayerTrigger);
            Events.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerHit);
        }
    }
}
