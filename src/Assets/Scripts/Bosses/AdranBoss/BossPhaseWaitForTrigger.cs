/*
 * Holds a boss phase open until a named shared trigger fires. DoBossAction only arms a flag, and
 * the listener registered in Start finishes the action after sending GlobalEventOnComplete as a
 * global string event.
 */
using UnityEngine;

using Melbetix.Unity;
using Melbetix.Unity.Events;

using Melbetix.SuperLucky.EditorHelpers;

public class BossPhaseWaitForTriggerSettings
{
}

public class BossPhaseWaitForTrigger : BossPhaseAction<BossPhaseWaitForTriggerSettings>
{
    [SharedTrigger(VisualLinkType.Trigger, false)]
    public string TriggerName;
    public string GlobalEventOnComplete;

    bool _waitingForTrigger = false;
    
    void OnSharedTrigger()
    {
        // Triggers that arrive while unarmed are ignored, whether before the phase starts or after
        // a cancel. Disarming first means a repeated trigger finishes the action only once.
        if (_waitingForTrigger == true)
        {
            _waitingForTrigger = false;
            GlobalEvents.Node.SendStringEvent(GlobalEventOnComplete);
            FinishAction();
        }
    }

    protected override void Start()
    {
        base.Start();

        SharedTrigger.Listen(this, OnSharedTrigger, TriggerName);
    }

    protected override void DoBossAction()
    {
        _waitingForTrigger = true;
        
    }

    protected override void OnCancel()
    {
        _waitingForTrigger = false;
    }
}
