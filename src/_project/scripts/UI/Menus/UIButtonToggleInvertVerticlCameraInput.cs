/*
 * Binds a menu toggle to the persisted vertical camera inversion flag. The flag is read on enable,
 * and every change is written back.
 */
using Melbetix.SuperLucky.Records;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UIButtonToggleInvertVerticalCameraInput : UIButtonToggle
    {
        protected override void UpdateToggleStateFromPersistence()
        {
            _toggleState = PersistentSettings.Instance.VerticalCameraInputInverted;
        }

        protected override void ChangePersistentSettings(bool value)
        {
            PersistentSettings.Instance.VerticalCameraInputInverted = value;
        }
    }
}
