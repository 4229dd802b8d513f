/*
 * Keeps a UI slider and the persisted camera gain proportion in step. Start seeds the slider from
 * the saved setting, or from the active VR camera's gain in VR camera mode; Update copies any
 * differing slider value into the settings and applies it; OnDisable saves to file only after such
 * a change.
 */
using UnityEngine;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Camera;

namespace Melbetix.SuperLucky.Ui
{
    public class UICameraSpeedSlider : MonoBehaviour
    {
        public UISlider Slider;
        bool _anyChanged = false;
        PersistentSettings _settings;

        private void Update()
        {
            if(Slider == null)
            {
                return;
            }

            // Ensure settings.
            if (_settings == null)
            {
                // Start returns early outside VR camera mode before caching the settings, so they
                // are fetched here on first use.
                _settings = PersistentSettings.Instance;
            }

            // Check if the settings have changed.
            float prev = _settings.CameraGainProportion;

            // Once the value is written back, later frames compare equal and stop reapplying until
            // the slider moves again.
            if (Slider.Value != prev)
            {
                _settings.CameraGainProportion = Slider.Value;
                _settings.ApplySettings();
                _anyChanged = true;
            }
        }

        private void OnDisable()
        {
            if (_anyChanged)
            {
                PersistentSettings.Instance.SaveToFile();
            }
        }

        void Start()
        {
            if (Slider == null)
            {
                return;
            }

            if (GameConfiguration.InVrCameraMode() == false)
            {
                Slider.SetValue(PersistentSettings.Instance.CameraGainProportion);
                return;
            }
            _settings = PersistentSettings.Instance;

            float value = 0.0f;

            value = CameraManager.Instance.GetVrCamera().VrCameraActiveSettings.GainCameraProportion;

            Slider.SetValue(value);
        }
    }
}
