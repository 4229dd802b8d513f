using UnityEngine;
using Melbetix.Unity.Events;

// SIMPLE - Sent to requrest that an animation trigger be called on the active character.
//   Used to make the player animate when they enter the starter platform
public class TriggerAnimationEvent : CoreEvent
{
  public string AnimTrigger { get; private set; }

  public TriggerAnimationEvent(string animTrigger)
  {
    AnimTrigger = animTrigger;
  }
}
