/*
 * Reads player input each frame through one static InControl action set and publishes it as
 * properties: raw stick values, look input, a camera-relative world-space move vector, and
 * per-button flags. Start builds the bindings and finds the PlayerController. Update then merges
 * stick and keyboard input, maps it through the camera's axes, and applies level automation and
 * axis locks. It also turns one-frame presses into "Down" flags that stay set for a buffer window
 * or until a Consume method clears them, while "Pressed" flags mean held. InputEnabled gates most
 * outputs. Because the action set is static, all instances share it.
 */
using InControl;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Motors.Player;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.UserManagement;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Input
{
    public class PlayerInputManager : MonoBehaviour
    {
        /// <summary>
        /// Reads the shared action directly, so the result ignores InputEnabled.
        /// </summary>
        public static GlobalInputManager.ActionState JumpRaw { get { return GlobalInputManager.WrapActionState(_actions.Jump); } }

        /// <summary>
        /// Shared by every instance. It is replaced on each Start and set to null by any instance's
        /// OnDestroy.
        /// </summary>
        private static Actions _actions;

        private PlayerController _player;

        private Vector3 _inputForward;
        private Vector3 _inputRight;
        private bool _jumpKeyDown;
        private bool _sprintButtonDown;
        /// <summary>
        /// Time StompDown was last set true. It opens the grace window read by the StompDown
        /// getter.
        /// </summary>
        private float _lastStompDown;
        private bool _stompDown;
        public float LastInputTime;
        /// <summary>
        /// Within the code shown, only the StompDown grace window reads this.
        /// </summary>
        public float JumpPressDuration = 0.1f;
        /// <summary>
        /// Never assigned here, so it stays 0 and the expiry check in Update clears BurrowDown
        /// every frame, leaving it true only on the frame of a press. _aimPressedBufferTime behaves
        /// the same way for AimDown.
        /// </summary>
        private float _burrowPressedBufferTime;
        private float _aimPressedBufferTime;

        public Vector2 RawInput { get; private set; }
        /// <summary>
        /// Computed before the InputEnabled gate, so it is not zeroed while input is disabled.
        /// </summary>
        public Vector2 RawInputAbsolute { get; private set; }

        public Vector2 ViewInput { get; private set; }

        public Vector3 WorldSpaceInput { get; private set; }

        public bool JumpPressed { get; private set; }
        public bool JumpDown { get; set; }
        public bool CancelPressed { get; private set; }
        public bool CancelDown { get; private set; }
        public bool GrabPressed { get; private set; }
        public bool GrabDown { get; private set; }
        public bool BurrowPressed { get; private set; }
        public bool BurrowDown { get; private set; }
        public bool AimDown { get; private set; }
        public bool AimDownAbsolute { get; private set; }
        public bool AimPressedAbsolute { get; private set; }

        private float _lastJumpKeyDown = float.MinValue;
        public bool ActionButtonPressed { get; private set; }
        public bool ActionButtonDown { get; private set; }
        public bool SprintButtonPressed { get; private set; }
        public bool AimPressed { get; private set; }

        public bool StompPressed { get; private set; }
        public bool StompDown
        {
            // Stays true for JumpPressDuration after the last true assignment, even once
            // _stompDown is cleared. For example, with _lastStompDown 5.00 it reads true until
            // Time.time reaches 5.10.
            get { return _stompDown || Time.time < _lastStompDown + JumpPressDuration; }
            private set {
                _stompDown = value;
                if (value)
                {
                    _lastStompDown = Time.time;
                }
            }
        }

        private bool _inputEnabled = true;

        /// <summary>
        /// The getter can read false after true was assigned: it also needs a PlayerController
        /// without an input lock and GlobalInputManager focus for this component.
        /// </summary>
        public bool InputEnabled
        {
            get
            {
                if (_player == null ||
                    _player.HasInputLock)
                {
                    return false;
                }
                else
                {
                    return _inputEnabled && GlobalInputManager.HasFocus(this);
                }
            }

            set
            {
                _inputEnabled = value;
            }
        }

        /// <summary>
        /// Setting _lastStompDown to 0 moves the grace window back to time 0, so StompDown reads
        /// false once Time.time passes JumpPressDuration.
        /// </summary>
        public void ResetInputOnJump()
        {
            _stompDown = false;
            _lastStompDown = 0;
            _lastJumpKeyDown = float.MinValue;
        }

        public void MarkStompUsed()
        {
            _lastStompDown = 0;
            _stompDown = false;
        }

        public static void InitializeBindings()
        {
            _actions = CreateAndInitializeActions();
        }

        /// <summary>
        /// Bindings must exist before Update touches _actions. _player must be found before
        /// InputEnabled or Update run, and it is expected on the same GameObject. The "disableWave"
        /// config flag starts the component with input switched off.
        /// </summary>
        private void Start()
        {
            InitializeBindings();
            _player = GetComponent<PlayerController>();
            InputEnabled = !ConfigUtility.IsBoolSet("disableWave");
        }

        /// <summary>
        /// Stops vibration first, then disposes the shared set for all instances. PlayerActions
        /// recreates it lazily if it is read later.
        /// </summary>
        private void OnDestroy()
        {
			var activeDevice = GlobalInputManager.GetCurrentDevice();
			if (activeDevice != null) {
				activeDevice.StopVibration ();
			}

            if (_actions == null)
            {
                return;
            }
            _actions.Destroy();
            _actions = null;
        }

        /// <summary>
        /// Jump and action presses stay buffered as Down flags for 0.25 s. Timestamps start at -1,
        /// so the first Update already treats them as expired.
        /// </summary>
        private float _jumpPressedBufferTime = 0.25f;
        private float _lastTimeJumpPressed = -1;

        private float _actionPressedBufferTime = 0.25f;
        private float _lastTimeActionPressed = -1;

        private float _lastTimeBurrowPressed = -1;

        private float _lastTimeAimPressed = -1;

        /// <summary>
        /// Normalized each frame, so it holds a unit direction or zero. It is reset whenever Aim is
        /// not held.
        /// </summary>
        private Vector2 _accumulatedMouseLook = Vector2.zero;

        /// <summary>
        /// Clears the local sprint and action flags and asks InControl to clear the action's state
        /// as well. This stops a buffered press from firing again. The other Consume methods follow
        /// the same pattern for their buttons.
        /// </summary>
        public void ConsumeActionButton()
        {
            _sprintButtonDown = false;
            SprintButtonPressed = false;
            ActionButtonDown = false;
            ActionButtonPressed = false;
            _actions.Action.ClearInputState();
        }

        public void ConsumeJumpButton()
        {
            JumpDown = false;
            JumpPressed = false;
            _actions.Jump.ClearInputState();
        }

        public void ConsumeCancelButton()
        {
            CancelDown = false;
            CancelPressed = false;
            _actions.Cancel.ClearInputState();
        }

        public void ConsumeBurrowButton()
        {
            BurrowDown = false;
            BurrowPressed = false;
            _actions.Burrow.ClearInputState();
        }
        
        /// <summary>
        /// Vibrates only when settings exist, rumble is enabled and the last input came from a
        /// device binding. Both motors get the same intensity.
        /// </summary>
        public void Rumble(float intensity)
        {
            if (PersistentSettings.Instance == null ||
                !PersistentSettings.Instance.RumbleEnabled ||
                !WasGamepadLastDeviceUsed) { return; }

            GlobalInputManager.GetCurrentDevice().Vibrate(intensity, intensity);
        }

        public void StopRumble()
        {
            GlobalInputManager.GetCurrentDevice().StopVibration();
        }
       
        /// <summary>
        /// Must be run as a coroutine. It stops any vibration and waits one frame before vibrating,
        /// then waits real time so timeScale does not stretch the duration. It keeps the device
        /// captured at the start, so it stops that device even if the current one changes.
        /// </summary>
        public System.Collections.IEnumerator RumbleForSeconds(float intensity, float duration)
        {
            if (PersistentSettings.Instance == null || !PersistentSettings.Instance.RumbleEnabled ||
                !WasGamepadLastDeviceUsed)
            { yield break; }

            var activeDevice = GlobalInputManager.GetCurrentDevice();

            activeDevice.StopVibration();
            yield return null;

            activeDevice.Vibrate(intensity, intensity);
            yield return new WaitForSecondsRealtime(duration);

            activeDevice.StopVibration();
        }

        /// <summary>
        /// Has no effect until the action set exists.
        /// </summary>
        public static void RebindCurrentDevice(InputDevice device)
        {
            if (_actions != null) {
				_actions.Device = device;
			}
        }

        public static PlayerActionSet PlayerActions
        {
            get { return _actions ?? (_actions = CreateAndInitializeActions()); }
        }

        /// <summary>
        /// Binds the defaults, then assigns the current user's device only if an IUserManager is
        /// registered.
        /// </summary>
        private static Actions CreateAndInitializeActions()
        {
            var actions = new Actions();
            actions.Initialize();
            var userManager = TypeRegistry.Resolve<IUserManager>();
            if (userManager != null)
            {
                actions.Device = userManager.GetCurrentDevice();
            }
            return actions;
        }

        /// <summary>
        /// True when the last input came from a controller binding rather than a key or mouse
        /// binding. Reading it creates the action set if needed.
        /// </summary>
        public static bool WasGamepadLastDeviceUsed
        {
            get {
                return PlayerActions.LastInputType == BindingSourceType.DeviceBindingSource;
            }
        }

        private void Update()
        {
            // Keyboard look is added only when keys supplied the last look input, so mouse deltas
            // do not reach ViewInput. For example, a stick of (0.8,0) plus a key of (1,0) clamps
            // to (1,0).
            var rightStickValue = GlobalInputManager.RightStick.Value;
            if (_actions.Look.LastInputType == BindingSourceType.KeyBindingSource)
            {
                rightStickValue += _actions.Look.Value;
            }
            ViewInput = Vector3.ClampMagnitude(rightStickValue, 1);

            RawInput = GlobalInputManager.LeftStick.Value;
            _accumulatedMouseLook += _actions.Look.Value;
            _accumulatedMouseLook.Normalize();
            RawInputAbsolute = RawInput;
            RawInputAbsolute += _accumulatedMouseLook;
            
            // While input is disabled and that flag is unset, any clear stick push (squared length
            // over 0.5), face button, Space or LeftShift calls EndWavePrison. These are read from
            // global devices and raw keys, not from the player's bindings.
            if (!InputEnabled && !_player.VisualController._HACKhasReceivedLevelStartEventORINPUTHACK)
            {
                if (RawInput.sqrMagnitude > 0.5f ||
                    GlobalInputManager.Action1.WasPressed ||
                    GlobalInputManager.Action2.WasPressed ||
                    GlobalInputManager.Action3.WasPressed ||
                    GlobalInputManager.Action4.WasPressed ||
                    UnityEngine.Input.GetKeyDown(KeyCode.Space) ||
                    UnityEngine.Input.GetKeyDown(KeyCode.LeftShift)
                    )
                {
					_player.VisualController.EndWavePrison ();
					if (_player.VisualController.Animator != null) {
						_player.VisualController.Animator.SetTrigger ("EndWavePrison");
					}
                }
            }

            if (InputEnabled)
            {
                RawInput += _actions.Move.Value;
                RawInput = Vector2.ClampMagnitude(RawInput, 1);
            }
            else
            {
                RawInput = new Vector2();
            }

            // If a main camera exists but CameraMotor.Instance is null, the previous frame's axes
            // are kept. Before any assignment, those axes are zero vectors.
            if (UnityEngine.Camera.main != null)
            {
                if (CameraMotor.Instance != null)
                {


                    _inputRight = CameraManager.Instance.GetCameraGameObject().transform.right;
                    var settings = CameraManager.Instance.GetFlatscreenCameraActiveSettings();
                    // A fixed orbit whose parameter exceeds 1 degree rotates the right axis by
                    // that angle about the down axis.
                    if (settings != null && settings.FixedOrbit && Mathf.Abs(settings.FixedOrbitParam) > 1)
                    {
                        _inputRight = Quaternion.AngleAxis(settings.FixedOrbitParam, Vector3.down) * _inputRight;
                    }

                    // Gives a horizontal forward axis. For example, a right of (1,0,0) gives a
                    // forward of (0,0,1).
                    _inputForward = Vector3.Cross(_inputRight, Vector3.up);
                }
            }
            else
            {
                _inputForward = Vector3.forward;
                _inputRight = Vector3.right;
            }

            if (_player.ControllerState == PlayerControllerState.OnWalkingWall)
            {
                // On a walking wall, the stick maps to the x and y axes of a rotation that faces
                // into the wall.
                Quaternion q = Quaternion.LookRotation(-_player.GroundTracker.AltNormal);
                WorldSpaceInput = q * new Vector3(RawInput.x, RawInput.y);
            }
            else
            {
                WorldSpaceInput = Vector3.ClampMagnitude((_inputRight * RawInput.x) + (_inputForward * RawInput.y), 1f);

                var levelSettings = GameConfiguration.Instance.ActiveLevelSettings;

                // Automated input replaces the player's stick completely, but only when not on a
                // wall.
                if (levelSettings.UseAutomatedXzInput)
                {
                    var v2 = levelSettings.AutomatedXzInput;
                    WorldSpaceInput = new Vector3(v2.x, 0, v2.y);
                }
            }

            // Runs after the automation step, so automated input does not move a player whose
            // input is disabled.
            if (!InputEnabled)
            {
                WorldSpaceInput = Vector3.zero;
            }

            // Projects onto the lock direction, whose length does not matter. For example, a lock
            // of (1,0) turns (0.6,0,0.8) into (0.6,0,0).
            if (GameConfiguration.Instance.ActiveLevelSettings.UseXzInputAxisLock)
            {
                var v2 = GameConfiguration.Instance.ActiveLevelSettings.XzInputAxisLock;
                WorldSpaceInput = Vector3.Project(WorldSpaceInput, new Vector3(v2.x, 0, v2.y));
            }

            // Expired Down flags are cleared before the new press is read, so a press keeps its
            // flag true for the buffer window. For example, a jump at 10.00 keeps JumpDown set
            // until 10.25 unless consumed.
            if (Time.time >= _lastTimeJumpPressed + _jumpPressedBufferTime) { JumpDown = false; }
            if (Time.time >= _lastTimeActionPressed + _actionPressedBufferTime) { _sprintButtonDown = false; }
            if (Time.time >= _lastTimeBurrowPressed + _burrowPressedBufferTime) { BurrowDown = false; }
            if (Time.time >= _lastTimeAimPressed + _aimPressedBufferTime) { AimDown = false; AimDownAbsolute = false; }

			if (!_actions.Aim.IsPressed) {
				_accumulatedMouseLook = Vector2.zero;
			}

            // Disabled input clears every Down flag at once. The jump timestamp below still
            // updates while input is disabled.
            JumpDown = InputEnabled && (JumpDown || _actions.Jump.WasPressed);
            JumpPressed = InputEnabled && _actions.Jump.IsPressed;
            if (_actions.Jump.WasPressed) { _lastTimeJumpPressed = Time.time; }

            CancelDown = InputEnabled && (_actions.Cancel.WasPressed);
            CancelPressed = InputEnabled && _actions.Cancel.IsPressed;

            BurrowDown = InputEnabled && (BurrowDown || _actions.Burrow.WasPressed);
            BurrowPressed = InputEnabled && _actions.Burrow.IsPressed;
            if (_actions.Burrow.WasPressed) { _lastTimeBurrowPressed = Time.time; }

            AimDownAbsolute = InputEnabled && (AimDownAbsolute || _actions.Aim.WasPressed);
            AimDown = InputEnabled && (AimDown || _actions.Aim.WasPressed);
            AimPressed = InputEnabled && _actions.Aim.IsPressed;
            // Unlike AimPressed, this ignores InputEnabled.
            AimPressedAbsolute = _actions.Aim.IsPressed;

            _sprintButtonDown = InputEnabled && (_sprintButtonDown || _actions.Action.WasPressed);
            SprintButtonPressed = InputEnabled && _actions.Action.IsPressed;
            if (_actions.Action.WasPressed) { _lastTimeActionPressed = Time.time; }

            // Both the Action and Sprint names report the same binding, LeftShift or Action3.
            ActionButtonDown = _sprintButtonDown;
            ActionButtonPressed = SprintButtonPressed;
            
			// Sticks count as input from a length of 0.1, and the Move and Look actions from a
			// length of about 0.32.
			if (ActionButtonPressed || 
                AimPressed || 
                JumpPressed || 
                BurrowPressed || 
                StompPressed || 
                CancelPressed || 
                GlobalInputManager.LeftStick.Value.sqrMagnitude > 0.01f || 
                GlobalInputManager.RightStick.Value.sqrMagnitude > 0.01f || 
                _actions.Move.Value.sqrMagnitude > 0.1f || 
                _actions.Look.Value.sqrMagnitude > 0.1f)
            {
                LastInputTime = Time.time;
            }
        }

        /// <summary>
        /// Move and Look are two-axis actions built from their four directional actions, so they
        /// read as combined vectors.
        /// </summary>
        private class Actions : PlayerActionSet
        {
            public PlayerAction Jump;
            public PlayerAction Cancel;
            public PlayerAction Stomp;
            public PlayerAction Burrow;
            public PlayerAction Action;
            public PlayerAction Aim;
            public PlayerAction Grab;

            public PlayerAction MoveForward;
            public PlayerAction MoveBackward;
            public PlayerAction MoveLeft;
            public PlayerAction MoveRight;

            public PlayerTwoAxisAction Move;

            public PlayerAction LookUp;
            public PlayerAction LookDown;
            public PlayerAction LookLeft;
            public PlayerAction LookRight;

            public PlayerTwoAxisAction Look;

            public Actions()
            {
                Jump = CreatePlayerAction("Jump", "keybind_jump");

                Action = CreatePlayerAction("Action", "keybind_action");
                Aim = CreatePlayerAction("Aim", "Controller_Help_Scene_Headlook");
                Cancel = CreatePlayerAction("Cancel", "keybind_cancel");
                Burrow = CreatePlayerAction("Burrow", "keybind_burrow");

                MoveForward = CreatePlayerAction("MoveForward", "keybind_move_forward");
                MoveBackward = CreatePlayerAction("MoveBackward", "keybind_move_backward");
                MoveLeft = CreatePlayerAction("MoveLeft", "keybind_move_left");
                MoveRight = CreatePlayerAction("MoveRight", "keybind_move_right");

                Move = CreateTwoAxisPlayerAction(MoveLeft, MoveRight, MoveBackward, MoveForward);

                LookUp = CreatePlayerAction("LookUp", "keybind_look_up");
                LookDown = CreatePlayerAction("LookDown", "keybind_look_down");
                LookLeft = CreatePlayerAction("LookLeft", "keybind_look_left");
                LookRight = CreatePlayerAction("LookRight", "keybind_look_right");

                Look = CreateTwoAxisPlayerAction(LookLeft, LookRight, LookDown, LookUp);
            }

            /// <summary>
            /// Each action gets a keyboard or mouse default and a controller default. Burrow
            /// answers to either trigger, and look uses the mouse axes or the arrow keys.
            /// </summary>
            public void Initialize()
            {
                Jump.AddDefaultBinding(Key.Space);
                Jump.AddDefaultBinding(InputControlType.Action1);

                Cancel.AddDefaultBinding(InputControlType.Action2);
                Cancel.AddDefaultBinding(Key.Z);

                Burrow.AddDefaultBinding(Key.LeftControl);
                Burrow.AddDefaultBinding(InputControlType.LeftTrigger);
                Burrow.AddDefaultBinding(InputControlType.RightTrigger);

                Aim.AddDefaultBinding(InputControlType.Action4);
                Aim.AddDefaultBinding(Mouse.RightButton);

                Action.AddDefaultBinding(Key.LeftShift);
                Action.AddDefaultBinding(InputControlType.Action3);

                MoveForward.AddDefaultBinding(Key.W);
                MoveForward.AddDefaultBinding(InputControlType.LeftStickUp);

                MoveBackward.AddDefaultBinding(Key.S);
                MoveBackward.AddDefaultBinding(InputControlType.LeftStickDown);

                MoveLeft.AddDefaultBinding(Key.A);
                MoveLeft.AddDefaultBinding(InputControlType.LeftStickLeft);

                MoveRight.AddDefaultBinding(Key.D);
                MoveRight.AddDefaultBinding(InputControlType.LeftStickRight);

                LookUp.AddDefaultBinding(Mouse.PositiveY);
                LookUp.AddDefaultBinding(Key.UpArrow);

                LookDown.AddDefaultBinding(Mouse.NegativeY);
                LookDown.AddDefaultBinding(Key.DownArrow);

                LookLeft.AddDefaultBinding(Mouse.NegativeX);
                LookLeft.AddDefaultBinding(Key.LeftArrow);

                LookRight.AddDefaultBinding(Mouse.PositiveX);
                LookRight.AddDefaultBinding(Key.RightArrow);
            }
        }
    }
}
