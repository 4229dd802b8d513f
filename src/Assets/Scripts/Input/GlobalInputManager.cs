/*
 * Gives static access to the current input device's controls and keeps one global action set whose
 * bindings, together with the player action set, are persisted. Control getters resolve the device
 * on every read, from the user manager when one is registered or from InControl's active device
 * otherwise, and wrap the control in ActionState or AnalogState snapshots. Start must build the
 * action set before loading bindings, because loading writes into it. Loading reads the profile
 * stats when a profile is loaded or else a two-line file, falls back to saving the current
 * bindings, then broadcasts BindingsLoadedEvent. A static listener stack decides which
 * MonoBehaviour has input focus.
 */
using System;
using System.Collections.Generic;
using System.IO;
using InControl;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.UserManagement;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Input
{
    public class GlobalInputManager : MonoBehaviour
    {
        /// <summary>
        /// Sent through the global event node at the end of a load that did not throw, so labels
        /// showing bound keys can refresh.
        /// </summary>
        public class BindingsLoadedEvent
        {
        }

        /// <summary>
        /// Snapshot of a digital control or action for one read; only IsPressed is affected by the
        /// optional threshold, while WasPressed and WasReleased pass through unchanged.
        /// </summary>
        public struct ActionState
        {
            float _threshold;
            bool _isThreshold;
            bool _isPressed;

            public ActionState(bool isPressed, bool wasPressed, bool wasReleased, float value,
                float minThreshold = 0f)
                : this()
            {
                IsPressed = isPressed;
                WasPressed = wasPressed;
                WasReleased = wasReleased;
                Value = value;
                _threshold = minThreshold;
                // A threshold of zero or less turns thresholding off, so the default argument
                // keeps the raw pressed flag.
                _isThreshold = _threshold > 0f;
            }

            // Thresholded inputs only register as pressed if the value is greater than the minimum threshold.
            public bool IsPressed
            {
                // With a threshold, the raw pressed flag is ignored: with threshold 0.5, Value 0.3
                // reports false even if the source was pressed, and Value 0.6 reports true even if
                // it was not.
                get { return ThresholdPressed(); }
                private set { _isPressed = value; }
            }

            public bool WasPressed { get; private set; }

            public bool WasReleased { get; private set; }

            public float Value { get; private set; }

            private bool ThresholdPressed()
            {
                return _isThreshold ? Value > _threshold : _isPressed;
            }
        }

        /// <summary>
        /// Snapshot of a two-axis stick, copied at construction so later reads do not follow the
        /// live control.
        /// </summary>
        public struct AnalogState
        {
            public AnalogState(float x, float y)
                : this()
            {
                Value = new Vector2(x, y);
            }

            public Vector2 Value { get; private set; }

            public float X
            {
                get { return Value.x; }
            }

            public float Y
            {
                get { return Value.y; }
            }
        }

        // This is specifically for input bindings in the game.
        class Actions : PlayerActionSet
        {
            public Actions()
            {
                Initialize();
            }

            void Initialize()
            {
            }
        }

        const string InputActionStatName = "InputActions";
        const string PlayerActionStatName = "PlayerActions";
        const string UiActionStatName = "UiActions";

        // List of all monos interested in knowing the current focus.
        static List<MonoBehaviour> _listeners = new List<MonoBehaviour>();

        // Should only be loaded at boot, but lazy loading for safety at different editor entry points.
        static Actions _inputActions;

        /// <summary>
        /// Set by InitializeBindings; while null, device lookups use InControl's active device and
        /// RebindCurrentDevice does nothing.
        /// </summary>
        static IUserManager _userManager;

        // Global actions are not used in game and _should not_ be controlled by remapping.
        public static PlayerActionSet GlobalActions
        {
            // Creates the set on first read if InitializeBindings has not run or OnDestroy cleared
            // it; such a set gets no device from the user manager.
            get { return _inputActions ?? (_inputActions = new Actions()); }
        }

        static Actions InputActions
        {
            get { return _inputActions ?? (_inputActions = new Actions()); }
        }

        // Called from Game.cs to explicitly inject a device.
        public static void InitializeBindings()
        {
            // Replaces any existing set, so bindings loaded into an earlier set are not carried
            // over; call LoadBindings afterwards.
            _inputActions = new Actions();

            _userManager = TypeRegistry.Resolve<IUserManager>();
            if (_userManager != null)
            {   // Assign the active device if it exists.
                _inputActions.Device = _userManager.GetCurrentDevice();
            }
        }

        void Start()
        {
            // Must come before LoadBindings, which loads into _inputActions directly without
            // creating it.
            InitializeBindings();
            LoadBindings();
        }

        void OnDestroy()
        {
            if (_inputActions != null)
            {
                // Cleared after destroying so the lazy getters build a fresh set instead of
                // returning the destroyed one.
                _inputActions.Destroy();
                _inputActions = null;
            }
        }

        /// <summary>
        /// No threshold is passed, so IsPressed mirrors the action's own pressed state.
        /// </summary>
        public static ActionState WrapActionState(PlayerAction action)
        {
            return new ActionState(action.IsPressed, action.WasPressed, action.WasReleased, action.Value);
        }

        // Note: Any uses of thresholds on API already define their own thresholds so this is really only for activating warriors.
        public static ActionState WrapActionStateWithThreshold(PlayerAction action, float threshold)
        {
            // Use when an action should count as pressed only above a value; for example, a
            // threshold of 0.2 ignores a trigger resting at 0.1.
            return new ActionState(action.IsPressed, action.WasPressed, action.WasReleased, action.Value, threshold);
        }

        static ActionState WrapActionState(InputControl input)
        {
            return new ActionState(input.IsPressed, input.WasPressed, input.WasReleased, input.Value);
        }

        static AnalogState WrapAnalogState(TwoAxisInputControl analog)
        {
            return new AnalogState(analog.X, analog.Y);
        }

        public static InputDevice GetCurrentDevice()
        {
            // Queried again on every read, so a device change in the user manager takes effect on
            // the next control query.
            var device = _userManager != null ? _userManager.GetCurrentDevice() : null;
            // Devices maintained by IUserManager might not update after a scene switch.
            //  Defaulting to active device in game lets InControl handle device handling.
            if (device == null)
            {
                device = InputManager.ActiveDevice;
            }
            return device;
        }

        /// <summary>
        /// Pushes the user manager's current device to the player, UI and global action sets so all
        /// three read the same device.
        /// </summary>
        public static void RebindCurrentDevice()
        {
            if (_userManager == null)
            {
                return;
            }
            var device = _userManager.GetCurrentDevice();
            PlayerInputManager.RebindCurrentDevice(device);
            UIInputManager.RebindCurrentDevice(device);
            if (_inputActions != null)
            {
                _inputActions.Device = device;
            }
        }

        // Uses combined keyboard and gamepad (current active device set actions) for checking key presses.
        public static bool IsProgressKeyDown
        {
            // Space is checked through Unity's own keyboard input, separately from the device
            // returned by GetCurrentDevice.
            get { return Action1.WasPressed || UnityEngine.Input.GetKeyDown(KeyCode.Space); }
        }

        public static bool IsProgressKeyPressed
        {
            get { return Action1.IsPressed || UnityEngine.Input.GetKey(KeyCode.Space); }
        }

        /// <summary>
        /// Stored under Application.persistentDataPath; the first line holds the global set and the
        /// second the player set.
        /// </summary>
        static readonly string BindingsFileName = "KeyBindings.ini";

        public static ActionState Action1
        {
            // Each read builds a fresh snapshot from the device that is current at that moment;
            // the getters below follow the same pattern.
            get { return WrapActionState(GetCurrentDevice().Action1); }
        }

        public static ActionState Action2
        {
            get { return WrapActionState(GetCurrentDevice().Action2); }
        }

        public static ActionState Action3
        {
            get { return WrapActionState(GetCurrentDevice().Action3); }
        }

        public static ActionState Action4
        {
            get { return WrapActionState(GetCurrentDevice().Action4); }
        }

        public static ActionState DPadRight
        {
            get { return WrapActionState(GetCurrentDevice().DPadRight); }
        }

        public static ActionState DPadDown
        {
            get { return WrapActionState(GetCurrentDevice().DPadDown); }
        }

        public static ActionState DPadLeft
        {
            get { return WrapActionState(GetCurrentDevice().DPadLeft); }
        }

        public static ActionState DPadUp
        {
            get { return WrapActionState(GetCurrentDevice().DPadUp); }
        }

        public static ActionState RightTrigger
        {
            get { return WrapActionState(GetCurrentDevice().RightTrigger); }
        }

        public static ActionState LeftTrigger
        {
            get { return WrapActionState(GetCurrentDevice().LeftTrigger); }
        }

        public static ActionState RightBumper
        {
            get { return WrapActionState(GetCurrentDevice().RightBumper); }
        }

        public static ActionState LeftBumper
        {
            get { return WrapActionState(GetCurrentDevice().LeftBumper); }
        }

        public static ActionState LeftStickButton
        {
            get { return WrapActionState(GetCurrentDevice().LeftStickButton); }
        }

        public static ActionState RightStickButton
        {
            get { return WrapActionState(GetCurrentDevice().RightStickButton); }
        }

        public static ActionState StartButton
        {
            // Start and Back are fetched by control type rather than through a named device
            // property.
            get { return WrapActionState(GetCurrentDevice().GetControl(InputControlType.Start)); }
        }

        public static ActionState Menu
        {
            get { return WrapActionState(GetCurrentDevice().GetControl(InputControlType.Back)); }
        }

        public static AnalogState RightStick
        {
            get { return WrapAnalogState(GetCurrentDevice().RightStick); }
        }

        public static AnalogState LeftStick
        {
            get { return WrapAnalogState(GetCurrentDevice().LeftStick); }
        }

        /// <summary>
        /// Ignores duplicates, so a listener occupies at most one slot in the focus stack.
        /// </summary>
        public static void AddListener(MonoBehaviour obj)
        {
            if (_listeners.Contains(obj) == false)
            {
                _listeners.Add(obj);
            }
        }

        public static void RemoveListener(MonoBehaviour obj)
        {
            // Loops until every occurrence is gone.
            while (_listeners.Contains(obj))
            {
                _listeners.Remove(obj);
            }
        }

        /// <summary>
        /// The most recently added listener owns focus, and obj has focus if it is that listener or
        /// sits anywhere under its transform. For example, with a pause menu added last, a button
        /// parented under the menu returns true while a HUD element elsewhere returns false. An
        /// empty list gives every caller focus.
        /// </summary>
        public static bool HasFocus(MonoBehaviour obj)
        {
            if (_listeners.Count == 0)
            {
                return true;
            }

            // Get the most child most listener (last one added to list).
            var current = _listeners[_listeners.Count - 1];

            // Check for self or destroyed objects.
            if (current == obj || current == null)
            {
                // Unity's null check treats a destroyed listener as null, so a destroyed top entry
                // leaves focus open to every caller instead of blocking input.
                return true;
            }

            // Get the root objects.
            var root = current.transform;

            // Loop up the parents to find the current object.
            for (var child = obj.transform; child != null; child = child.parent)
            {
                // Walks from obj upward through its parents, so a match with the top listener's
                // transform at obj itself or at any ancestor grants focus.
                if (child == root)
                {
                    return true;
                }
            }

            return false;
        }

        private static FileStream GetBindingsFile(FileAccess access)
        {
            var mapsUrl = new Uri(Path.Combine(Application.persistentDataPath, BindingsFileName));
            // OpenOrCreate makes a missing file read as empty, which LoadBindings treats as
            // nothing loaded and answers by saving the current bindings.
            return File.Open(mapsUrl.LocalPath, FileMode.OpenOrCreate, access);
        }

        private static void LoadActions(Action<string> loadAction, string statKey, RecordStatManager.StatStorage storage)
        {
            // An empty or absent stat leaves the set's current bindings untouched.
            var actionMapString = storage.GetStringStat(statKey);

            if (string.IsNullOrEmpty(actionMapString))
            {   // Do not load your actions
                return;
            }

            loadAction(actionMapString);
        }

        public static bool LoadBindings()
        {
            var success = false;
            try
            {
                // Profile stats take precedence; the file is read only when no profile is loaded.
                if (SuperLuckyRecordManager.IsProfileLoaded)
                {
                    var profileStats = SuperLuckyRecordManager.Instance.ProfileStatManager.DiskStats;
                    LoadActions(_inputActions.Load, InputActionStatName, profileStats);
                    LoadActions(PlayerInputManager.PlayerActions.Load, PlayerActionStatName, profileStats);
                    // Counts as success even when both stats were empty and nothing was loaded.
                    success = true;
                }
                else
                {
                    using (var stream = GetBindingsFile(FileAccess.Read))
                    {
                        var reader = new StreamReader(stream);
                        if (!reader.EndOfStream)
                        {
                            // Line order must match SaveBindings: global set first, player set
                            // second.
                            _inputActions.Load(reader.ReadLine());
                            PlayerInputManager.PlayerActions.Load(reader.ReadLine());
                            success = true;
                        }
                        reader.Close();
                    }
                }
            }
            catch (Exception)
            {
                // Any exception here returns false without saving defaults or sending
                // BindingsLoadedEvent.
                return success;
            }

            if (!success)
            {
                // Writes the current bindings so the next load finds data.
                SaveBindings();
            }

            // Notify any bindings were loaded to allow contextual icons to refresh.
            GlobalEvents.Node.SendEvent(new BindingsLoadedEvent());

            return success;
        }

        public static bool SaveBindings()
        {
            var success = false;

            try
            {
                if (SuperLuckyRecordManager.IsProfileLoaded)
                {
                    var profileStats = SuperLuckyRecordManager.Instance.ProfileStatManager.DiskStats;
                    profileStats.SetStringStat(InputActionStatName, _inputActions.Save());
                    profileStats.SetStringStat(PlayerActionStatName, PlayerInputManager.PlayerActions.Save());
                    SuperLuckyRecordManager.Instance.DoDelayedDiskOnlySave();
                }

                // Written whether or not a profile is loaded, which keeps the file as a copy for
                // sessions where no profile is loaded.
                using (var stream = GetBindingsFile(FileAccess.Write))
                {
                    var writer = new StreamWriter(stream);
                    writer.WriteLine(_inputActions.Save());
                    writer.WriteLine(PlayerInputManager.PlayerActions.Save());
                    writer.Flush();
                    writer.Close();
                    success = true;
                }
            }
            catch (Exception)
            {
                // Returns false on any exception, including one raised after the profile stats
                // were already set.
                return success;
            }
            return success;
        }
    }
}
