namespace Melbetix.SuperLucky.Gameplay.MineCartSystem
{
    // Sent to what a mine cart runs over on its track; IsMineCartStomp when the cart lands on it.
    public class MineCartTrackEvent
    {
        public bool IsMineCartStomp { get; private set; }

        public MineCartTrackEvent(bool isMineCartStomp)
        {
            IsMineCartStomp = isMineCartStomp;
        }
    }
}
