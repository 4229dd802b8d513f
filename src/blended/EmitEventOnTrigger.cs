using UnityEngine;
using Melbetix.Events;

public abstract class EmitEventOnTrigger<T> : MonoBehaviour
{
 public abstract T GenerateEvent(Collider other);
 public virtual void SendGeneratedEvent(T eventObject, Component target)
 {
  target.SendExplicitEvent<T>(eventObject);
 }
 private void OnTriggerEnter(Collider other)
 {
  T t = this.GenerateEvent(other);
  if (t != null)
  {
   this.SendGeneratedEvent(t, other);
  }
 }
 private void OnCollisionEnter(Collision collision)
 {
  T t = this.GenerateEvent(collision.collider);
  if (t != null)
  {
   this.SendGeneratedEvent(t, collision.collider);
  }
 }
}
