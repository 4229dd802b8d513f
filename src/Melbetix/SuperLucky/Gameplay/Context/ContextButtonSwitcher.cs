/*
 * Each LateUpdate, enables either the gamepad or the keyboard prompt objects, depending on whether
 * a gamepad was the last device used. When IsCurrentlyInteractable is false, the inactive variants
 * are shown instead of the active ones.
 */
using Melbetix.SuperLucky.Input;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Context
{
    using Game = global::Game;
    public class ContextButtonSwitcher : MonoBehaviour
    {
        public GameObject GamepadContext;
        public GameObject KeyboardContext;
        public GameObject GamepadContextInactive;
        public GameObject KeyboardContextInactive;

        /// <summary>
        /// False hides both active prompts and shows the matching inactive prompt on the next
        /// LateUpdate.
        /// </summary>
        [HideInInspector] public bool IsCurrentlyInteractable = true;

        void LateUpdate()
        {
            ShowCorrectContextObject();
        }

        void ShowCorrectContextObject()
        {
            var showKeyboard = false;
            Game.EnsureSetup();
            if (!PlayerInputManager.WasGamepadLastDeviceUsed)
            {
                showKeyboard = true;
            }

            // Both inactive references must be assigned, or neither is touched.
            if (GamepadContextInactive != null && KeyboardContextInactive != null)
            {
                // A single object shared by both devices follows only interactability, not the
                // device.
                if (GamepadContextInactive == KeyboardContextInactive)
                {
                    GamepadContextInactive.SetActive(!IsCurrentlyInteractable);
                }
                else
                {
                    GamepadContextInactive.SetActive(!IsCurrentlyInteractable && !showKeyboard);
                    KeyboardContextInactive.SetActive(!IsCurrentlyInteractable && showKeyboard);
                }
            }

            // If either active prompt is unassigned, neither active prompt is changed.
            if (GamepadContext != null && KeyboardContext != null)
            {
                GamepadContext.SetActive(IsCurrentlyInteractable && !showKeyboard);
                KeyboardContext.SetActive(IsCurrentlyInteractable && showKeyboard);
            }
        }
    }
}
