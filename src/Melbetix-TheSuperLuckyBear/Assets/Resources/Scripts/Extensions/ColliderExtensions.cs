using Melbetix.SuperLucky.Gameplay.Minigames.Marble;
using UnityEngine;

namespace Melbetix.SuperLucky.Extensions
{
    public static class ColliderExtensions
    {
        /// <summary>
        /// Check if the collider belongs to the player.
        /// 
        /// If the collider is a <see cref="CharacterController"/>, we will only check if the gameobject has the player
        /// tag. The character's collider has an additional child collider which seems to interfere with the player's
        /// regular collider causing the tag check to fail, so we avoid checking for that.
        /// </summary>
        public static bool IsPlayerCollider(this Collider collider)
        {
            return collider != null && ((collider is CharacterController && collider.gameObject.CompareTag("Player")) || collider.gameObject.GetComponent<MarbleController>() != null);
        }
    }
}
