/*
 * A button that, when clicked, resets an assigned quality level slider to its default; if no
 * slider is assigned at start, it disables itself and logs an error.
 */
using Melbetix.Unity.Debug;
using UnityEngine;

public class UIButtonResetQualitySlider : UIButton
{
    [SerializeField]
    private UIQualityLevelSlider _qualitySlider;

    protected void Start()
    {
        base.Start();
        if (_qualitySlider == null)
        {
            base.enabled = false;
            DebugMelbetix.LogError("No quality slider set for UIButtonResetQualtiySlider on GameObject: " + base.gameObject.name);
        }
    }

    protected override void OnClick()
    {
        base.OnClick();
        _qualitySlider.SetToDefault();
    }
}
