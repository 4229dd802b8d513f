/*
 * Sorts game objects into player, NPC or world kinds, and routes damage to objects that carry an
 * Element by sending a damage event the element's handlers may accept. A hit effect plays only
 * when the damage is accepted. The current player comes from the player controller's static
 * instance, and the class keeps no state of its own.
 */
using Melbetix.Unity.Entities;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;


namespace Melbetix.SuperLucky.Global
{

    public class EntityManager : Melbetix.Unity.Entities.IEntityManager
    {
        

        public EntityManager()
        {
            
        }


        public EntityType GetEntityType(UnityEngine.GameObject go)
        {
            PlayerController player = HelperFunctions.FindComponent<PlayerController>(go);

            // If provided object has an enabled component called PlayerController, or belongs
            // to player layer, treat it as the player.
            bool isPlayer = (player != null && player.enabled) || go.layer == UnityEngine.LayerMask.NameToLayer("Player");
            
            if (isPlayer)
            {
               
                return EntityType.Player;
            }
            else if(go.CompareTag("Enemy"))
            {
                return EntityType.Npc;
            }

            // Untagged objects and those with other tags fall through to World.
            return EntityType.World;
        }

        public bool TryDealDamage(UnityEngine.Component source, UnityEngine.GameObject target, int damageAmount,string damageEffect, UnityEngine.Vector3 damagePosition, UnityEngine.Vector3 hitNormal, DamageType dmgType = DamageType.Default)
        {
            if (target == null)
            {
                return false;
            }

            // Try to grab an element; it may be missing, e.g. on an exit area in a level
            Element element = HelperFunctions.FindComponent<Element>(target);
            if(element == null)
            {
                return false;
            }
            DamageInteractionEvent interaction = new DamageInteractionEvent(source, dmgType, damageAmount);
            element.Events.SendEvent(interaction);
            // The flag is read after dispatch, so a handler must accept during SendEvent; with no
            // accepting handler, false is returned and no effect plays.
            bool accepted = interaction.IsAccepted;

            if(accepted)
            {
                Effect.PlayUnattached(damageEffect, damagePosition, UnityEngine.Quaternion.LookRotation(hitNormal));
            }

            return accepted;
        }

        public IPlayer GetActivePlayer()
        {
            return PlayerController.Instance;
        }
    }


}
