/*
 * Keeps one shared set of InControl UI actions with default keyboard, mouse and controller
 * bindings, and exposes their states through static properties. The first instance to run Awake
 * becomes the singleton. In Start it builds the bindings and attaches the current user's device,
 * and in OnDestroy it tears them down. The static state getters read `_actions` directly, so
 * bindings must already be initialized. Direction actions are read through a threshold wrapper,
 * while button actions are read through a plain wrapper.
 */
using InControl;
using Melbetix.SuperLucky.UserManagement;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.Input
{
    public class UIInputManager : MonoBehaviour
    {
        /// <summary>
        /// This is passed to the threshold wrapper for the four direction actions only. Forward,
        /// Back, MouseClickLeft and ShowMenu ignore it.
        /// </summary>
        public static float UIAnalogMovementThreshold = 0.7f;
        /// <summary>
        /// This is how many seconds the mouse may stay still in full-screen before
        /// UpdateMouseCursorVisibility hides the cursor.
        /// </summary>
        public static float StillCursorShowSeconds = 5f;

        [SerializeField] private InputIconMap _iconMap;

        /// <summary>
        /// This returns null when no map is assigned, so callers must handle a missing icon.
        /// </summary>
        public Texture2D GetIconForBinding(string name)
        {
            if (_iconMap == null) { return null; }
            return _iconMap.GetIcon(name);
        }

        /// <summary>
        /// This state is static and shared. Only the singleton instance creates or destroys
        /// `_actions`.
        /// </summary>
        private static UIInputManager _instance;
        private static Actions _actions;
        /// <summary>
        /// This records the time and position of the last observed mouse movement, used for cursor
        /// hiding.
        /// </summary>
        private static float _lastMouseMovedTime = 0;
        private static Vector3 _lastMousePos;

        public static UIInputManager Instance
        {
            get { return _instance; }
        }

        public static Actions GetActions()
        {
            return _actions;
        }

        /// <summary>
        /// This replaces any existing action set with a new one and adds the default bindings. It
        /// then ties the set to the current user's device, but only when an IUserManager resolves;
        /// otherwise no device is assigned here.
        /// </summary>
        public static void InitializeBindings()
        {
            _actions = new Actions();
            _actions.Initialize();
            var userManager = TypeRegistry.Resolve<IUserManager>();
            if (userManager != null)
            {
                _actions.Device = userManager.GetCurrentDevice();
            }
        }

        public class Actions : PlayerActionSet
        {
            public PlayerAction Forward;
            public PlayerAction Back;
            public PlayerAction Up;
            public PlayerAction Down;
            public PlayerAction Left;
            public PlayerAction Right;
            public PlayerAction MouseClickLeft;
            public PlayerAction ShowMenu;

            public Actions()
            {
                Forward = CreatePlayerAction("Forward", "keybind_UI_forward");
                Back = CreatePlayerAction("Back", "keybind_UI_backward");
                Up = CreatePlayerAction("Up", "keybind_UI_up");
                Down = CreatePlayerAction("Down", "keybind_UI_down");
                Left = CreatePlayerAction("Left", "keybind_UI_left");
                Right = CreatePlayerAction("Right", "keybind_UI_right");
                MouseClickLeft = CreatePlayerAction("MouseClickLeft", "keybind_UI_click");
                ShowMenu = CreatePlayerAction("ShowMenu", "keybind_show_menu");
            }

            /// <summary>
            /// The constructor only creates the actions, and this step adds their bindings. Options
            /// is bound to both Back and ShowMenu, and Escape may be too, so one press can fire
            /// both actions.
            /// </summary>
            public void Initialize()
            {
                Forward.AddDefaultBinding(Key.Space);
                Forward.AddDefaultBinding(Key.Return);
                Forward.AddDefaultBinding(Key.PadEnter);
                Forward.AddDefaultBinding(InputControlType.Action1);

                Back.AddDefaultBinding(Key.Escape);
                Back.AddDefaultBinding(InputControlType.Back);
                Back.AddDefaultBinding(InputControlType.Options);
                Back.AddDefaultBinding(InputControlType.Action2);

                Up.AddDefaultBinding(Key.UpArrow);
                Up.AddDefaultBinding(InputControlType.LeftStickUp);
                Up.AddDefaultBinding(InputControlType.DPadUp);

                Down.AddDefaultBinding(Key.DownArrow);
                Down.AddDefaultBinding(InputControlType.LeftStickDown);
                Down.AddDefaultBinding(InputControlType.DPadDown);

                Left.AddDefaultBinding(Key.LeftArrow);
                Left.AddDefaultBinding(InputControlType.LeftStickLeft);
                Left.AddDefaultBinding(InputControlType.DPadLeft);

                Right.AddDefaultBinding(Key.RightArrow);
                Right.AddDefaultBinding(InputControlType.LeftStickRight);
                Right.AddDefaultBinding(InputControlType.DPadRight);

                MouseClickLeft.AddDefaultBinding(Mouse.LeftButton);

                ShowMenu.AddDefaultBinding(InputControlType.Start);
                ShowMenu.AddDefaultBinding(InputControlType.Menu);
                ShowMenu.AddDefaultBinding(InputControlType.Options);

                // If either config flag is set, Escape stays bound only to Back.
                if (!ConfigUtility.IsBoolSet("demo") && !ConfigUtility.IsBoolSet("exitOnEscape"))
                {
                    ShowMenu.AddDefaultBinding(Key.Escape);
                }
            }
        }

        private void Awake()
        {
            // For a duplicate, only this component is removed, not its GameObject. The existing
            // singleton and its actions are left in place.
            if (_instance != null) 
            {
                DebugMelbetix.LogError("UIInputManager already exists, returning");
                Destroy(this);
                return;
            }

            _instance = this;
        }

        private void Start()
        {
            // Only the singleton builds the shared bindings.
            if (_instance != this) { return; }
            InitializeBindings();
            _lastMousePos = Vector3.zero;
        }

        private void OnDestroy()
        {
            // This keeps a duplicate from destroying the action set that the singleton owns.
            if (_instance != this || _actions == null) { return; }
            _actions.Destroy();
            _actions = null;
        }

        /// <summary>
        /// This creates a set lazily through the constructor alone. Initialize is not called, so no
        /// default bindings are added and no device is assigned.
        /// </summary>
        public static PlayerActionSet UIActions
        {
            get {
                return _actions ?? (_actions = new Actions());
            }
        }

        /// <summary>
        /// Before initialization or after OnDestroy this does nothing.
        /// </summary>
        public static void RebindCurrentDevice(InputDevice device)
        {
            if (_actions != null) {
				_actions.Device = device;
			}
        }

        /// <summary>
        /// This acts only in full-screen. Any change in mouse position shows the cursor and
        /// restarts the timer. After StillCursorShowSeconds without movement the cursor is hidden.
        /// For example, with a last move at t=10 and the 5 s limit, the cursor is hidden on the
        /// first call after t=15.
        /// </summary>
        private void UpdateMouseCursorVisibility()
        {
            if (!UnityEngine.Screen.fullScreen)
            {
                return;
            }

            if (_lastMousePos != UnityEngine.Input.mousePosition)
            {
                _lastMouseMovedTime = Time.time;
                UnityEngine.Cursor.visible = true;
            }
            else if (Time.time > _lastMouseMovedTime + StillCursorShowSeconds)
            {
                UnityEngine.Cursor.visible = false;
            }

            // The position is stored on every call so that the next call compares against it.
            _lastMousePos = UnityEngine.Input.mousePosition;
        }
        
        /// <summary>
        /// These getters use `_actions` without a null check, so reading them before
        /// InitializeBindings or after OnDestroy throws a NullReferenceException.
        /// </summary>
        public static GlobalInputManager.ActionState Forward
        {
            get { return GlobalInputManager.WrapActionState(_actions.Forward); }
        }

        public static GlobalInputManager.ActionState Back
        {
            get { return GlobalInputManager.WrapActionState(_actions.Back); }
        }

        /// <summary>
        /// Direction states use the threshold wrapper with UIAnalogMovementThreshold, which is 0.7
        /// by default.
        /// </summary>
        public static GlobalInputManager.ActionState Up
        {
            get { return GlobalInputManager.WrapActionStateWithThreshold(_actions.Up, UIAnalogMovementThreshold); }
        }

        public static GlobalInputManager.ActionState Down
        {
            get { return GlobalInputManager.WrapActionStateWithThreshold(_actions.Down, UIAnalogMovementThreshold); }
        }

        public static GlobalInputManager.ActionState Left
        {
            get { return GlobalInputManager.WrapActionStateWithThreshold(_actions.Left, UIAnalogMovementThreshold); }
        }

        public static GlobalInputManager.ActionState Right
        {
            get { return GlobalInputManager.WrapActionStateWithThreshold(_actions.Right, UIAnalogMovementThreshold); }
        }

        public static GlobalInputManager.ActionState MouseClickLeft
        {
            get { return GlobalInputManager.WrapActionState(_actions.MouseClickLeft); }
        }

        public static GlobalInputManager.ActionState ShowMenu
        {
            get { return GlobalInputManager.WrapActionState(_actions.ShowMenu); }
        }

        /// <summary>
        /// This is true in a frame where Forward, Back or the left mouse click was pressed.
        /// Directions and ShowMenu are not counted.
        /// </summary>
        public static bool WasAnyButtonPressed
        {
            get
            {
                return _actions.Forward.WasPressed ||
                       _actions.Back.WasPressed ||
                       _actions.MouseClickLeft.WasPressed;
            }
        }
    }
}
