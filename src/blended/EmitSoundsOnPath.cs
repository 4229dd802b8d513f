using Melbetix;
using System.Collections.Generic;
using UnityEngine;

public class EmitSoundsOnPath : MonoBehaviour
{
 public float Length = 1f;
 public float Speed = 1f;
 public float EmitTime = 5f;
 public float MaxRangeToEmitSound = 20f;
 public string StartSound;
 public string StopSound;
 private float nextEmitTime;
 private List<LoopingEffect> availableEffects = new List<LoopingEffect>();
 private void Start()
 {
  DelayedWork.AddRepeated(new DelayedWorkAction(this, new System.Action(this.CheckRange), null), 8);
  this.nextEmitTime = Time.time;
 }
 private void CheckRange()
 {
  Camera main = Camera.main;
  if (main == null)
  {
   return;
  }
  bool flag = Time.time > this.nextEmitTime;
  if (flag)
  {
   bool flag2 = (main.transform.position - base.transform.position).sqrMagnitude < this.MaxRangeToEmitSound * this.MaxRangeToEmitSound;
   if (flag2)
   {
    this.Emit();
   }
  }
 }
 private void Emit()
 {
  bool flag = this.Length <= Mathf.Epsilon || this.Speed <= Mathf.Epsilon;
  if (flag)
  {
   Melbetix.Unity.Debug.DebugMelbetix.LogError("Invalid length/speed in PlaySoundsOnPath");
  }
  else
  {
   float duration = this.Length / this.Speed;
   LoopingEffect orCreateLoopingEffect = this.GetOrCreateLoopingEffect();
   orCreateLoopingEffect.Play();
   GameObject go = orCreateLoopingEffect.gameObject;
   Vector3 localPosition = base.transform.position + base.transform.right * this.Length;
   GoTweenConfig goTweenConfig = new GoTweenConfig();
   goTweenConfig.position(localPosition, false);
   goTweenConfig.onComplete(delegate(AbstractGoTween t)
   {
    this.PathComplete(go, orCreateLoopingEffect);
   });
   Go.to(go.transform, duration, goTweenConfig);
   this.nextEmitTime = Time.time + this.EmitTime;
  }
 }
 private void PathComplete(GameObject go, LoopingEffect loopingEffect)
 {
  loopingEffect.Stop(0f);
  loopingEffect.gameObject.SetActive(false);
  this.availableEffects.Add(loopingEffect);
 }
 protected virtual void OnDrawGizmos()
 {
  Vector3 localPosition = base.transform.position;
  Vector3 to = localPosition + base.transform.right * this.Length;
  Gizmos.color = Color.red;
  Gizmos.DrawLine(localPosition, to);
 }
 private LoopingEffect GetOrCreateLoopingEffect()
 {
  bool flag = this.availableEffects.Count > 0;
  LoopingEffect result;
  if (flag)
  {
   LoopingEffect loopingEffect = this.availableEffects[this.availableEffects.Count - 1];
   this.availableEffects.RemoveAt(this.availableEffects.Count - 1);
   loopingEffect.gameObject.SetActive(true);
   loopingEffect.transform.parent = base.transform;
   loopingEffect.transform.localPosition = Vector3.zero;
   result = loopingEffect;
  }
  else
  {
   LoopingEffect loopingEffect2 = LoopingEffect.Create(this.StartSound, base.transform);
   loopingEffect2.EndEvent = this.StopSound;
   result = loopingEffect2;
  }
  return result;
 }
}
