/*
 * Base for components that turn trigger entries and collision starts into an event of type T.
 * Subclasses build the event from the other collider, and it is sent to that collider unless the
 * result is null.
 */
using UnityEngine;
using Melbetix.Events;

public abstract class EmitEventOnTrigger<T> : MonoBehaviour
{
 public abstract T GenerateEvent(Collider other);
 /// <summary>
 /// Subclasses can override this to change how or where the event is delivered.
 /// </summary>
 public virtual void SendGeneratedEvent(T eventObject, Component target)
 {
  target.SendExplicitEvent<T>(eventObject);
 }
 private void OnTriggerEnter(Collider other)
 {
  T generatedEvent = this.GenerateEvent(other);
  if (generatedEvent != null)
  {
   this.SendGeneratedEvent(generatedEvent, other);
  }
 }
 private void OnCollisionEnter(Collision collision)
 {
  T generatedEvent = this.GenerateEvent(collision.collider);
  if (generatedEvent != null)
  {
   this.SendGeneratedEvent(generatedEvent, collision.collider);
  }
 }
}
