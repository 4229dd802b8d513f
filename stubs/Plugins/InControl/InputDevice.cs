// Stand-in for the InControl plug-in's devices (InputManager, InputDevice, its controls): one device whose controls read the presses and axes the scene file schedules, and the UI input module that works the event system with it.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace InControl
{
    public enum InputControlType
    {
        None,
        LeftStickUp, LeftStickDown, LeftStickLeft, LeftStickRight, LeftStickButton,
        RightStickUp, RightStickDown, RightStickLeft, RightStickRight, RightStickButton,
        DPadUp, DPadDown, DPadLeft, DPadRight,
        LeftTrigger, RightTrigger, LeftBumper, RightBumper,
        Action1, Action2, Action3, Action4,
        Back, Start, Options, Menu
    }

    public interface IInputControl
    {
        string LocTerm { get; }
    }

    public static class InputManager
    {
        static InputDevice _activeDevice;
        static int _frame = -1;
        static readonly Dictionary<string, float[]> _axes = new Dictionary<string, float[]>();
        internal static readonly List<PlayerActionSet> ActionSets = new List<PlayerActionSet>();

        public static InputDevice ActiveDevice
        {
            get { return _activeDevice ?? (_activeDevice = new InputDevice("Scene Input")); }
        }

        // Once a frame, on the first read: keeps last frame's axis values (forgotten when a new run restarts the frame count) and lets listening action sets look for a binding.
        internal static void Update()
        {
            if (_frame == Time.frameCount)
            {
                return;
            }
            if (Time.frameCount < _frame)
            {
                _axes.Clear();
            }
            _frame = Time.frameCount;
            foreach (var axis in _axes)
            {
                axis.Value[0] = axis.Value[1];
                axis.Value[1] = InputState.Axis(axis.Key);
            }
            foreach (var set in ActionSets.ToArray())
            {
                set.UpdateListening();
            }
        }

        // A press by name, this frame or (previous) the frame before.
        internal static bool Held(string name, bool previous)
        {
            Update();
            return InputState.Held(name) ? !previous || !InputState.Down(name) : previous && InputState.Up(name);
        }

        // A press or axis by name: its scheduled value (1 for a plain press) while it is held, else 0.
        internal static float Level(string name, bool previous)
        {
            if (!Held(name, previous))
            {
                return 0f;
            }
            float value = Axis(name, previous);
            return value != 0f ? value : 1f;
        }

        // An axis by name, this frame or (previous) as it was at the last frame input was read.
        internal static float Axis(string name, bool previous)
        {
            Update();
            float[] values;
            if (!_axes.TryGetValue(name, out values))
            {
                float value = InputState.Axis(name);
                _axes[name] = values = new[] { value, value };
            }
            return values[previous ? 0 : 1];
        }
    }

    public class InputDevice
    {
        readonly Dictionary<InputControlType, InputControl> _controls = new Dictionary<InputControlType, InputControl>();

        public InputDevice(string name)
        {
            Name = name;
            LeftStick = Stick("LeftStick");
            RightStick = Stick("RightStick");
        }

        public string Name { get; private set; }
        public Vector2 Vibration { get; private set; }
        public TwoAxisInputControl LeftStick { get; private set; }
        public TwoAxisInputControl RightStick { get; private set; }

        public InputControl LeftStickButton { get { return GetControl(InputControlType.LeftStickButton); } }
        public InputControl RightStickButton { get { return GetControl(InputControlType.RightStickButton); } }
        public InputControl DPadUp { get { return GetControl(InputControlType.DPadUp); } }
        public InputControl DPadDown { get { return GetControl(InputControlType.DPadDown); } }
        public InputControl DPadLeft { get { return GetControl(InputControlType.DPadLeft); } }
        public InputControl DPadRight { get { return GetControl(InputControlType.DPadRight); } }
        public InputControl LeftTrigger { get { return GetControl(InputControlType.LeftTrigger); } }
        public InputControl RightTrigger { get { return GetControl(InputControlType.RightTrigger); } }
        public InputControl LeftBumper { get { return GetControl(InputControlType.LeftBumper); } }
        public InputControl RightBumper { get { return GetControl(InputControlType.RightBumper); } }
        public InputControl Action1 { get { return GetControl(InputControlType.Action1); } }
        public InputControl Action2 { get { return GetControl(InputControlType.Action2); } }
        public InputControl Action3 { get { return GetControl(InputControlType.Action3); } }
        public InputControl Action4 { get { return GetControl(InputControlType.Action4); } }

        public InputControl GetControl(InputControlType type)
        {
            InputControl control;
            if (!_controls.TryGetValue(type, out control))
            {
                _controls[type] = control = new InputControl(type);
            }
            return control;
        }

        TwoAxisInputControl Stick(string name)
        {
            Func<string, InputControl> part = direction => GetControl((InputControlType)Enum.Parse(typeof(InputControlType), name + direction));
            return new TwoAxisInputControl(part("Left"), part("Right"), part("Down"), part("Up"));
        }

        public void Vibrate(float leftMotor, float rightMotor)
        {
            Vibration = new Vector2(leftMotor, rightMotor);
        }

        public void StopVibration()
        {
            Vibration = Vector2.zero;
        }
    }

    // A value from 0 up; pressed above one half. ClearInputState drops it for the rest of the frame.
    public abstract class OneAxisInputControl
    {
        const float PressThreshold = 0.5f;
        int _clearedFrame = -1;

        internal abstract float Read(bool previous);

        bool Cleared { get { return _clearedFrame == Time.frameCount; } }
        public float Value { get { return Cleared ? 0f : Read(false); } }
        public float LastValue { get { return Read(true); } }
        public bool IsPressed { get { return Math.Abs(Value) > PressThreshold; } }
        public bool WasPressed { get { return IsPressed && Math.Abs(LastValue) <= PressThreshold; } }
        public bool WasReleased { get { return !Cleared && !IsPressed && Math.Abs(LastValue) > PressThreshold; } }
        public bool HasChanged { get { return Value != LastValue; } }

        public void ClearInputState()
        {
            _clearedFrame = Time.frameCount;
        }
    }

    // Reads the press or axis named like its type (Action1, LeftTrigger); a direction (LeftStickLeft) also follows its stick's axis (LeftStickX, negative side).
    public class InputControl : OneAxisInputControl
    {
        static readonly string[] Directions = { "Left", "Right", "Down", "Up" };
        readonly string _name;
        readonly string _axis;
        readonly float _sign;

        internal InputControl(InputControlType target)
        {
            Target = target;
            _name = target.ToString();
            int direction = Array.FindIndex(Directions, _name.EndsWith);
            if (direction >= 0)
            {
                _axis = _name.Substring(0, _name.Length - Directions[direction].Length) + (direction < 2 ? "X" : "Y");
                _sign = direction % 2 == 0 ? -1f : 1f;
            }
        }

        public InputControlType Target { get; private set; }

        internal override float Read(bool previous)
        {
            float value = InputManager.Level(_name, previous);
            return _axis == null ? value : Math.Max(value, _sign * InputManager.Level(_axis, previous));
        }
    }

    public class TwoAxisInputControl
    {
        readonly OneAxisInputControl[] _parts;

        internal TwoAxisInputControl(OneAxisInputControl left, OneAxisInputControl right, OneAxisInputControl down, OneAxisInputControl up)
        {
            _parts = new[] { left, right, down, up };
        }

        public float X { get { return _parts[1].Value - _parts[0].Value; } }
        public float Y { get { return _parts[3].Value - _parts[2].Value; } }
        public Vector2 Value { get { return new Vector2(X, Y); } }
    }

    // InControl's UI input module, with the active device: the direction pad or left stick moves the event system's selection to the
    // nearest selectable that way (again while held, after a pause), the submit and cancel buttons send submit and cancel to the
    // selected object; a mouse click selects the selectable under the mouse (none: nothing) and submits to it.
    public class InControlInputModule : BaseInputModule
    {
        public InputControlType submitButton = InputControlType.Action1;
        public InputControlType cancelButton = InputControlType.Action2;
        public float analogMoveThreshold = 0.5f;
        public float moveRepeatFirstDuration = 0.8f;
        public float moveRepeatDelayDuration = 0.1f;
        public bool allowMouseInput = true;
        Vector2 _lastMove;
        float _nextMoveTime;

        public override void Process()
        {
            InputDevice device = InputManager.ActiveDevice;
            Vector2 move = device.LeftStick.Value + new Vector2(device.DPadRight.Value - device.DPadLeft.Value, device.DPadUp.Value - device.DPadDown.Value);
            move = move.magnitude > analogMoveThreshold ? move : Vector2.zero;
            if (move != Vector2.zero && (_lastMove == Vector2.zero || Time.realtimeSinceStartup >= _nextMoveTime))
            {
                _nextMoveTime = Time.realtimeSinceStartup + (_lastMove == Vector2.zero ? moveRepeatFirstDuration : moveRepeatDelayDuration);
                Selectable from = eventSystem.currentSelectedGameObject != null ? eventSystem.currentSelectedGameObject.GetComponent<Selectable>() : null;
                Vector3 direction = Math.Abs(move.x) > Math.Abs(move.y) ? new Vector3(Math.Sign(move.x), 0f, 0f) : new Vector3(0f, Math.Sign(move.y), 0f);
                Selectable to = from != null ? from.FindSelectable(from.transform.rotation * direction) : null;
                if (eventSystem.currentSelectedGameObject == null || to != null)
                {
                    eventSystem.SetSelectedGameObject(to != null ? to.gameObject : eventSystem.firstSelectedGameObject);
                }
            }
            _lastMove = move;
            BaseEventData data = new BaseEventData(eventSystem);
            if (device.GetControl(submitButton).WasPressed)
            {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
            }
            if (device.GetControl(cancelButton).WasPressed)
            {
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.cancelHandler);
            }
            if (allowMouseInput && Input.GetMouseButtonDown(0))
            {
                Selectable clicked = FindObjectsOfType<Selectable>().FirstOrDefault(UnderMouse);
                eventSystem.SetSelectedGameObject(clicked != null ? clicked.gameObject : null);
                ExecuteEvents.Execute(eventSystem.currentSelectedGameObject, data, ExecuteEvents.submitHandler);
            }
        }

        // Whether the mouse is on the selectable's rect (its size about its position): through its canvas's camera, or with none
        // (an overlay canvas) in screen pixels.
        static bool UnderMouse(Selectable selectable)
        {
            RectTransform rect = selectable.transform as RectTransform;
            Canvas canvas = selectable.GetComponentInParent<Canvas>();
            Vector3 point = new Vector3(Input.mousePosition.x, Input.mousePosition.y, selectable.transform.position.z);
            if (rect != null && canvas != null && canvas.worldCamera != null)
            {
                Ray ray = canvas.worldCamera.ScreenPointToRay(Input.mousePosition);
                float distance;
                new Plane(rect.forward, rect.position).Raycast(ray, out distance);
                point = ray.GetPoint(distance);
            }
            Vector3 local = selectable.transform.InverseTransformPoint(point);
            return rect != null && Math.Abs(local.x) <= rect.sizeDelta.x / 2f && Math.Abs(local.y) <= rect.sizeDelta.y / 2f;
        }
    }
}
