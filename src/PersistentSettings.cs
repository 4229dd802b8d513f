// The player's options (save slot, camera inversion and speed, subtitles, rumble, screen shake, language): kept in a
// settings file in the save folder and applied to the game.
using I2.Loc;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Global;
using Melbetix.Unity.Audio;

public class PersistentSettings : JSONPersistenceRecord
{
    public const string SettingsFile = "PersistentSettings.json";

    private static PersistentSettings _instance;

    public string CurrentSaveProfile = "Profile_1";
    public bool HorizontalCameraInputInverted;
    public bool VerticalCameraInputInverted;
    public bool SubtitlesEnabled = true;
    public bool RumbleEnabled = true;
    public bool ScreenShakeEnabled = true;
    public float CameraGainProportion = 0.5f;
    public string LanguageCodeSetting;

    public static PersistentSettings Instance
    {
        get
        {
            if (_instance == null)
            {
                _instance = Create<PersistentSettings>(SettingsFile);
                _instance.LoadFromFile();
            }
            return _instance;
        }
    }

    // The defaults this machine overrides: the language the game starts in.
    public void InitializeDefaultOverrides()
    {
        LanguageCodeSetting = LocalizationManager.CurrentLanguageCode;
    }

    public void SaveToLocalFile()
    {
        if (string.IsNullOrEmpty(LanguageCodeSetting))
        {
            InitializeDefaultOverrides();
        }
        SaveToFile();
    }

    public void ApplySettings()
    {
        if (!string.IsNullOrEmpty(LanguageCodeSetting) && LanguageCodeSetting != LocalizationManager.CurrentLanguageCode)
        {
            LocalizationManager.CurrentLanguageCode = LanguageCodeSetting;
        }
        CameraManager cameras = CameraManager.Instance;
        if (cameras != null)
        {
            cameras.ApplyCameraPlayerSettings();
            if (GameConfiguration.InVrCameraMode() && cameras.GetVrCamera() != null && cameras.GetVrCamera().VrCameraActiveSettings != null)
            {
                cameras.GetVrCamera().VrCameraActiveSettings.GainCameraProportion = CameraGainProportion;
            }
        }
        ApplyAudioSettings();
    }

    // Spoken audio follows the chosen language.
    public void ApplyAudioSettings()
    {
        if (MelbetixAudioEngine.Instance != null)
        {
            MelbetixAudioEngine.Instance.LocalizeAudio();
        }
    }
}
