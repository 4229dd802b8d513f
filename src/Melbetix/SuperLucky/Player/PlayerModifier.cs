/*
 * Gives an Element lazy access to the PlayerController found by searching upward from it, caching
 * the result; a null result is not cached, so later reads search again.
 */
using Melbetix.SuperLucky.Gameplay.Player;

namespace Melbetix.SuperLucky.Player
{
    public class PlayerModifier : Element
    {
        private PlayerController _player;

        public PlayerController Player
        {
            get
            {
                if (_player == null)
                {
                    _player = HelperFunctions.FindComponentUpwards<PlayerController>(this, true);
                }

                return _player;
            }
        }
        
    }
}
