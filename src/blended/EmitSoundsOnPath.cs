/*
 * Plays a moving, looping sound along a straight path from this transform along its local right
 * axis, for Length units. A repeated check runs Emit only when the emit interval has passed and
 * the main camera is in range. Each emission tweens an effect to the end of the path, then stops
 * it and returns it to a pool for reuse.
 */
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
  // Registers CheckRange with DelayedWork as repeated work, so the range test is not tied to
  // Update.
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
  if (Time.time > this.nextEmitTime)
  {
   // Compares squared distances to avoid a square root; the default range of 20 becomes 400.
   if ((main.transform.position - base.transform.position).sqrMagnitude < this.MaxRangeToEmitSound * this.MaxRangeToEmitSound)
   {
    this.Emit();
   }
  }
 }
 private void Emit()
 {
  if (this.Length <= Mathf.Epsilon || this.Speed <= Mathf.Epsilon)
  {
   Melbetix.Unity.Debug.DebugMelbetix.LogError("Invalid length/speed in PlaySoundsOnPath");
  }
  else
  {
   // Time to travel the path. Length 1 at Speed 1 gives 1 second; Length 10 at Speed 2 gives 5
   // seconds.
   float duration = this.Length / this.Speed;
   LoopingEffect loopingEffect = this.GetOrCreateLoopingEffect();
   loopingEffect.Play();
   GameObject go = loopingEffect.gameObject;
   Vector3 endPosition = base.transform.position + base.transform.right * this.Length;
   GoTweenConfig goTweenConfig = new GoTweenConfig();
   goTweenConfig.position(endPosition, false);
   goTweenConfig.onComplete(delegate(AbstractGoTween t)
   {
    this.PathComplete(go, loopingEffect);
   });
   Go.to(go.transform, duration, goTweenConfig);
   // The next emission may start EmitTime seconds after this one, even while this effect is still
   // moving.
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
  Vector3 from = base.transform.position;
  Vector3 to = from + base.transform.right * this.Length;
  Gizmos.color = Color.red;
  Gizmos.DrawLine(from, to);
 }
 /// <summary>
 /// Reuses the most recently returned effect when one is available. Otherwise it creates a new
 /// effect under this transform with StopSound as its end event.
 /// </summary>
 private LoopingEffect GetOrCreateLoopingEffect()
 {
  if (this.availableEffects.Count > 0)
  {
   LoopingEffect loopingEffect = this.availableEffects[this.availableEffects.Count - 1];
   this.availableEffects.RemoveAt(this.availableEffects.Count - 1);
   loopingEffect.gameObject.SetActive(true);
   // Reparenting and zeroing the local position puts a reused effect back at the start of the path
   // it was tweened away from.
   loopingEffect.transform.parent = base.transform;
   loopingEffect.transform.localPosition = Vector3.zero;
   return loopingEffect;
  }
  else
  {
   LoopingEffect loopingEffect = LoopingEffect.Create(this.StartSound, base.transform);
   loopingEffect.EndEvent = this.StopSound;
   return loopingEffect;
  }
 }
}
