/*
 * Breaks the object on any bonk or damage interaction: Splode enables ObjectToEnable, destroys
 * this GameObject and plays DestroyEffect.
 */
#pragma warning disable

using System;
using UnityEngine;
using Melbetix.Events;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Interactions;

public class DestroyOnDamage : Element
{
    public string DestroyEffect;

    public UnityEngine.Object ObjectToEnable;

    public void Splode()
    {
        // ObjectToEnable may be a GameObject, which is activated, or a Behaviour, which is
        // enabled; any other object type is left untouched.
        if (ObjectToEnable != null)
        {
            var go = ObjectToEnable as GameObject;
            if (go != null)
            {
                go.SetActive(true);
            }
            else
            {
                var b = ObjectToEnable as Behaviour;
                if (b != null)
                {
                    b.enabled = true;
                }
            }
        }

        Destroy(gameObject);
        EffectUtil.PlayEffect(this, DestroyEffect);
    }

    private void OnBonk(BonkInteractionEvent e)
    {
        // Only bonks are accepted; damage events are handled without accepting them.
        e.Accept();
        Splode();
    }

    private void OnDamage(DamageInteractionEvent e)
    {
        Splode();
    }

    protected virtual void Start()
    {
        Events.RegisterEventHandler<BonkInteractionEvent>(OnBonk);
        Events.RegisterEventHandler<DamageInteractionEvent>(OnDamage);
    }
}
