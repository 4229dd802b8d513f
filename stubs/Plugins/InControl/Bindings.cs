// Stand-in for the InControl plug-in's bindings (BindingSource and its device, key and mouse kinds; Key, KeyInfo, KeyCombo, Mouse): keys read the scene's presses by Unity KeyCode name, mouse buttons by Mouse0..Mouse8.
using System;
using System.Linq;
using System.Text.RegularExpressions;

namespace InControl
{
    public enum BindingSourceType
    {
        None,
        DeviceBindingSource,
        KeyBindingSource,
        MouseBindingSource
    }

    // Modifiers first (Shift, Alt, Control stand for either side), then the other keys.
    public enum Key
    {
        None,
        Shift, Alt, Control,
        LeftShift, LeftAlt, LeftControl, RightShift, RightAlt, RightControl, AltGr,
        Escape, F1, F2, F3, F4, F5, F6, F7, F8, F9, F10, F11, F12,
        Key0, Key1, Key2, Key3, Key4, Key5, Key6, Key7, Key8, Key9,
        A, B, C, D, E, F, G, H, I, J, K, L, M, N, O, P, Q, R, S, T, U, V, W, X, Y, Z,
        Minus, Equals, Backspace, Tab, LeftBracket, RightBracket, Backslash, Semicolon, Quote, Return,
        Comma, Period, Slash, Space, Insert, Delete, Home, End, PageUp, PageDown, CapsLock,
        LeftArrow, UpArrow, RightArrow, DownArrow,
        Pad0, Pad1, Pad2, Pad3, Pad4, Pad5, Pad6, Pad7, Pad8, Pad9,
        PadDivide, PadMultiply, PadMinus, PadPlus, PadEnter, PadPeriod
    }

    // Buttons read the presses Mouse0 (left) .. Mouse8 (Button9); the rest read the axes "Mouse X", "Mouse Y" and "Mouse ScrollWheel".
    public enum Mouse
    {
        None,
        LeftButton, RightButton, MiddleButton, Button4, Button5, Button6, Button7, Button8, Button9,
        NegativeX, PositiveX, NegativeY, PositiveY, NegativeScrollWheel, PositiveScrollWheel
    }

    public struct KeyInfo
    {
        public static readonly KeyInfo[] KeyList = Enum.GetValues(typeof(Key)).Cast<Key>().Skip(1).Select(key => new KeyInfo(key)).ToArray();
        readonly string[] _keyCodes;

        KeyInfo(Key key)
        {
            string name = key.ToString();
            Name = Words(name);
            _keyCodes = key <= Key.Control ? new[] { "Left" + name, "Right" + name }
                : name.StartsWith("Pad") ? new[] { "Keypad" + name.Substring(3) }
                : name.StartsWith("Key") ? new[] { "Alpha" + name.Substring(3) }
                : new[] { name };
        }

        public string Name { get; private set; }

        internal static KeyInfo Of(Key key)
        {
            return KeyList[(int)key - 1];
        }

        internal bool Held(bool previous)
        {
            return _keyCodes.Any(code => InputManager.Held(code, previous));
        }

        // "LeftArrow" -> "Left Arrow"
        internal static string Words(string name)
        {
            return Regex.Replace(name, "(?<=[a-z])(?=[A-Z0-9])", " ");
        }
    }

    public struct KeyCombo
    {
        readonly Key[] _keys;

        public KeyCombo(params Key[] keys)
        {
            _keys = keys;
        }

        public Key Get(int index)
        {
            return _keys[index];
        }

        internal bool Held(bool previous)
        {
            return _keys.All(key => KeyInfo.Of(key).Held(previous));
        }

        internal string Code { get { return string.Join("+", _keys); } }

        public override string ToString()
        {
            return string.Join(" + ", _keys.Select(key => KeyInfo.Of(key).Name));
        }
    }

    // Equal when of the same kind and control; Code is the form PlayerActionSet.Save writes.
    public abstract class BindingSource
    {
        public abstract string Name { get; }
        public abstract BindingSourceType BindingSourceType { get; }
        internal abstract string Code { get; }
        internal abstract float GetValue(InputDevice device, bool previous);

        public override bool Equals(object other)
        {
            var binding = other as BindingSource;
            return binding != null && binding.Code == Code;
        }

        public override int GetHashCode()
        {
            return Code.GetHashCode();
        }

        internal static BindingSource Parse(string code)
        {
            string[] parts = code.Split(':');
            switch (parts[0])
            {
                case "Key":
                    return new KeyBindingSource(parts[1].Split('+').Select(key => (Key)Enum.Parse(typeof(Key), key)).ToArray());
                case "Mouse":
                    return new MouseBindingSource((Mouse)Enum.Parse(typeof(Mouse), parts[1]));
                default:
                    return new DeviceBindingSource((InputControlType)Enum.Parse(typeof(InputControlType), parts[1]));
            }
        }
    }

    public class DeviceBindingSource : BindingSource
    {
        public DeviceBindingSource(InputControlType control)
        {
            Control = control;
        }

        public InputControlType Control { get; private set; }
        public override string Name { get { return KeyInfo.Words(Control.ToString()); } }
        public override BindingSourceType BindingSourceType { get { return BindingSourceType.DeviceBindingSource; } }
        internal override string Code { get { return "Device:" + Control; } }

        internal override float GetValue(InputDevice device, bool previous)
        {
            // A null device throws here because GetControl is called on it, while InControl's own
            // DeviceBindingSource returns 0 when it is given no device.
            return device.GetControl(Control).Read(previous);
        }
    }

    public class KeyBindingSource : BindingSource
    {
        public KeyBindingSource(params Key[] keys)
        {
            Control = new KeyCombo(keys);
        }

        public KeyCombo Control { get; private set; }
        public override string Name { get { return Control.ToString(); } }
        public override BindingSourceType BindingSourceType { get { return BindingSourceType.KeyBindingSource; } }
        internal override string Code { get { return "Key:" + Control.Code; } }

        internal override float GetValue(InputDevice device, bool previous)
        {
            return Control.Held(previous) ? 1f : 0f;
        }
    }

    public class MouseBindingSource : BindingSource
    {
        static readonly string[] Axes = { "Mouse X", "Mouse Y", "Mouse ScrollWheel" };

        public MouseBindingSource(Mouse control)
        {
            Control = control;
        }

        public Mouse Control { get; private set; }
        public override string Name { get { return "Mouse " + KeyInfo.Words(Control.ToString()); } }
        public override BindingSourceType BindingSourceType { get { return BindingSourceType.MouseBindingSource; } }
        internal override string Code { get { return "Mouse:" + Control; } }

        internal override float GetValue(InputDevice device, bool previous)
        {
            if (Control <= Mouse.Button9)
            {
                return InputManager.Held("Mouse" + ((int)Control - 1), previous) ? 1f : 0f;
            }
            int axis = Control - Mouse.NegativeX;
            return Math.Max(0f, (axis % 2 == 0 ? -1f : 1f) * InputManager.Axis(Axes[axis / 2], previous));
        }
    }
}
