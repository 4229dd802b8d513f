/*
 * Hurts the player whenever a PlayerTriggerEvent reaches this object, killing outright when
 * AlwaysLethal is set and otherwise sending one point of DamageType damage.
 */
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
        if (AlwaysLethal) e.Controller.Kill(DamageType, DeathType.Damage);
        else e.Controller.Events.SendEvent(new DamageInteractionEvent(this, DamageType, 1, DeathType.Damage));
    }

    private void Awake()
    {
        // Registered in Awake so the handler is in place before any trigger event arrives.
        this.RegisterEventHandler<PlayerTriggerEvent>(this.OnPlayerTrigger, true);

    }
}
