/*
 * Binds a menu toggle to the global fullscreen graphics setting. The toggle reads true only when
 * the setting is FullScreen.On, and each change writes On or Off back.
 */
using Melbetix.Unity.Utility;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UIButtonToggleFullscreen : UIButtonToggle
    {
        [SerializeField]
        private UIList _menuOptionsList;

        protected override void UpdateToggleStateFromPersistence()
        {
            _toggleState = GraphicsSettings.Instance.FullScreenSetting == GraphicsSettings.FullScreen.On;
        }

        protected override void ChangePersistentSettings(bool value)
        {
            GraphicsSettings.Instance.FullScreenSetting = value ? GraphicsSettings.FullScreen.On : GraphicsSettings.FullScreen.Off;
        }
    }
}
