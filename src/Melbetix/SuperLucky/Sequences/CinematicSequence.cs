/*
 * Runs a timed cinematic that takes control of the player, pins them to a placed pose, switches
 * the main camera to a cinematic field of view and fades the screen around entry and exit.
 * OnEnable may deactivate the object if a gate collider misses the player. It also copies and
 * removes the placement marker and, for trigger-ended cinematics, listens for the end trigger.
 * StartSequence runs DoSequence, one run at a time. The run ends through FadeOutAndEnd, either
 * after _cinematicDuration or on the trigger, and EndSequence then restores the camera and
 * releases the player.
 */
using System.Collections;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.Camera;
using UnityEngine;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Gameplay.Player;
namespace Melbetix.SuperLucky.Sequences
{
    public class CinematicSequence : PlayerControlOverride
    {
        [SerializeField]
        private float _cinematicDuration;

        [SerializeField]
        private float _sequenceEnterFadeOutTime;

        [SerializeField]
        private float _sequenceExitFadeOutTime;

        [SerializeField]
        private float _sequenceEnterFadeInTime = 0.4f;

        [SerializeField]
        private float _sequenceExitFadeInTime = 0.4f;

        [Tooltip("place Prefabs/Sequences/PlayerPlacer in desired position, it will be deleted on start")]
        [SerializeField]
        private GameObject _cinematicPlayerPlacement;
        /// <summary>
        /// Set once DoSequence has locked the player; while it and _hasCinematicPlayerPosition are
        /// both true, Update re-applies the stored pose every frame.
        /// </summary>
        private bool _playerPositionLocked;
        private bool _hasCinematicPlayerPosition;

        [SerializeField]
        private float _cinematicFOV = 58;

        [SerializeField]
        private bool _onlyEndOnTrigger;

        [SerializeField]
        private string _endTrigger;

        private Vector3 _cinematicPosition;
        private Quaternion _cinematicRotation;

        private float _originalFov;

        [SerializeField]
        private bool _destroySelfAfterCinematic;

        [SerializeField]
        private Collider _startOnlyIfColliderIntersectsPlayer;

        private bool _inProgress;
        
        private void OnEnable()
        {
            if (_startOnlyIfColliderIntersectsPlayer != null)
            {
                // The cinematic is skipped entirely when the gate collider's bounds do not overlap
                // the player's body collider.
                if ( !_startOnlyIfColliderIntersectsPlayer.bounds.Intersects(PlayerController.Instance.BodyCollider.bounds))
                {
                    gameObject.SetActive(false);
                    return;
                }
            }

            if(_cinematicPlayerPlacement != null)
            {
                _cinematicPosition = _cinematicPlayerPlacement.transform.position;
                _cinematicRotation = _cinematicPlayerPlacement.transform.rotation;
                // The pose is copied first because the marker object is destroyed right after.
                Destroy(_cinematicPlayerPlacement);
                _hasCinematicPlayerPosition = true;
            }

            if(_onlyEndOnTrigger)
            {
                SharedTrigger.Listen(this, FadeOutAndEnd, _endTrigger);
            }
        }

        public void LockPlayerControl()
        {
            PlayerController playerController = PlayerController.Instance;
            playerController.AddPositionLock(this);
            playerController.VisualController.UseExternalLookDirection = true;
            // Forces the default state with no jump and zero horizontal velocity, so the player
            // stands still during the cinematic.
            playerController.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            playerController.SetXZVelocity(Vector3.zero);
            TakeControl();
            playerController.VisualController.SetLookDirection(playerController.transform.forward);
        }

        public void ReleasePlayerControl()
        {
            PlayerController playerController = PlayerController.Instance;
            playerController.RemovePositionLock(this);
            playerController.VisualController.UseExternalLookDirection = false;
            ReleaseControl();
            // Velocity and target velocity are zeroed so the player does not resume movement
            // carried over from before the lock.
            playerController.SetXZVelocity(Vector3.zero);
            playerController.SetTargetXZVelocity(Vector3.zero);
            _playerPositionLocked = false;
        }


        private void Update()
        {
            if (_playerPositionLocked && _hasCinematicPlayerPosition)
            {
                PlayerController.Instance.transform.position = _cinematicPosition;
                PlayerController.Instance.transform.rotation = _cinematicRotation;
            }
        }

        private void EndSequence()
        {
            gameObject.SetActive(false);
            FramingCamera flatScreenCamera = CameraManager.Instance.GetFlatScreenCamera();
            if (flatScreenCamera != null)
            {
                // Restored only when a flat-screen camera exists, matching DoSequence, which saves
                // _originalFov only in that case.
                global::UnityEngine.Camera.main.fov = _originalFov;
                flatScreenCamera.WarpTransition();
                flatScreenCamera.IsInCinematic = false;
            }
            _inProgress = false;
            ReleasePlayerControl();
        }

        public void StartSequence()
        {
            // _inProgress blocks a second start until EndSequence clears it.
            if (!_inProgress)
            {
                _inProgress = true;
                StartCoroutine(DoSequence());
            }
        }

        public void FadeOutAndEnd()
        {
            StartCoroutine(FadeOutAndEndRoutine());
        }

        public IEnumerator FadeOutAndEndRoutine()
        {
            if (_sequenceExitFadeOutTime > 0)
            {
                FadeOut(_sequenceExitFadeOutTime);
                yield return new WaitForSeconds(_sequenceExitFadeOutTime);
                FadeIn(_sequenceExitFadeInTime);
            }

            if (_destroySelfAfterCinematic)
            {
                // Uses the fade-in time as the delay, so the object is removed after the screen
                // has faded back in.
                Destroy(this.gameObject, _sequenceExitFadeInTime);
            }

            // Runs right after the exit fade-in begins, so the player is released and the camera
            // restored while the screen is still fading back.
            EndSequence();
            yield return new WaitForSeconds(_sequenceExitFadeInTime);
        }

        public IEnumerator DoSequence()
        {
            FramingCamera flatScreenCamera = CameraManager.Instance.GetFlatScreenCamera();
            if (flatScreenCamera != null)
            {
                flatScreenCamera.CanBlend = false;
            }

            if (_sequenceEnterFadeOutTime > 0)
            {
                FadeOut(_sequenceEnterFadeOutTime);
                yield return new WaitForSeconds(_sequenceEnterFadeOutTime);
            }

            // Player control is taken only after the entry fade-out has finished, so the snap to
            // the placed pose happens while the screen is dark.
            LockPlayerControl();

            if(_hasCinematicPlayerPosition)
            {
                PlayerController.Instance.transform.position = _cinematicPosition;
                PlayerController.Instance.transform.rotation = _cinematicRotation;
            }
            _playerPositionLocked = true;

            if (flatScreenCamera != null)
            {
                _originalFov = global::UnityEngine.Camera.main.fov;
                global::UnityEngine.Camera.main.fov = _cinematicFOV;
                flatScreenCamera.WarpTransition();
            }

            // The fade-in depends on the entry fade-out time: with _sequenceEnterFadeOutTime at 0
            // there was no fade-out, so no fade-in is started.
            if (_sequenceEnterFadeOutTime > 0)
            {
                FadeIn(_sequenceEnterFadeInTime);
            }
            yield return new WaitForSeconds(_cinematicDuration);
            // For trigger-ended cinematics, this run only waits out the duration and leaves the
            // ending to the listener set up in OnEnable.
            if (!_onlyEndOnTrigger)
            {
                FadeOutAndEnd();
            }
           
        }

        private void FadeIn(float duration)
        {
            // Fades are skipped in VR camera mode; the waits around them still happen.
            if (!GameConfiguration.InVrCameraMode())
            {
                CameraMotor.Instance.FadeIn(duration);
            }
        }

        private void FadeOut(float duration)
        {
            if (!GameConfiguration.InVrCameraMode())
            {
                CameraMotor.Instance.FadeOut(duration);
            }
        }
    }
}
