// Stand-in for the InControl plug-in's actions (PlayerAction, PlayerOneAxisAction, PlayerTwoAxisAction, PlayerActionSet, BindingListenOptions): bindings mapped to actions, listening for a new binding, save and load.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Newtonsoft.Json;

namespace InControl
{
    public enum BindingSourceRejectionType
    {
        None,
        DuplicateBindingOnAction,
        DuplicateBindingOnActionSet
    }

    public class BindingListenOptions
    {
        public bool IncludeControllers = true;
        public bool IncludeKeys = true;
        public bool IncludeMouseButtons;
        public bool IncludeModifiersAsFirstClassKeys;
        public Func<PlayerAction, BindingSource, bool> OnBindingFound;
        public Action<PlayerAction, BindingSource> OnBindingAdded;
        public Action<PlayerAction, BindingSource, BindingSourceRejectionType> OnBindingRejected;
    }

    // The strongest of its bindings, read from the owner set's device (the active device when it has none).
    public class PlayerAction : OneAxisInputControl, IInputControl
    {
        readonly List<BindingSource> _bindings = new List<BindingSource>();
        internal PlayerTwoAxisAction Axis;

        internal PlayerAction(string name, string locTerm, PlayerActionSet owner)
        {
            Name = name;
            LocTerm = locTerm;
            Owner = owner;
        }

        public string Name { get; private set; }
        public string LocTerm { get; private set; }
        public PlayerActionSet Owner { get; private set; }
        public ReadOnlyCollection<BindingSource> Bindings { get { return _bindings.AsReadOnly(); } }

        public void AddDefaultBinding(params Key[] keys)
        {
            AddBinding(new KeyBindingSource(keys));
        }

        public void AddDefaultBinding(InputControlType control)
        {
            AddBinding(new DeviceBindingSource(control));
        }

        public void AddDefaultBinding(Mouse control)
        {
            AddBinding(new MouseBindingSource(control));
        }

        internal void AddBinding(BindingSource binding)
        {
            if (!_bindings.Contains(binding))
            {
                _bindings.Add(binding);
            }
        }

        internal void ReplaceBinding(BindingSource old, BindingSource binding)
        {
            int index = _bindings.IndexOf(old);
            if (index < 0)
            {
                AddBinding(binding);
            }
            else
            {
                _bindings[index] = binding;
            }
        }

        internal void SetBindings(IEnumerable<BindingSource> bindings)
        {
            _bindings.Clear();
            _bindings.AddRange(bindings.Distinct());
        }

        public void ListenForBindingReplacing(BindingSource binding)
        {
            Owner.Listen(this, binding);
        }

        public void StopListeningForBinding()
        {
            if (Owner.Listening == this)
            {
                Owner.Listen(null, null);
            }
        }

        internal override float Read(bool previous)
        {
            InputManager.Update();
            var device = Owner.Device ?? InputManager.ActiveDevice;
            float value = 0f;
            foreach (var binding in _bindings)
            {
                float bindingValue = binding.GetValue(device, previous);
                if (bindingValue > value)
                {
                    value = bindingValue;
                    if (!previous)
                    {
                        Owner.LastInputTypeSeen = binding.BindingSourceType;
                        if (Axis != null)
                        {
                            Axis.LastInputTypeSeen = binding.BindingSourceType;
                        }
                    }
                }
            }
            return value;
        }
    }

    public class PlayerOneAxisAction : OneAxisInputControl, IInputControl
    {
        public PlayerAction negativeAction;
        public PlayerAction positiveAction;

        internal PlayerOneAxisAction(PlayerAction negative, PlayerAction positive)
        {
            negativeAction = negative;
            positiveAction = positive;
        }

        public string LocTerm { get; set; }

        internal override float Read(bool previous)
        {
            return positiveAction.Read(previous) - negativeAction.Read(previous);
        }
    }

    public class PlayerTwoAxisAction : TwoAxisInputControl, IInputControl
    {
        public PlayerAction negativeXAction;
        public PlayerAction positiveXAction;
        public PlayerAction negativeYAction;
        public PlayerAction positiveYAction;
        internal BindingSourceType LastInputTypeSeen;

        internal PlayerTwoAxisAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
            : base(negativeX, positiveX, negativeY, positiveY)
        {
            negativeXAction = negativeX;
            positiveXAction = positiveX;
            negativeYAction = negativeY;
            positiveYAction = positiveY;
        }

        public string LocTerm { get; set; }

        public BindingSourceType LastInputType
        {
            get { _ = Value; return LastInputTypeSeen; }
        }
    }

    public abstract class PlayerActionSet
    {
        readonly List<PlayerAction> _actions = new List<PlayerAction>();
        internal BindingSourceType LastInputTypeSeen;
        BindingSource _replacing;
        BindingSource _found;

        protected PlayerActionSet()
        {
            ListenOptions = new BindingListenOptions();
            InputManager.ActionSets.Add(this);
        }

        public InputDevice Device { get; set; }
        internal PlayerAction Listening { get; private set; }
        public BindingListenOptions ListenOptions { get; set; }
        public ReadOnlyCollection<PlayerAction> Actions { get { return _actions.AsReadOnly(); } }

        // The kind of binding that last gave input to any action of the set.
        public BindingSourceType LastInputType
        {
            get
            {
                foreach (var action in _actions)
                {
                    _ = action.Value;
                }
                return LastInputTypeSeen;
            }
        }

        public PlayerAction CreatePlayerAction(string name, string locTerm)
        {
            var action = new PlayerAction(name, locTerm, this);
            _actions.Add(action);
            return action;
        }

        public PlayerOneAxisAction CreateOneAxisPlayerAction(PlayerAction negative, PlayerAction positive)
        {
            return new PlayerOneAxisAction(negative, positive);
        }

        public PlayerTwoAxisAction CreateTwoAxisPlayerAction(PlayerAction negativeX, PlayerAction positiveX, PlayerAction negativeY, PlayerAction positiveY)
        {
            var axis = new PlayerTwoAxisAction(negativeX, positiveX, negativeY, positiveY);
            negativeX.Axis = positiveX.Axis = negativeY.Axis = positiveY.Axis = axis;
            return axis;
        }

        public PlayerAction GetPlayerActionByName(string name)
        {
            return _actions.Find(action => action.Name == name);
        }

        public void Destroy()
        {
            InputManager.ActionSets.Remove(this);
        }

        // One line of JSON: each action's name with its bindings, e.g. {"Jump":["Key:Space","Device:Action1"]}.
        public string Save()
        {
            return JsonConvert.SerializeObject(_actions.ToDictionary(action => action.Name, action => action.Bindings.Select(binding => binding.Code)));
        }

        public void Load(string data)
        {
            var saved = JsonConvert.DeserializeObject<Dictionary<string, string[]>>(data);
            foreach (var action in _actions)
            {
                string[] codes;
                if (saved.TryGetValue(action.Name, out codes))
                {
                    action.SetBindings(codes.Select(BindingSource.Parse));
                }
            }
        }

        internal void Listen(PlayerAction action, BindingSource replacing)
        {
            Listening = action;
            _replacing = replacing;
            _found = null;
        }

        // While an action listens: a key, mouse button or control newly pressed is taken when it is released.
        internal void UpdateListening()
        {
            if (Listening == null)
            {
                return;
            }
            var device = Device ?? InputManager.ActiveDevice;
            if (_found == null)
            {
                _found = Candidates().FirstOrDefault(binding => binding.GetValue(device, false) > 0.5f && binding.GetValue(device, true) <= 0.5f);
                return;
            }
            if (_found.GetValue(device, false) > 0.5f)
            {
                return;
            }
            PlayerAction action = Listening;
            BindingSource binding = _found, replacing = _replacing;
            _found = null;
            var options = ListenOptions;
            if (options.OnBindingFound != null && !options.OnBindingFound(action, binding))
            {
                return;
            }
            Listen(null, null);
            // A binding that any action of the set already holds is rejected unless it is the one
            // being replaced. InControl allows such duplicates when its
            // AllowDuplicateBindingsPerSet option is set, and this stub has no such option.
            var owner = _actions.FirstOrDefault(other => other.Bindings.Contains(binding));
            if (owner != null && !binding.Equals(replacing))
            {
                if (options.OnBindingRejected != null)
                {
                    options.OnBindingRejected(action, binding, owner == action
                        ? BindingSourceRejectionType.DuplicateBindingOnAction : BindingSourceRejectionType.DuplicateBindingOnActionSet);
                }
                return;
            }
            action.ReplaceBinding(replacing, binding);
            if (options.OnBindingAdded != null)
            {
                options.OnBindingAdded(action, binding);
            }
        }

        IEnumerable<BindingSource> Candidates()
        {
            var options = ListenOptions;
            if (options.IncludeKeys)
            {
                foreach (Key key in Enum.GetValues(typeof(Key)))
                {
                    if (key > Key.Control && (key > Key.AltGr || options.IncludeModifiersAsFirstClassKeys))
                    {
                        yield return new KeyBindingSource(key);
                    }
                }
            }
            if (options.IncludeMouseButtons)
            {
                for (var button = Mouse.LeftButton; button <= Mouse.Button9; button++)
                {
                    yield return new MouseBindingSource(button);
                }
            }
            if (options.IncludeControllers)
            {
                foreach (InputControlType control in Enum.GetValues(typeof(InputControlType)))
                {
                    if (control != InputControlType.None)
                    {
                        yield return new DeviceBindingSource(control);
                    }
                }
            }
        }
    }
}
