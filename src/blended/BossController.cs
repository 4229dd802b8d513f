using System;
using System.Collections.Generic;
using UnityEngine;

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
  public float DelayAfterCompleted = 1f;
 }

 [Serializable]
 public class BossPhase
 {
  public float PhaseStartDelay;
  public List<BossController.PhaseAction> Actions = new List<BossController.PhaseAction>();
  public bool MoveToNextPhaseWhenActionsAreCompleted = true;
 }

 // Fields
 [SerializeField]
 private List<BossController.BossPhase> _phases = new List<BossController.BossPhase>();
 private int _pendingActionIndex = 0;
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
  this._pendingActionIndex = -1;
 }

 private void OnEnable()
 {
  HelperFunctions.DelayAction(this, new System.Action(this.NextAction), this._phases[0].PhaseStartDelay);
 }

 public void Die()
 {
  bool isDead = this.IsDead;
  if (!isDead)
  {
   this.IsDead = true;
   base.Events.SendEvent(new BossDeathEvent(this));
  }
 }

 public void DoStandaloneAction(string actionName)
 {
  BossRequestActionEvent bossRequestActionEvent = new BossRequestActionEvent(this, actionName);
  base.Events.SendEvent(bossRequestActionEvent);
  bool flag = !bossRequestActionEvent.Received && bossRequestActionEvent.ActionName != "nothing";
  if (flag)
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
  bool flag = pendingAction != null && this._pendingActionIndex < bossPhase.Actions.Count;
  if (flag)
  {
   BossRequestActionEvent bossRequestActionEvent = new BossRequestActionEvent(this, pendingAction.ActionName);
   base.Events.SendEvent(bossRequestActionEvent);
   bool flag2 = !bossRequestActionEvent.Received;
   if (flag2)
   {
    bool flag3 = bossRequestActionEvent.ActionName != "nothing";
    if (flag3)
    {
     Melbetix.Unity.Debug.DebugMelbetix.LogError("Action not handled:" + bossRequestActionEvent.ActionName);
    }
    base.Events.SendEvent(new BossActionCompletedEvent(this, pendingAction.ActionName));
   }
  }
  else
  {
   bool moveToNextPhaseWhenActionsAreCompleted = bossPhase.MoveToNextPhaseWhenActionsAreCompleted;
   if (moveToNextPhaseWhenActionsAreCompleted)
   {
    this.NextPhase();
   }
   else if (bossPhase.Actions.Count > 0)
   {
    this._pendingActionIndex = -1;
    this.NextAction();
   }
  }
 }

 private BossController.BossPhase CurrentPhaseInfo()
 {
  bool flag = this.CurrentPhase >= 0 && this.CurrentPhase < this.MaxPhases;
  BossController.BossPhase result;
  if (flag)
  {
   result = this._phases[this.CurrentPhase];
  }
  else
  {
   result = null;
  }
  return result;
 }

 private BossController.PhaseAction GetPendingAction()
 {
  BossController.BossPhase bossPhase = this.CurrentPhaseInfo();
  bool flag = bossPhase != null && this._pendingActionIndex >= 0 && this._pendingActionIndex < bossPhase.Actions.Count;
  BossController.PhaseAction result;
  if (flag)
  {
   result = bossPhase.Actions[this._pendingActionIndex];
  }
  else
  {
   result = null;
  }
  return result;
 }

 public bool NextPhase()
 {
  bool flag = this.CurrentPhase < this.MaxPhases - 1;
  bool result;
  if (flag)
  {
   base.StopAllCoroutines();
   this.CurrentPhase++;
   this._pendingActionIndex = -1;
   this._pendingActionCompleted = false;
   BossPhaseChangedEvent bossPhaseChangedEvent = new BossPhaseChangedEvent(this);
   base.Events.SendEvent(bossPhaseChangedEvent);
   Melbetix.Unity.Events.GlobalEvents.Node.SendEvent(bossPhaseChangedEvent);
   BossController.BossPhase bossPhase = this.CurrentPhaseInfo();
   bool flag2 = bossPhase.PhaseStartDelay > 0f;
   if (flag2)
   {
    HelperFunctions.DelayAction(this, new System.Action(this.NextAction), bossPhase.PhaseStartDelay);
   }
   else
   {
    this.NextAction();
   }
   result = true;
  }
  else
  {
   AllBossPhasesCompleteEvent allBossPhasesCompleteEvent = new AllBossPhasesCompleteEvent(this);
   base.Events.SendEvent(allBossPhasesCompleteEvent);
   Melbetix.Unity.Events.GlobalEvents.Node.SendEvent(allBossPhasesCompleteEvent);
   result = false;
  }
  return result;
 }

 private void OnBossActionCompletedEvent(BossActionCompletedEvent e)
 {
  bool flag = !this._pendingActionCompleted;
  if (flag)
  {
   BossController.PhaseAction pendingAction = this.GetPendingAction();
   bool flag2 = pendingAction != null && pendingAction.ActionName == e.ActionName;
   if (flag2)
   {
    this._pendingActionCompleted = true;
    HelperFunctions.DelayAction(this, new System.Action(this.NextAction), pendingAction.DelayAfterCompleted);
   }
  }
 }
}
