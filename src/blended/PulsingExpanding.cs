/*
 * Drives a hazard that pulses through warning, expand, hold and shrink by tweening its scale
 * relative to the scale captured in Start. Expand builds the lethal tween chain, plus a matching
 * indicator chain if WarningIndicator is set. Callbacks at each stage send PulseExpandEvent and
 * play sounds or effects. StopExpanding cancels both chains and shrinks back, and
 * CheckSafeFromCamera calls it when the camera is too close. LateUpdate copies the current scale
 * ratio onto the extra transforms in ToScale.
 */
using System;
using System.Collections.Generic;
using Melbetix.Unity.Audio;
using Melbetix.SuperLucky.Camera;
using UnityEngine;
using Melbetix;

public class PulseExpandEvent
{
 public PulseExpandEvent(PulsingExpanding expander, PulseExpandState state)
 {
  this.Expander = expander;
  this.State = state;
 }
 public PulsingExpanding Expander { get; private set; }
 public PulseExpandState State { get; private set; }
}

public class PulsingExpanding : Element
{
 /// <summary>
 /// Remembers a transform's original scale so it can be scaled by a ratio rather than set
 /// absolutely.
 /// </summary>
 private class ScaleTransform
 {
  public Vector3 BaseScale;
  public Transform ToScale;
  public ScaleTransform(Transform toScale)
  {
   this.ToScale = toScale;
   this.BaseScale = this.ToScale.localScale;
  }
  public void Scale(Vector3 newScale)
  {
   this.ToScale.localScale = Vector3.Scale(this.BaseScale, newScale);
  }
 }

 public string WarningSound;
 public string ExpandingSound;
 public string ExpandEffect;
 public float WarningDuration = 0.65f;
 public float ExpandDuration = 0.2f;
 public float ExpandHoldDuration = 1f;
 public float WarningScale = 1.5f;
 public float ExpandedScale = 5f;
 public float ShrinkDuration = 0.35f;
 public bool DisablesCloseToCamera = true;
 public float CloseToCameraDistance = 6f;
 public float ExpandCancelDuration = 3f;
 public KillPlayerOnHit DamageSource;
 public FlashColorController FlashColorIndicator;
 public Transform WarningIndicator;
 public GameObject WarningPFX;
 public List<Transform> ToScale = new List<Transform>();
 public Color WarningColor = Color.red;
 public Color DamageColor = Color.white;
 /// <summary>
 /// Private and not serialized, so the warning grow time is always 0.35 seconds.
 /// </summary>
 private float WarningExpandDuration = 0.35f;
 private Vector3 _baseScale;
 private NPCElement _npc;
 private AbstractGoTween _lethalTween;
 private AbstractGoTween _indicatorTween;
 private List<PulsingExpanding.ScaleTransform> _scaleTransforms = new List<PulsingExpanding.ScaleTransform>();
 /// <summary>
 /// Holds the frame number of the last StopExpanding, so it runs at most once per frame.
 /// </summary>
 private int _waiting;
 private int _lastStop;
 public bool DoingSequence { get; private set; }
 private GoTween CreateScaleTween(float duration, float scale, Transform target = null)
 {
  if (target == null)
  {
   target = base.transform;
  }
  GoTweenConfig goTweenConfig = new GoTweenConfig();
  // The target scale is this object's base scale times the factor, even when another transform,
  // such as WarningIndicator, is being tweened.
  goTweenConfig.scale(this._baseScale * scale, false);
  goTweenConfig.setEaseType(GoEaseType.SineInOut);
  return new GoTween(target, duration, goTweenConfig, null);
 }
 private void OnWarn(AbstractGoTween tween)
 {
  base.Events.SendEvent(new PulseExpandEvent(this, PulseExpandState.Warning));
  // Because && short-circuits, the camera check runs only while the object is active. It runs
  // before the sound check, so a close camera stops the sequence even when no sound is set.
  if (base.gameObject.activeInHierarchy && this.CheckSafeFromCamera() && !string.IsNullOrEmpty(this.WarningSound))
  {
   // Sound and particles need either no NPC above this object or an NPC within its visual
   // simulation range.
   if (this._npc == null || this._npc.InVisualSimulationRange)
   {
    MelbetixAudio.PostEventAttached(this.WarningSound, base.transform, null);
    if (this.WarningPFX != null)
    {
     this.WarningPFX.SetActive(true);
    }
   }
  }
 }
 private void OnExpand(AbstractGoTween tween)
 {
  if (this.FlashColorIndicator != null)
  {
   this.FlashColorIndicator.FlashColor(this.DamageColor);
  }
  base.Events.SendEvent(new PulseExpandEvent(this, PulseExpandState.Expanding));
  if (base.gameObject.activeInHierarchy && this.CheckSafeFromCamera() && !string.IsNullOrEmpty(this.ExpandingSound))
  {
   if (this._npc == null || this._npc.InVisualSimulationRange)
   {
    MelbetixAudio.PostEventAttached(this.ExpandingSound, base.transform, null);
    EffectUtil.PlayEffect(this, this.ExpandEffect, false, false);
   }
  }
  if (this.WarningPFX != null)
  {
   this.WarningPFX.SetActive(false);
  }
 }
 private void OnShrink(AbstractGoTween tween)
 {
  base.Events.SendEvent(new PulseExpandEvent(this, PulseExpandState.Shrinking));
  if (this.WarningPFX != null)
  {
   this.WarningPFX.SetActive(false);
  }
 }
 /// <summary>
 /// A flash plays only if a sequence was running. Both chains are removed and replaced by short
 /// shrink chains back to base scale, a Shrunk event is sent, and damage is switched off.
 /// </summary>
 public void StopExpanding(float duration = -1f)
 {
  if (Time.frameCount != this._lastStop)
  {
   if (this.FlashColorIndicator != null && this.DoingSequence)
   {
    this.FlashColorIndicator.FlashColor(this.WarningColor, FlashColorType.InstantOnSineOff);
   }
   this._lastStop = Time.frameCount;
   this.DoingSequence = false;
   if (this._lethalTween != null)
   {
    this._lethalTween.pause();
   }
   Go.removeTween(this._lethalTween);
   if (this._indicatorTween != null)
   {
    this._indicatorTween.pause();
   }
   Go.removeTween(this._indicatorTween);
   GoTweenChain goTweenChain = new GoTweenChain();
   GoTween shrinkTween = this.CreateScaleTween(this.ShrinkDuration, 1f, null);
   goTweenChain.append(shrinkTween);
   this._lethalTween = goTweenChain;
   goTweenChain.play();
   if (this.WarningIndicator != null)
   {
    GoTweenChain indicatorChain = new GoTweenChain();
    indicatorChain.append(this.CreateScaleTween(this.ShrinkDuration, 1f, this.WarningIndicator));
    this._indicatorTween = indicatorChain;
    indicatorChain.play();
   }
   base.Events.SendEvent(new PulseExpandEvent(this, PulseExpandState.Shrunk));
   if (this.DamageSource != null)
   {
    this.DamageSource.enabled = false;
   }
   if (this.WarningPFX != null)
   {
    this.WarningPFX.SetActive(false);
   }
  }
 }
 private bool CheckSafeFromCamera()
 {
  if (!this.DisablesCloseToCamera)
  {
   return true;
  }
  else
  {
   if (CameraMotor.Instance != null)
   {
    // With the default distance of 6, anything within a squared distance of 36 counts as too
    // close.
    if ((CameraMotor.Instance.CameraTransform.position - base.transform.position).sqrMagnitude < this.CloseToCameraDistance * this.CloseToCameraDistance)
    {
     this.StopExpanding(-1f);
     return false;
    }
   }
   return true;
  }
 }
 private void LateUpdate()
 {
  // Ratio of the current scale to the base scale. If the base is (2,2,2) and the scale is now
  // (10,10,10), the ratio is 5, and each ToScale transform becomes five times its own original
  // scale.
  Vector3 newScale = Vector3.Scale(base.transform.localScale, new Vector3(1f / this._baseScale.x, 1f / this._baseScale.y, 1f / this._baseScale.z));
  for (int i = 0; i < this._scaleTransforms.Count; i++)
  {
   this._scaleTransforms[i].Scale(newScale);
  }
 }
 private void OnTweenComplete(AbstractGoTween tween)
 {
  this.DoingSequence = false;
  if (this.DamageSource != null)
  {
   this.DamageSource.enabled = false;
  }
  base.Events.SendEvent(new PulseExpandEvent(this, PulseExpandState.Shrunk));
 }
 /// <summary>
 /// Damage is on for the whole sequence, warning included. With default durations, the chain takes
 /// 0.35 + 0.65 + 0.2 + 1 + 0.35 = 2.55 seconds before OnTweenComplete.
 /// </summary>
 public void Expand()
 {
  this.DoingSequence = true;
  if (this.DamageSource != null)
  {
   this.DamageSource.enabled = true;
  }
  GoTweenChain goTweenChain = new GoTweenChain();
  GoTween warningTween = this.CreateScaleTween(this.WarningExpandDuration, this.WarningScale, null);
  warningTween.setonIterationStartHandler(new Action<AbstractGoTween>(this.OnWarn));
  goTweenChain.append(warningTween);
  goTweenChain.appendDelay(this.WarningDuration);
  GoTween expandTween = this.CreateScaleTween(this.ExpandDuration, this.ExpandedScale, null);
  expandTween.setonIterationStartHandler(new Action<AbstractGoTween>(this.OnExpand));
  goTweenChain.append(expandTween);
  goTweenChain.appendDelay(this.ExpandHoldDuration);
  GoTween shrinkTween = this.CreateScaleTween(this.ShrinkDuration, 1f, null);
  shrinkTween.setonIterationStartHandler(new Action<AbstractGoTween>(this.OnShrink));
  goTweenChain.append(shrinkTween);
  goTweenChain.setOnCompleteHandler(new Action<AbstractGoTween>(this.OnTweenComplete));
  goTweenChain.play();
  this._lethalTween = goTweenChain;
  if (this.FlashColorIndicator != null)
  {
   this.FlashColorIndicator.FlashColor(this.WarningColor, FlashColorType.FadeOn);
  }
  if (this.WarningIndicator != null)
  {
   GoTweenChain indicatorChain = new GoTweenChain();
   GoTween indicatorExpandTween = this.CreateScaleTween(this.WarningExpandDuration, this.ExpandedScale, this.WarningIndicator);
   GoTween indicatorShrinkTween = this.CreateScaleTween(this.ShrinkDuration, 1f, this.WarningIndicator);
   indicatorChain.append(indicatorExpandTween);
   // The delay makes the indicator start shrinking together with the lethal chain: 0.35 + 1.85 +
   // 0.35 also totals 2.55 seconds.
   indicatorChain.appendDelay(this.WarningDuration + this.ExpandDuration + this.ExpandHoldDuration);
   indicatorChain.append(indicatorShrinkTween);
   indicatorChain.play();
   this._indicatorTween = indicatorChain;
  }
 }
 /// <summary>
 /// Only the lethal chain is stopped here; the indicator chain is left running.
 /// </summary>
 private void OnDisable()
 {
  this.DoingSequence = false;
  if (this._lethalTween != null)
  {
   this._lethalTween.pause();
   Go.removeTween(this._lethalTween);
  }
 }
 private void Start()
 {
  this._npc = HelperFunctions.FindComponentUpwards<NPCElement>(this, false);
  // Must run before Expand or LateUpdate, because both scale relative to this captured base.
  this._baseScale = base.transform.localScale;
  for (int i = 0; i < this.ToScale.Count; i++)
  {
   this._scaleTransforms.Add(new PulsingExpanding.ScaleTransform(this.ToScale[i]));
  }
 }
}
