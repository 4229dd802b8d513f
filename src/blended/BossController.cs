/*
 * Runs a boss as a list of phases, each a timed sequence of named actions that other components
 * carry out. NextAction sends a BossRequestActionEvent for the pending action. A handler claims it
 * with MarkReceived and later reports a BossActionCompletedEvent. OnBossActionCompletedEvent then
 * waits that action's DelayAfterCompleted and calls NextAction again. After the last action,
 * NextPhase either advances CurrentPhase or reports that every phase is done. The state shared
 * along this path is CurrentPhase, _pendingActionIndex and _pendingActionCompleted, and NextPhase
 * resets the last two.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// NewPhase is read from the boss when the event is built, so an event sent from NextPhase carries
/// the index after the increment.
/// </summary>
public class BossPhaseChangedEvent
{
 public BossPhaseChangedEvent(BossController boss)
 {
  this.Boss = boss;
  this.NewPhase = boss.CurrentPhase;
 }
 public BossController Boss { get; private set; }
 public int NewPhase { get; private set; }
}

public class BossDeathEvent
{
 public BossDeathEvent(BossController boss)
 {
  this.Boss = boss;
 }
 public BossController Boss { get; private set; }
}

public class AllBossPhasesCompleteEvent
{
 public AllBossPhasesCompleteEvent(BossController boss)
 {
  this.Boss = boss;
 }
 public BossController Boss { get; private set; }
}

/// <summary>
/// The sender reads Received right after SendEvent to tell whether any handler claimed the action.
/// Received starts false and can only be set to true.
/// </summary>
public class BossRequestActionEvent
{
 public BossRequestActionEvent(BossController boss, string actionName)
 {
  this.Boss = boss;
  this.ActionName = actionName;
 }
 public BossController Boss { get; private set; }
 public string ActionName { get; private set; }
 public bool Received { get; private set; }
 public void MarkReceived()
 {
  this.Received = true;
 }
}

public class BossActionCompletedEvent
{
 public BossActionCompletedEvent(BossController boss, string actionName)
 {
  this.Boss = boss;
  this.ActionName = actionName;
 }
 public BossController Boss { get; private set; }
 public string ActionName { get; private set; }
}

public class BossController : Element
{
 [Serializable]
 public class PhaseAction
 {
  public string ActionName;
  /// <summary>
  /// Passed as the delay to HelperFunctions.DelayAction once this action reports completion, before
  /// the next action is requested.
  /// </summary>
  public float DelayAfterCompleted = 1f;
 }

 [Serializable]
 public class BossPhase
 {
  public float PhaseStartDelay;
  public List<BossController.PhaseAction> Actions = new List<BossController.PhaseAction>();
  /// <summary>
  /// When false, the phase repeats its actions from the first one instead of advancing.
  /// </summary>
  public bool MoveToNextPhaseWhenActionsAreCompleted = true;
 }

 // Fields
 [SerializeField]
 private List<BossController.BossPhase> _phases = new List<BossController.BossPhase>();
 /// <summary>
 /// A value of -1 means no action has started yet. NextAction increments before reading, so the
 /// first request uses index 0.
 /// </summary>
 private int _pendingActionIndex = 0;
 /// <summary>
 /// Set once the pending action's completion has been accepted, so a repeated completion event
 /// cannot schedule NextAction twice.
 /// </summary>
 private bool _pendingActionCompleted;

 // Properties
 public int MaxPhases
 {
  get
  {
   return this._phases.Count;
  }
 }
 public int CurrentPhase { get; private set; }
 public bool IsDead { get; private set; }

 // Methods
 private void Start()
 {
  base.Events.RegisterEventHandler<BossActionCompletedEvent>(new System.Action<BossActionCompletedEvent>(this.OnBossActionCompletedEvent));
  // Reset here so the first NextAction in the phase targets action 0.
  this._pendingActionIndex = -1;
 }

 private void OnEnable()
 {
  // Uses the first phase's start delay, so the list must hold at least one phase.
  HelperFunctions.DelayAction(this, new System.Action(this.NextAction), this._phases[0].PhaseStartDelay);
 }

 public void Die()
 {
  if (!this.IsDead)
  {
   this.IsDead = true;
   base.Events.SendEvent(new BossDeathEvent(this));
  }
 }

 public void DoStandaloneAction(string actionName)
 {
  BossRequestActionEvent bossRequestActionEvent = new BossRequestActionEvent(this, actionName);
  base.Events.SendEvent(bossRequestActionEvent);
  // "nothing" may go unhandled without logging an error.
  if (!bossRequestActionEvent.Received && bossRequestActionEvent.ActionName != "nothing")
  {
   Melbetix.Unity.Debug.DebugMelbetix.LogError("Standalone action not handled:" + bossRequestActionEvent.ActionName);
  }
 }

 private void NextAction()
 {
  this._pendingActionIndex++;
  this._pendingActionCompleted = false;
  BossController.BossPhase bossPhase = this.CurrentPhaseInfo();
  BossController.PhaseAction pendingAction = this.GetPendingAction();
  if (pendingAction != null && this._pendingActionIndex < bossPhase.Actions.Count)
  {
   BossRequestActionEvent bossRequestActionEvent = new BossRequestActionEvent(this, pendingAction.ActionName);
   base.Events.SendEvent(bossRequestActionEvent);
   if (!bossRequestActionEvent.Received)
   {
    if (bossRequestActionEvent.ActionName != "nothing")
    {
     Melbetix.Unity.Debug.DebugMelbetix.LogError("Action not handled:" + bossRequestActionEvent.ActionName);
    }
    // An unclaimed action is marked complete straight away, so the sequence still moves on after
    // its DelayAfterCompleted instead of stalling.
    base.Events.SendEvent(new BossActionCompletedEvent(this, pendingAction.ActionName));
   }
  }
  else
  {
   // Reached once the index passes the last action, or when the phase has no actions.
   if (bossPhase.MoveToNextPhaseWhenActionsAreCompleted)
   {
    this.NextPhase();
   }
   else if (bossPhase.Actions.Count > 0)
   {
    // For a looping phase the index goes back to -1 and the recursion restarts at action 0. The
    // Count check keeps an empty looping phase from recursing forever; that phase simply stops
    // issuing actions.
    this._pendingActionIndex = -1;
    this.NextAction();
   }
  }
 }

 private BossController.BossPhase CurrentPhaseInfo()
 {
  if (this.CurrentPhase >= 0 && this.CurrentPhase < this.MaxPhases)
  {
   return this._phases[this.CurrentPhase];
  }
  else
  {
   return null;
  }
 }

 private BossController.PhaseAction GetPendingAction()
 {
  BossController.BossPhase bossPhase = this.CurrentPhaseInfo();
  if (bossPhase != null && this._pendingActionIndex >= 0 && this._pendingActionIndex < bossPhase.Actions.Count)
  {
   return bossPhase.Actions[this._pendingActionIndex];
  }
  else
  {
   return null;
  }
 }

 /// <summary>
 /// Returns true if it advanced. With 3 phases and CurrentPhase 1, it moves to 2 and returns true.
 /// At 2, the check 2 &lt; 2 fails, CurrentPhase stays 2, and AllBossPhasesCompleteEvent is sent
 /// instead.
 /// </summary>
 public bool NextPhase()
 {
  if (this.CurrentPhase < this.MaxPhases - 1)
  {
   base.StopAllCoroutines();
   this.CurrentPhase++;
   this._pendingActionIndex = -1;
   this._pendingActionCompleted = false;
   BossPhaseChangedEvent bossPhaseChangedEvent = new BossPhaseChangedEvent(this);
   base.Events.SendEvent(bossPhaseChangedEvent);
   // Sent on the boss's own node and on the global node, so listeners outside the boss can react
   // too.
   Melbetix.Unity.Events.GlobalEvents.Node.SendEvent(bossPhaseChangedEvent);
   BossController.BossPhase bossPhase = this.CurrentPhaseInfo();
   if (bossPhase.PhaseStartDelay > 0f)
   {
    HelperFunctions.DelayAction(this, new System.Action(this.NextAction), bossPhase.PhaseStartDelay);
   }
   else
   {
    this.NextAction();
   }
   return true;
  }
  else
  {
   AllBossPhasesCompleteEvent allBossPhasesCompleteEvent = new AllBossPhasesCompleteEvent(this);
   base.Events.SendEvent(allBossPhasesCompleteEvent);
   Melbetix.Unity.Events.GlobalEvents.Node.SendEvent(allBossPhasesCompleteEvent);
   return false;
  }
 }

 /// <summary>
 /// Completions are accepted only when their name matches the pending action, so a late report from
 /// an earlier action is ignored.
 /// </summary>
 private void OnBossActionCompletedEvent(BossActionCompletedEvent e)
 {
  if (!this._pendingActionCompleted)
  {
   BossController.PhaseAction pendingAction = this.GetPendingAction();
   if (pendingAction != null && pendingAction.ActionName == e.ActionName)
   {
    this._pendingActionCompleted = true;
    HelperFunctions.DelayAction(this, new System.Action(this.NextAction), pendingAction.DelayAfterCompleted);
   }
  }
 }
}
