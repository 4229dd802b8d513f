/*
 * A button that sends a BonusContentSelectedEvent through the application event node each time it
 * is clicked, after the base click handling.
 */
using Melbetix.SuperLucky.Global;
using static Melbetix.SuperLucky.UserManagement.TitleScreen;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UIFEShowBonusContentOnClick : UIButton
    {
        protected override void OnClick()
        {
            base.OnClick();

            ApplicationEvents.Node.SendExplicitEvent<BonusContentSelectedEvent>(new BonusContentSelectedEvent());
        }
    }
}
