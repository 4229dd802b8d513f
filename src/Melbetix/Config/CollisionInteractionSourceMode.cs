// Which contacts a CollisionInteractionSource turns into interaction events: collisions, trigger overlaps, or both.
using System;

namespace Melbetix.Config
{
    [Flags]
    public enum CollisionInteractionSourceMode
    {
        UseCollision = 1,
        UseTrigger = 2,
        UseBoth = UseCollision | UseTrigger
    }
}
