/*
 * Binds a menu toggle to the persisted horizontal camera inversion flag. The flag is read into the
 * toggle on enable, and every change is written back.
 */
using Melbetix.SuperLucky.Records;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UIButtonToggleInvertHorizontalCameraInput : UIButtonToggle
    {
        protected override void UpdateToggleStateFromPersistence()
        {
            _toggleState = PersistentSettings.Instance.HorizontalCameraInputInverted;
        }

        protected override void ChangePersistentSettings(bool value)
        {
            PersistentSettings.Instance.HorizontalCameraInputInverted = value;
        }
    }
}
