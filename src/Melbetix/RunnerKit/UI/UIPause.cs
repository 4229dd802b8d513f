/*
 * While enabled, registers FocusThis with the global input manager, and once Start finishes it
 * slows time to near zero and shows the fullscreen cursor. With PauseWhenPlayerGetsControl set,
 * Start first waits for a player instance, then for any camera fade to end, then for player
 * movement to be enabled. OnDisable unregisters the listener and hides the cursor again.
 */
using System.Collections;
using Melbetix.Core;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Audio;
using UnityEngine;
using Melbetix.SuperLucky.Debug;
using I2.Loc;
using Melbetix.Unity;
using Melbetix.SuperLucky.Input;

public class UIPause : MonoBehaviour {
    public MonoBehaviour FocusThis;
    public bool PauseWhenPlayerGetsControl = true;

    IEnumerator Start() {
        if (FocusThis != null) {
            GlobalInputManager.AddListener(FocusThis);
        }
        if (PauseWhenPlayerGetsControl) {
            var player = PlayerController.Instance;
            while (player == null) {
                yield return null;
                player = PlayerController.Instance;
            }
            while (CameraMotor.Instance.IsFading || CameraMotor.Instance.IsFadedOut()) {
                yield return null;
            }
            while (!player.MovementEnabled) {
                yield return null;
            }
        }
        TimeController.AddModifier(this, 0.0001f, -1000);
        GameHook.SetFullscreenCursorVisibility(this, true);
    }

    void OnDisable() {
        if (FocusThis != null) {
            GlobalInputManager.RemoveListener(FocusThis);
        }
        GameHook.SetFullscreenCursorVisibility(this, false);
    }
}
