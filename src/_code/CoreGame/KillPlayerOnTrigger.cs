using UnityEngine;
using Melbetix;
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Gameplay.Player;


public class KillPlayerOnTrigger : MonoBehaviour
{
    public bool AlwaysLethal;
    public DamageType DamageType = DamageType.Default;



    private void OnPlayerTrigger(PlayerTriggerEvent e)
    {
       
    }

    private void Awake()
    {
        this.RegisterEventHandler<PlayerTriggerEvent>(this.OnPlayerTrigger, true);

    }
}
