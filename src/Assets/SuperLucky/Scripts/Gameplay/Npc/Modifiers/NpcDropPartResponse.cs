/*
 * Replaces visible NPC parts with spawned physical copies as health falls. On each
 * TookDamageEvent, a listed part drops when its threshold is at or above the current health, and
 * its attached object is hidden. When a spawn prefab is set, a copy appears at the NPC's position
 * with a capsule collider. That collider ignores the player's two colliders and the NPC's own
 * collider.
 */
namespace Melbetix.SuperLucky.Gameplay.Npc.Modifiers
{
    using UnityEngine;
    using Melbetix.SuperLucky.Gameplay.Character;
    using System.Collections.Generic;
    using Melbetix.SuperLucky.Interactions;

    [RequireComponent(typeof(CharacterHealth))]
    public class NpcDropPartResponse : Element
    {
        [System.Serializable]
        public struct NpcPart
        {
            public GameObject DisablePart;
            public GameObject SpawnPart;
            public int HealthRequiredToDrop;

            public NpcPart(GameObject spawnPart, GameObject disablePart, int healthRequiredToDrop)
            {
                SpawnPart = spawnPart;
                DisablePart = disablePart;
                HealthRequiredToDrop = healthRequiredToDrop;
            }
        }

        public List<NpcPart> NpcParts = new List<NpcPart>();

        private void Start()
        {
            Events.RegisterEventHandler<TookDamageEvent>(DropPart);
        }

        private void DropPart(TookDamageEvent e)
        {
            for (int i = 0; i < NpcParts.Count; i++)
            {
                NpcPart part = NpcParts[i];

                // Example: at health 30, parts with thresholds 50 and 30 drop, while one at 20
                // does not.
                if (e.CurrentNpcHealth <= part.HealthRequiredToDrop)
                {
                    if (part.DisablePart != null)
                    {
                        part.DisablePart.SetActive(false);
                    }

                    if (part.SpawnPart != null)
                    {
                        // Uses the hidden part's rotation so the copy matches its pose, or
                        // identity when there is no such part.
                        var spawnedPart = GameObject.Instantiate(part.SpawnPart, transform.position, part.DisablePart != null ? part.DisablePart.transform.rotation : Quaternion.identity);
                        var collider = HelperFunctions.EnsureComponent<CapsuleCollider>(spawnedPart);
                        collider.enabled = true;
                        var npcCollider = GetComponent<Collider>();
                        if (collider != null)
                        {
                            Physics.IgnoreCollision(collider, Gameplay.Player.PlayerController.Instance.Collider);
                            Physics.IgnoreCollision(collider, Gameplay.Player.PlayerController.Instance.BodyCollider);
                        }

                        if (npcCollider != null)
                        {
                            Physics.IgnoreCollision(collider, npcCollider);
                        }

                        // Removing the entry stops it spawning again on later damage; decrementing
                        // i keeps the next entry from being skipped.
                        NpcParts.RemoveAt(i);
                        --i;
                    }
                }
            }
        }
    }
}
