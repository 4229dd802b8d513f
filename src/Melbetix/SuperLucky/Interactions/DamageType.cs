// What dealt damage (one bit each, for damage masks) and how something died.
using System;

namespace Melbetix.SuperLucky.Interactions
{
    [Flags]
    public enum DamageType
    {
        None = 0,
        Default = 1 << 0,
        Body = 1 << 1,
        TailSwiped = 1 << 2,
        Bonked = 1 << 3,
        BouncedOn = 1 << 4,
        Squished = 1 << 5,
        Kicked = 1 << 6,
        Thrown = 1 << 7,
        Projectile = 1 << 8,
        Burrow = 1 << 9,
        Burrowed = 1 << 10,
        BurrowedJump = 1 << 11,
        NPCSquish = 1 << 12
    }

    public enum DeathType
    {
        None,
        Damage,
        Fall,
        Kicked,
        Squished,
        Swiped,
        Self
    }
}
