/*
 * Holds the level in a preview state until Action1 or Space is pressed, then fades the camera out,
 * re-enables the player and fades back in. Access goes through a lazily created singleton.
 * CleanUpZone restores fog, sets the static LevelStarted flag and sends the level_start event;
 * OnDestroy clears the flag.
 */
using System.Collections;
using Melbetix.Events;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Input;
using UnityEngine;

public class LevelPreviewController : MonoBehaviour {
    public static bool LevelStarted=false;
    static LevelPreviewController _instance;
    public static LevelPreviewController Instance {
        get {
            if (_instance == null)
                _instance = new GameObject("_LevelPreviewController").AddComponent<LevelPreviewController>();
            return _instance;
        }
    }
    PlayerController _player;
    CameraZone _previewZone;
    bool _fogWasEnabled;

    void Start() {
        _fogWasEnabled = RenderSettings.fog;
        StartCoroutine(ControlPreview());
    }

    IEnumerator ControlPreview() {
        // With no preview zone, the loop is skipped and cleanup runs at once without fading.
        while (_previewZone != null) {
            bool shouldBreak = GlobalInputManager.Action1.IsPressed;
            if (shouldBreak || Input.GetKeyDown(KeyCode.Space))
                break;
            yield return null;
        }
        var doFade = _previewZone != null;
        if (doFade) {
            CameraMotor.Instance.FadeOut(0.5f, 0, true);
            // Waits for the 0.5 s fade-out before the zone is removed.
            yield return new WaitForSeconds(0.5f);
        }
        CleanUpZone();
        if(doFade)
            CameraMotor.Instance.FadeIn(0.5f, 0, true);
    }

    public void SetPlayer(PlayerController player) {
        _player = player;
    }

    public void EnsurePlayer() {
        if(_player == null)
        {
            _player = PlayerController.Instance;
            if (_player != null)
                _player.MovementEnabled = false;
        }
    }

    void CleanUpZone()
    {
        if (_player != null)
            _player.MovementEnabled = true;
        if (_previewZone != null)
        {
            CameraMotor.RemoveZone(_previewZone);
            _previewZone = null;
        }
        // Restores the fog setting captured in Start.
        RenderSettings.fog = _fogWasEnabled;
        LevelStarted = true;
        Melbetix.Unity.Events.GlobalEvents.Node.SendStringEvent("level_start");
    }

    void OnDestroy() {
        LevelStarted = false;
    }
}
