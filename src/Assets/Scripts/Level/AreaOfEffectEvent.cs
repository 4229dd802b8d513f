using Melbetix.Unity.Events;
using UnityEngine;

/// <summary>
/// This event will attempt to kill enemies
/// </summary>
public class AreaOfEffectEvent : CoreEvent
{
  public Vector3 Origin { get; private set; }

  public AreaOfEffectEvent(Vector3 origin)
  {
    Origin = origin;
  }
}
