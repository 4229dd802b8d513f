/*
 * On Start, makes the player singleton, if one exists, drop any carried pickup, passing false for
 * both flags.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class ForceDropCarriedObject : MonoBehaviour
{
    // Use this for initialization
    private void Start()
    {
        if (PlayerController.Instance != null)
        {
            PlayerController.Instance.TryDropPickup(false, false);
        }
    }
}
