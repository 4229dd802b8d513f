namespace Melbetix.SuperLucky.Gameplay.Player
{
    // What the player is doing as a whole; each state may have its own motor.
    public enum PlayerControllerState
    {
        Default,
        Climbing,
        Burrowing,
        Gliding,
        OnWalkingWall,
        Perching,
        Rolling
    }

    // Older name of the controller states, kept for the files that still use it.
    public static class PlayerState
    {
        public const PlayerControllerState Move = PlayerControllerState.Default;
    }

    public enum PlayerMoveState
    {
        Grounded,
        InAir,
        Gone
    }

    public enum PlayerActionState
    {
        None,
        Stomping,
        TailSwiping
    }

    public enum PlayerJumpType
    {
        None,
        Normal,
        Single,
        HighJump,
        ForcedJump,
        Knockback,
        AirStunJump,
        PerchRecovery,
        PlatformBounce
    }
}
