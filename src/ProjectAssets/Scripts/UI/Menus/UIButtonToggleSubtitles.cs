/*
 * Binds a menu toggle to the persisted subtitles flag: the stored value is copied into the toggle
 * when it is enabled, and each change is written straight back.
 */
using Melbetix.SuperLucky.Records;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UIButtonToggleSubtitles : UIButtonToggle
    {
        protected override void UpdateToggleStateFromPersistence()
        {
            _toggleState = PersistentSettings.Instance.SubtitlesEnabled;
        }

        protected override void ChangePersistentSettings(bool value)
        {
            PersistentSettings.Instance.SubtitlesEnabled = value;
        }
    }
}
