/*
 * Base class for a component that performs one named boss action, with settings of type T chosen
 * per boss phase. It listens for requests on EventOverride's node if set, otherwise on its own.
 * When a request's name matches, it claims the request and runs DoBossAction; subclasses call
 * FinishAction to report completion. A boss phase change cancels any action in progress, and a
 * cancelled action never reports completion.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Melbetix.Unity.Events;

public class BossPhaseAction<T> : Element
{
 [UnityEngine.SerializeField]
 private string _actionName;
 [SerializeField]
 protected List<T> _phaseSettings = new List<T>();
 private bool _canceled;
 private BossController _boss;
 public LocalEvents EventOverride;
 public string ActionName
 {
  get
  {
   return this._actionName;
  }
 }
 public bool DoingAction { get; private set; }
 public bool Canceled
 {
  get
  {
   return this._canceled;
  }
  set
  {
   // Only a change to true runs OnCancel and clears DoingAction; setting false just clears the
   // flag.
   if (this._canceled != value)
   {
    this._canceled = value;
    if (this._canceled)
    {
     this.OnCancel();
     this.DoingAction = false;
    }
   }
  }
 }
 public BossController Boss
 {
  get
  {
   if (this._boss == null)
   {
    // Looks up the nearest BossController above this transform once and caches it while it is
    // non-null.
    this._boss = HelperFunctions.FindComponentUpwards<BossController>(base.transform, false);
   }
   return this._boss;
  }
 }
 public T CurrentSettings
 {
  get
  {
   if (this._phaseSettings.Count > 0)
   {
    // The phase index is clamped to the list, so later phases reuse the last entry: with 2
    // settings, phase 4 reads index 1. An empty list yields default(T).
    return this._phaseSettings[Mathf.Clamp(this.Boss.CurrentPhase, 0, this._phaseSettings.Count - 1)];
   }
   else
   {
    return default(T);
   }
  }
 }
 protected virtual void OnBossPhaseChange(BossPhaseChangedEvent e)
 {
  this.Canceled = true;
 }
 protected virtual void OnBossDeathEvent(BossDeathEvent e)
 {
 }
 protected virtual void OnBossRequestActionEvent(BossRequestActionEvent e)
 {
  // Unity's overloaded equality makes this false for a destroyed component, so handlers left
  // registered on a destroyed object do nothing.
  if (this != null)
  {
   if (this.ActionName == e.ActionName)
   {
    e.MarkReceived();
    // A new request clears any earlier cancellation, so FinishAction can report this run.
    this.Canceled = false;
    this.DoingAction = true;
    this.DoBossAction();
   }
  }
 }
 protected virtual void DoBossAction()
 {
 }
 protected virtual void OnCancel()
 {
 }
 protected void FinishAction()
 {
  if (this != null)
  {
   this.DoingAction = false;
   // A cancelled action stays silent, so the boss does not advance because of it.
   if (!this.Canceled)
   {
    base.Events.SendEvent(new BossActionCompletedEvent(this.Boss, this.ActionName));
   }
  }
 }
 protected virtual void Start()
 {
  EventNode node = this.EventOverride != null ? this.EventOverride.Events : this.Events;
  node.RegisterEventHandler<BossPhaseChangedEvent>(new Action<BossPhaseChangedEvent>(this.OnBossPhaseChange));
  node.RegisterEventHandler<BossDeathEvent>(new Action<BossDeathEvent>(this.OnBossDeathEvent));
  node.RegisterEventHandler<BossRequestActionEvent>(new Action<BossRequestActionEvent>(this.OnBossRequestActionEvent));
 }
}
