/*
 * Binds a slider to the graphics quality preset, reading its rounded value as a
 * GraphicsSettings.Preset index from 0 to graphics_ultra. Start and OnEnable load the current
 * preset into the slider. Update polls the slider every frame and, only when the rounded value
 * changes, relabels the text and raises the static OnQualitySliderChanged.
 */
using UnityEngine;
using TMPro;
using Melbetix.Unity.Utility;
using I2.Loc;

public class UIQualityLevelSlider : MonoBehaviour {

    public delegate void OnQualitySliderChangedDelegate(GraphicsSettings.Preset newPreset);

    public static OnQualitySliderChangedDelegate OnQualitySliderChanged;

    public UISlider Slider;
    public TextMeshPro Text;

    private int _maxQualityLevel;
    private int _lastSliderValue;

    Localize _loc;

    private void RefreshText()
    {
        if (Text != null)
        {
            // Rounding makes a slider value of 2.4 label preset index 2, and the preset's enum
            // name serves as either the localization term or the raw text.
            GraphicsSettings.Preset preset = (GraphicsSettings.Preset)Mathf.RoundToInt(Slider.Value);
            if (_loc != null) {
                _loc.SetTerm(preset.ToString());
            } else {
                Text.text = preset.ToString();
            }
        }
    }

    public int GetCurrentQualityIndex()
    {
        return (int)GraphicsSettings.Instance.CurrentPreset;
    }

    private int GetMaxQualityIndex()
    {
        return (int)GraphicsSettings.Preset.graphics_ultra;
    }

    void Update()
    {
        // Polling stands in for a change callback: with a last value of 1 and the slider at 2.6,
        // the rounded 3 differs, so listeners get index 3 once and later frames at 3 stay quiet.
        int currentInt = Mathf.RoundToInt(Slider.Value);
        if (currentInt != _lastSliderValue)
        {
            RefreshText();
            _lastSliderValue = Mathf.RoundToInt(Slider.Value);
            if (OnQualitySliderChanged != null)
            {
                OnQualitySliderChanged((GraphicsSettings.Preset)_lastSliderValue);
            }
        }
    }

    private void OnDisable()
    {
    }

    private void OnEnable()
    {
        if (Slider != null)
        {
            Slider.SetValue(GetCurrentQualityIndex());
            _loc = Text != null ? Text.GetComponent<Localize>() : null;
        }
    }

    private void Start()
    {
        if (Slider == null)
        {
            return;
        }

        Slider.InputCooldown = 0.25f;
        Slider.InputCooldownResetDelay = 0.1f;
        _maxQualityLevel = GetMaxQualityIndex();
        Slider.MaxValue = _maxQualityLevel;
        Slider.SetValue(GetCurrentQualityIndex());
        // Seeding the last value with the current preset keeps the first Update from broadcasting
        // an unchanged setting.
        _lastSliderValue = GetCurrentQualityIndex();
        RefreshText();
    }

    public void SetToDefault()
    {
        GraphicsSettings.Preset gpuPreset = GraphicsSettings.ClassifyGPUPreset();
        Slider.SetValue((int)gpuPreset);
    }
}
