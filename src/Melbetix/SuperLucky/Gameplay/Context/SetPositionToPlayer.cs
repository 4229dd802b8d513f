/*
 * Every frame, moves this object onto the player's position while a PlayerController instance
 * exists; otherwise it stays where it was.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Context
{
    public class SetPositionToPlayer : MonoBehaviour
    {
        void Update()
        {
            if (Melbetix.SuperLucky.Gameplay.Player.PlayerController.Instance != null)
            {
                transform.position = Melbetix.SuperLucky.Gameplay.Player.PlayerController.Instance.transform.position;
            }
        }
    }
}
