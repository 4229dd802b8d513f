/*
 * A menu component whose only effect is to reapply the player's camera settings through the camera
 * manager whenever it is disabled.
 */
using Melbetix.SuperLucky.Camera;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UIGameplayOptionsMenu : MonoBehaviour
    {
        [SerializeField]
        private GameObject _keyBindings;

        private void OnEnable()
        {
        }

        private void OnDisable()
        {
            CameraManager.Instance.ApplyCameraPlayerSettings();
        }
    }
}
