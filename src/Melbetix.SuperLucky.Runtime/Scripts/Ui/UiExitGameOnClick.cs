/*
 * Button that asks the game configuration to exit, then runs the base click handling.
 */
using Melbetix.SuperLucky.Global;

namespace Melbetix.SuperLucky.Ui
{
    public class UiExitGameOnClick : UIButton
    {
        protected override void OnClick()
        {
            GameConfiguration.Instance.ExitGame();
            base.OnClick();
        }
    }
}
