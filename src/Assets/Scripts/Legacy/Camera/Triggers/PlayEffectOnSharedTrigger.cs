/*
 * From Start, listens for the shared trigger named by EffectTrigger and plays the effect named by
 * EffectToPlay through EffectUtil each time it fires. The gizmo draws the trigger's input link in
 * the editor.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Audio;
using System;
using UnityEngine;

[AddComponentMenu("")]
[Obsolete("Use SharedTriggerable instead")]
public class PlayEffectOnSharedTrigger : Element
{

    [SharedTrigger(VisualLinkType.Trigger)]
    public string EffectTrigger;
    public string EffectToPlay;

    void OnTrigger()
    {
        EffectUtil.PlayEffect(this, EffectToPlay);
    }

    void Start()
    {
        Melbetix.Unity.Events.SharedTrigger.Listen(this, OnTrigger, EffectTrigger);
    }

    void OnDrawGizmos()
    {
        VisualLinkManager.DrawInput(EffectTrigger, this, VisualLinkType.Trigger);
    }
}
