/*
 * Gives a player trigger a warn-then-strike cycle. TriggerWarning only flashes WarningColor, while
 * TriggerAttack flashes AttackColor, switches DamageTrigger and DamageEnabled on, and starts a
 * coroutine that turns both off after DamageOnDuration seconds. A player entering sends one point
 * of default damage only while that window is open.
 */
using System.Collections;
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

public class AttackIndicator : TriggerOnPlayerTrigger
{
    public float DamageOnDuration = 0.35f;
    public Collider DamageTrigger;

    public bool DamageEnabled;

    public FlashColorController FlashColor;

    public Color AttackColor = Color.red;
    public Color WarningColor = Color.yellow;

    #region private methods

    protected override void OnPlayerEnter(PlayerController player)
    {
        if (DamageEnabled)
        {
            player.SendEvent(new DamageInteractionEvent(this,
                DamageType.Default, 
                1, 
                DeathType.Damage,
                Vector3.zero,
                0,
                false));
        }
    }

    IEnumerator DamageOffRoutine()
    {
        yield return new WaitForSeconds(DamageOnDuration);

        if (DamageTrigger != null)
            DamageTrigger.enabled = false;

        DamageEnabled = false;
    }

    #endregion

    #region public methods

    public void TriggerWarning()
    {
        if (FlashColor != null)
            FlashColor.FlashColor(WarningColor);
    }

    public void TriggerAttack()
    {
        // Stopping the previous switch-off coroutine lets a repeated attack restart the full
        // window, so an earlier timer cannot close the new window early.
        StopAllCoroutines();

        if (FlashColor != null)
            FlashColor.FlashColor(AttackColor);

        if (DamageTrigger != null)
            DamageTrigger.enabled = true;

        DamageEnabled = true;

        StartCoroutine(DamageOffRoutine());
    }

    protected override void Awake()
    {
        base.Awake();

        if (DamageTrigger != null)
        {
            // Matches the collider to the inspector value of DamageEnabled, so it starts closed
            // unless configured otherwise.
            DamageTrigger.enabled = DamageEnabled;
        }
    }

    #endregion
}
