namespace Melbetix.SuperLucky.Gameplay.Motors.Player
{
    // The player's burrowing: things that collide with the burrowing player move to the burrow collision layer while
    // it is underground and back to the ordinary layer when it comes up (see CollidesWithBurrowingPlayerToo).
    public static class PlayerBurrowMotor
    {
        public const string BurrowCollisionLayer = "OnlyCollidesWithBurrow";
        public const string NonBurrowCollisionLayer = "Default";
    }
}
