/*
 * Each time this component is enabled, it sends the TriggerName shared trigger from this
 * GameObject after Delay, through HelperFunctions.DelayAction. The gizmo draws the output link.
 */
using Melbetix.SuperLucky.EditorHelpers;
using System;
using UnityEngine;

[AddComponentMenu("")]
[Obsolete("Use SharedTriggerable instead")]
public class SendTriggerOnEnable : Element
{
    [SharedTrigger(VisualLinkType.Trigger, true)]
    public string TriggerName;
    
    public float Delay;
    
    void OnEnable()
    {
        HelperFunctions.DelayAction(this, () => Melbetix.Unity.Events.SharedTrigger.Send(this, TriggerName, this.gameObject), Delay);
    }

    void OnDrawGizmos()
    {
        VisualLinkManager.DrawOutput(TriggerName, this, VisualLinkType.Trigger);
    }
}
