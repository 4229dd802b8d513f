/*
 * Mirrors the global graphics settings into the advanced menu's sliders and vsync toggle, and
 * writes them back when the menu closes. Start reads the current values into the controls. While
 * the menu is enabled, moving the quality-preset slider raises a static event, and the sliders are
 * refilled with that preset's values. OnDisable commits the choices: it replaces the shared
 * settings instance when the preset changed, applies each slider on top, saves, and re-fades the
 * camera.
 */
using Melbetix.SuperLucky.Camera;
using UnityEngine;
using UnityEngine.UI;
using Melbetix.Unity.Debug;
using I2.Loc;
using Melbetix.SuperLucky.Records;
using Melbetix.Unity.Utility;

namespace Melbetix.SuperLucky.Ui
{
    public class UIAdvancedGraphics : MonoBehaviour
    {
        [SerializeField]
        private GameObject _qualitySetting;
        /// <summary>
        /// Found in Start under _qualitySetting rather than assigned in the Inspector; OnDisable
        /// relies on Start having run first.
        /// </summary>
        private UIQualityLevelSlider _qualitySlider;

        [SerializeField]
        private UISlider _textureSlider;

        [SerializeField]
        private UISlider _effectSlider;

        [SerializeField]
        private UISlider _shadowSlider;

        [SerializeField]
        private UIButtonToggle _vsyncButtonToggle;

        // Use this for initialization
        private void Start()
        {
            _qualitySlider = _qualitySetting.GetComponentInChildren<UIQualityLevelSlider>();
            // The texture slider runs opposite to the enum: the slider shows Low minus the
            // setting, and OnDisable subtracts it from Low again, so the same formula converts
            // both ways.
            _textureSlider.SetValue((int)(GraphicsSettings.TextureQuality.Low - GraphicsSettings.Instance.TextureQualitySetting));
            _effectSlider.SetValue((int)GraphicsSettings.Instance.EffectQualitySetting);
            _shadowSlider.SetValue((int)GraphicsSettings.Instance.Shadows);
            _vsyncButtonToggle.Value = GraphicsSettings.Instance.VSyncEnabled;
        }

        private void OnQualitySliderChanged(GraphicsSettings.Preset newPreset)
        {
            // A throwaway settings object is built only to read the preset's default values; the
            // live instance is untouched until OnDisable.
            GraphicsSettings qualitySettings = new GraphicsSettings(newPreset, true);
            _textureSlider.SetValue((int)(GraphicsSettings.TextureQuality.Low - qualitySettings.TextureQualitySetting));
            _effectSlider.SetValue((int)qualitySettings.EffectQualitySetting);
            _shadowSlider.SetValue((int)qualitySettings.Shadows);
        }

        private void OnEnable()
        {
            // The event is static, so this subscription must be undone in OnDisable or the handler
            // would keep firing for a disabled menu.
            UIQualityLevelSlider.OnQualitySliderChanged += OnQualitySliderChanged;
        }

        private void OnDisable()
        {
            UIQualityLevelSlider.OnQualitySliderChanged -= OnQualitySliderChanged;

            GraphicsSettings.Preset quality = (GraphicsSettings.Preset)Mathf.RoundToInt(_qualitySlider.Slider.Value);
            int textureQualityInput = Mathf.RoundToInt(_textureSlider.Value);
            int effectQualityInput = Mathf.RoundToInt(_effectSlider.Value);
            int shadowSettingInput = Mathf.RoundToInt(_shadowSlider.Value);

            // A new preset rebuilds the whole settings object, which would lose the fullscreen
            // mode, so that value is carried across.
            if (quality != GraphicsSettings.Instance.CurrentPreset)
            {
                GraphicsSettings.FullScreen fullscreen = GraphicsSettings.Instance.FullScreenSetting;
                GraphicsSettings.Instance = new GraphicsSettings(quality, true);
                GraphicsSettings.Instance.FullScreenSetting = fullscreen;
            }

            // These run after any preset rebuild, so hand-set slider values override the preset
            // defaults.
            GraphicsSettings.Instance.Shadows = (ShadowQuality)shadowSettingInput;
            GraphicsSettings.Instance.EffectQualitySetting = (GraphicsSettings.EffectQuality)effectQualityInput;
            GraphicsSettings.Instance.TextureQualitySetting = (GraphicsSettings.TextureQuality)((int)GraphicsSettings.TextureQuality.Low - textureQualityInput);
            GraphicsSettings.Instance.VSyncEnabled = _vsyncButtonToggle.Value;

            GraphicsSettings.Instance.ApplyAllSettings(false);
            GraphicsSettings.Instance.Save();

            if (CameraManager.Instance != null)
            {
                CameraManager.Instance.ApplyCameraGraphicsSettings();
            }

            // Fades to black instantly, then back in over a short time, to cover the switch to the
            // new settings.
            CameraMotor.Instance.FadeOut(0, 0, true);
            CameraMotor.Instance.FadeIn(1, 0.1f, true);
        }
    }
}
