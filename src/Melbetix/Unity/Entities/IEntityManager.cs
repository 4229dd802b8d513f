// Sorts game objects into player, NPC and world, deals damage to them and finds the active player (EntityManager does it).
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.Unity.Entities
{
    public enum EntityType
    {
        World,
        Player,
        Npc
    }

    public interface IPlayer
    {
        Transform GetTransform();
    }

    public interface IEntityManager
    {
        EntityType GetEntityType(GameObject go);

        bool TryDealDamage(Component source, GameObject target, int damageAmount, string damageEffect, Vector3 damagePosition, Vector3 hitNormal, DamageType dmgType = DamageType.Default);

        IPlayer GetActivePlayer();
    }
}
