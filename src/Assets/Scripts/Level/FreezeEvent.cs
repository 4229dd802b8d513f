using UnityEngine;
using Melbetix.Unity.Events;

// SIMPLE - Public event for freezing a target object for a set duration.
public class FreezeEvent : CoreEvent
{
  public GameObject Target { get; protected set; }

  public float FreezeDuration { get; protected set; }

  public FreezeEvent(GameObject target, float freezeDuration)
  {
    Target = target;
    FreezeDuration = freezeDuration;
  }

}
