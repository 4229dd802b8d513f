/*
 * Runs the title-screen intro: it holds the player in place and makes them wait for a progress key
 * before they can move. Start skips the intro when a checkpoint exists or the last load was a lost
 * life; in either case it destroys _toBloop and lets the player wave. Otherwise Start waits for
 * the camera and player singletons, hides the button and starts IntroSequence. IntroSequence takes
 * control, reveals the button, waits for the key, then plays the sound, logo and wave. It releases
 * control after the wave delay. _dontLetPlayerWave is shared with OnWaveQuestion, which vetoes
 * waves until the intro lets go.
 */
using System.Collections;
using UnityEngine;
using UnityEngine.Events;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Effects;

namespace Melbetix.SuperLucky.Ui
{
    public class UiIntroScene : PlayerControlOverride
    {
        [SerializeField]
        Animator _logoAnimator = null;

        [SerializeField]
        GameObject _buttonVisual = null;

        [SerializeField]
        GameObject _toBloop = null;

        /// <summary>
        /// Set in Awake and cleared on every path out of the intro, so waves stay suppressed only
        /// while the title screen is showing.
        /// </summary>
        bool _dontLetPlayerWave = false;

        [SerializeField]
        string _startTrigger = "Start";

        [SerializeField]
        float _waitBeforeTakingInput = 1.0f;

        [SerializeField]
        string _buttonPressSound = "UI_Select";

        [SerializeField]
        float _bloopSpeed = 0.5f;

        [SerializeField]
        string _playerAnimBeforeButtonPress = "IntroTitleScreenIdle";

        [SerializeField]
        string _playerAnimAfterButtonPress = "Wave";

        [SerializeField]
        float _lockInputTimeWhileWaving = 3.0f;

        void Awake()
        {
            _dontLetPlayerWave = true;
            // Registering in Awake, before Start can exit early, means wave questions are answered
            // from the first frame.
            GlobalEvents.Node.RegisterEventHandler<PlayerVisualController.ShouldThePlayerReallyWave>(OnWaveQuestion);
        }

        /// <summary>
        /// The checkpoint test comes before waiting on the camera, so resuming from a checkpoint
        /// skips the intro at once.
        /// </summary>
        IEnumerator Start()
        {
            if (CheckpointManager.HasCheckpoint)
            {
                Destroy(_toBloop);

                _dontLetPlayerWave = false;

                yield break;
            }

            // Polls once per frame; IntroSequence needs both the camera and the player in place.
            while (CameraMotor.Instance == null || !CameraMotor.Instance.ReadyToGo || PlayerController.Instance == null)
            {
                yield return null;
            }

            // After a lost life the intro is skipped the same way as a checkpoint resume.
            if (GameHook.Instance.LastLoadType == GameHook.LoadType.LifeLost)
            {
                Destroy(_toBloop);

                _dontLetPlayerWave = false;

                yield break;
            }

            // The button stays hidden until IntroSequence reveals it after _waitBeforeTakingInput.
            if (_buttonVisual != null)
            {
                _buttonVisual.SetActive(false);
            }
            
            StartCoroutine(IntroSequence());
        }

        /// <summary>
        /// Locks position, forces the default state with no jump, zeroes horizontal velocity, then
        /// registers this override and calls TakeControl.
        /// </summary>
        void TakePlayerControl()
        {
            PlayerController player = PlayerController.Instance;
            player.AddPositionLock(this);
            player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            player.SetXZVelocity(Vector3.zero);

            player.AddControlOverride(this);
            TakeControl();
        }

        /// <summary>
        /// Undoes TakePlayerControl and zeroes velocity again; clearing JumpDown keeps a jump input
        /// left set during the override from carrying into normal control.
        /// </summary>
        void ReleasePlayerControl()
        {
            PlayerController player = PlayerController.Instance;
            player.RemovePositionLock(this);
            player.RemoveControlOverride(this);
            player.SetXZVelocity(Vector3.zero);
            player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            player.Input.JumpDown = false;
        }

        IEnumerator IntroSequence()
        {
            TakePlayerControl();

            if (!string.IsNullOrEmpty(_playerAnimBeforeButtonPress))
            {
                PlayerController.Instance.VisualController.SetAnimTrigger(_playerAnimBeforeButtonPress);
            }

            // With the default of 1 second, the button appears and key presses are read only after
            // that second.
            yield return new WaitForSeconds(_waitBeforeTakingInput);

            if (_buttonVisual != null)
            {
                ScaleTo.PlayTween(_buttonVisual.transform, _buttonVisual.transform.localScale, 0.1f, 1.2f, _bloopSpeed, true, true, false);
                _buttonVisual.SetActive(true);
            }

            // Checked once per frame until the progress key is down.
            while (!IsProgressKeyDown())
            {
                yield return null;
            }

            if (!string.IsNullOrEmpty(_buttonPressSound))
            {
                MelbetixAudio.PostEvent(_buttonPressSound, null);
            }

            if (_toBloop != null)
            {
                // Destroy uses the same _bloopSpeed delay as the tween, so the shrink (0.5 s by
                // default) finishes before the object is removed.
                ScaleTo.PlayTween(_toBloop.transform, _toBloop.transform.localScale, 0.01f, 1.2f, _bloopSpeed, false, true, true);
                Destroy(_toBloop, _bloopSpeed);
            }

            if (_logoAnimator != null && !string.IsNullOrEmpty(_startTrigger))
            {
                _logoAnimator.SetTrigger(_startTrigger);
            }

            // Cleared before the wave trigger so OnWaveQuestion no longer vetoes the wave it
            // causes.
            _dontLetPlayerWave = false;

            if (!string.IsNullOrEmpty(_playerAnimAfterButtonPress))
            {
                PlayerController.Instance.VisualController.SetAnimTrigger(_playerAnimAfterButtonPress);
            }

            // A value of zero or less skips the wait, and control is released in the same frame.
            if (_lockInputTimeWhileWaving > 0)
            {
                yield return new WaitForSeconds(_lockInputTimeWhileWaving);
            }

            ReleasePlayerControl();
        }

        /// <summary>
        /// Can only veto a wave; it never forces one.
        /// </summary>
        void OnWaveQuestion(PlayerVisualController.ShouldThePlayerReallyWave shouldWave)
        {
            if (_dontLetPlayerWave)
            {
                shouldWave.DoNotWave();
            }
        }
    }
}
