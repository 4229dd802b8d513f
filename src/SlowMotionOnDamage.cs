/*
 * Registers at Start for DamageInteractionEvent. Each event slows time to 0.25 for 2 seconds, and
 * the OnDamage hook runs only for positive damage.
 */
using UnityEngine;
using Melbetix.SuperLucky.Interactions;

public class SlowMotionOnDamage : Element
{
    public const float SlowTimeScale = .25f;
    public const float SlowTimeDuration = 2.0f;

    protected virtual void OnDamage()
    {
    }

    private void OnDamage(DamageInteractionEvent e)
    {
        // Guards against events that arrive after this component has been destroyed or disabled.
        if (this == null || enabled == false)
        {
            return;
        }

        if (e.Damage > 0)
        {
            OnDamage();
        }

        // The slow-down runs even when Damage is zero or negative.
        TimeController.SlowTime( SlowTimeScale, SlowTimeDuration, 0.35f );
    }

    protected virtual void Start()
    {
        Events.RegisterEventHandler<DamageInteractionEvent>( OnDamage );
    }
}
