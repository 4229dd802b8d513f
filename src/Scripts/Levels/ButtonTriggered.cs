/*
 * Moves a button down when the player touches it, and when the press tween ends it fires a shared
 * trigger, the Notify callback and an effect. Non-latching buttons rise again after a pause and
 * accept another press after RetriggerDelay. Latching buttons stay down and never retrigger.
 */
using Melbetix.SuperLucky.EditorHelpers;
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Events;
using System;

public class ButtonTriggered : TriggerOnPlayerCollision
{
    /// <summary>
    /// a notifier for other scripts on the same object
    /// </summary>
    public Action Notify;

    /// <summary>
    /// Name sent through SharedTrigger when a press completes; the editor gizmo also draws it as an
    /// output link.
    /// </summary>
    [SharedTrigger(VisualLinkType.Trigger, true)]
    public string SharedTriggerName;

    public bool RemainsPressed;

    public float RetriggerDelay = 1;
    public float PressAmount = 0.25f;

    public string TriggerEffect;

    public Transform ToMove;

    private Vector3 _downPos;
    private Vector3 _upPos;

    /// <summary>
    /// Earliest Time.time at which another press is accepted; float.MaxValue locks the button
    /// permanently.
    /// </summary>
    private float _retriggerTime;

    #region private methods

    void Start()
    {
        _retriggerTime = 0;

        if (ToMove == null)
        {
            ToMove = transform;
        }

        // The pressed position is PressAmount below the starting world position. Both positions
        // are fixed here, so moving the object later does not update them.
        _downPos = new Vector3(ToMove.position.x, ToMove.position.y - PressAmount, ToMove.position.z);
        _upPos = ToMove.position;
    }

    /// <summary>
    /// Runs at the end of the downward tween, before any retract, so listeners fire when the button
    /// bottoms out.
    /// </summary>
    private void OnTweenComplete(AbstractGoTween tween)
    {
        Melbetix.Unity.Events.SharedTrigger.Send(this, SharedTriggerName, gameObject);

        if (Notify != null)
            Notify();

        EffectUtil.PlayEffect(this, TriggerEffect);
    }

    protected override void OnPlayerEnter(PlayerController player)
    {
        if (Time.time < _retriggerTime)
            return;

        if (RemainsPressed)
        {
            _retriggerTime = float.MaxValue;
        }
        else
        {
            // Example: with RetriggerDelay 1 and a press at t=10, entries are ignored until t=11.
            // A full press-and-retract takes 0.15 + 0.35 + 0.15 = 0.65 seconds.
            _retriggerTime = Time.time + RetriggerDelay;
        }

        var config = new GoTweenConfig()
            .position(_downPos).setEaseType(GoEaseType.QuadOut)
            .onComplete(OnTweenComplete);

        var tween = new GoTween(ToMove, .15f, config);

        var chain = new GoTweenChain();
        chain.autoRemoveOnComplete = true;
        chain.append(tween);

        if (!RemainsPressed)
        {
            var retractConfig = new GoTweenConfig()
                .position(_upPos);

            var retractTween = new GoTween(ToMove, .15f, retractConfig);

            chain.appendDelay(.35f).append(retractTween);
        }
        chain.playForward();
    }


    protected virtual void OnDrawGizmos()
    {
        VisualLinkManager.DrawOutputTrigger(SharedTriggerName, this);
    }

    #endregion
}
