/*
 * Runs a book-reading sequence that freezes and hides the player, turns off the HUD and main
 * camera, optionally warps the player, and enables a book animator. Start calls Initialize, which
 * registers a shared-trigger listener that calls DoSequence. Update polls the controller and calls
 * DoEndSequence, which restores the player, camera and HUD and then hides the book. The bookOpen
 * flag is set at the end of DoSequence and cleared in DoEndSequence, so the end input works only
 * while the book is shown.
 */
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;
using Melbetix.Unity.Events;
using InControl;


namespace Melbetix.SuperLucky.Ui
{
    public class BookInteractHandler : PlayerControlOverride
    {
        [Tooltip("The trigger which is received to start the cutscene")]
        [SerializeField]
        [Melbetix.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, false)]
        private string _startSequenceListener;
        bool enable = false;
        /// <summary>
        /// Set true only after DoSequence finishes and false on end or init; Update checks it so
        /// Action2 does nothing outside the sequence.
        /// </summary>
        private bool bookOpen = false;
        [SerializeField]
        private UiBookAnimator _bookAnimatorScript;
        [SerializeField]
        private bool _teleportPlayer;
        [SerializeField]
        private Transform _teleportPlayerTransform;

        /// <summary>
        /// Passing false locks position, takes control, hides the model and its shadow, and forces
        /// the default state with no jump. Passing true reverses this. Both cases zero the actual
        /// and target horizontal velocity, so the player neither drifts while frozen nor carries
        /// old speed when released.
        /// </summary>
        private void EnablePlayer(bool enable)
        {
            PlayerController player = PlayerController.Instance;
            if (!enable)
            {
                player.AddPositionLock(this);
            }
            else
            {
                player.RemovePositionLock(this);
            }

            if (enable)
            {
                ReleaseControl();
                player.VisualController.Show();
                player.VisualController.SetRenderCharacterShadow(true);
            }
            else
            {
                TakeControl();
                player.VisualController.Hide();
                player.VisualController.SetRenderCharacterShadow(false);
                // Forcing the default state with no jump type clears any jump in progress before
                // the player is hidden.
                player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            }

            player.SetXZVelocity(Vector3.zero);
            player.SetTargetXZVelocity(Vector3.zero);
        }

        private void DoSequence()
        {
            // This input lock is separate from the position lock taken in EnablePlayer, and
            // DoEndSequence removes both.
            PlayerController.Instance.AddInputLock(this);

            EnablePlayer(false);

            if (FlatscreenHUDCamera.Instance != null)
            {
                FlatscreenHUDCamera.Instance.DisableHUDCamera();
            }

            if(_teleportPlayer)
            {
                // The warp happens only when the flag is set and a target transform is assigned;
                // otherwise the player stays where they were.
                if(_teleportPlayerTransform != null)
                {
                    PlayerController.Instance.Warp(_teleportPlayerTransform.transform, false);
                }
            }

            // Accumulated input rotation on the flat-screen camera is cleared only outside VR
            // camera mode.
            if (!Global.GameConfiguration.InVrCameraMode())
            {
                CameraManager.Instance.GetFlatScreenCamera().RemoveAllInputRotation();
            }

            CameraManager cameraManager = CameraManager.Instance;
            var camera = cameraManager.GetCameraComponent();
            // The camera manager is flagged disabled and its object deactivated for the whole
            // sequence; DoEndSequence reactivates both in the same order.
            cameraManager.CameraEnabled = false;
            cameraManager.gameObject.SetActive(false);

            bookOpen = true;
            _bookAnimatorScript.enabled = true;
        }

        private void DoEndSequence()
        {
            EnablePlayer(true);

            PlayerController.Instance.RemovePositionLock(this);
            PlayerController.Instance.RemoveInputLock(this);

            CameraManager cameraManager = CameraManager.Instance;
            var camera = cameraManager.GetCameraComponent();
            var cameraMotor = CameraMotor.Instance;
            cameraManager.CameraEnabled = true;
            cameraManager.gameObject.SetActive(true);
            // Once the camera object is active again, the framing camera is warped so it
            // repositions at once.
            cameraManager.GetComponent<FramingCamera>().Warp(adjust360Pitch: true);

            if (FlatscreenHUDCamera.Instance != null)
            {
                FlatscreenHUDCamera.Instance.EnableHUDCamera();
            }

            bookOpen = false;
            // The animator is hidden before being disabled, leaving the book out of view when the
            // sequence ends.
            _bookAnimatorScript.Hide();
            _bookAnimatorScript.enabled = false;
        }

        private void Start()
        {
            Initialize();
        }

        private void StartSequenceTriggerListener()
        {
            DoSequence();
        }

        private void EndSequenceTriggerListener()
        {
            DoEndSequence();
        }

        private void Initialize()
        {
            bookOpen = false;
            // With no listener name set, nothing registers, so no trigger can start the sequence.
            if (!string.IsNullOrEmpty(_startSequenceListener))
            {
                SharedTrigger.Listen(this, StartSequenceTriggerListener, _startSequenceListener);
            }
        }

        private void Update()
        {
            // WasPressed is true only on the frame of the press, so one press ends the sequence
            // once.
            if(InputManager.ActiveDevice.Action2.WasPressed && bookOpen)
            {
                DoEndSequence();
            }
        }
    }
}
