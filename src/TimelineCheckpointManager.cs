/*
 * Carries the Resettable given to its constructor, readable but set only there.
 */
using UnityEngine;
using Melbetix.SuperLucky._Old.Checkpoint;

public class ResettableCheckpointEvent
{
    public ResettableCheckpointEvent(Resettable targetResettable)
    {
        TargetResettable = targetResettable;
    }

    public Resettable TargetResettable { get; private set; }
}
