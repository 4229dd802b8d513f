using UnityEngine;

// Something that can be aimed at a target by Targeting.Set (NPCs, player-controlled shooters).
public interface ITargetable
{
    /// <summary>
    /// Both properties have setters so Targeting.Set can assign them from outside.
    /// </summary>
    GameObject Target { get; set; }
    GameObject Source { get; set; }
}
