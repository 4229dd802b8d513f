using System.Collections.Generic;
using System.Linq;
using InControl;
using UnityEngine;

namespace Melbetix.SuperLucky.Input
{
    /// <summary>
    /// binding -> icon texture lookup table
    /// This stores key icons with the same key string id as https://s3.amazonaws.com/docs.inscriptionstudios.net/InControlUnity/1.10/index.html?type=KeyCode
    /// Mouse icons are stored with the same string id as https://s3.amazonaws.com/docs.inscriptionstudios.net/InControlUnity/1.10/index.html?type=Mouse
    /// Icon behavior classes look up icons in the device list using the BindingSource's Command object then falls back to the key list and then to the mouse list.
    /// Format follows InControl/Shared/Bindings/DeviceBindingSource.cs -> GetIconForControl(InputControlType)
    /// </summary>
    [CreateAssetMenu]
    public class InputIconMap : ScriptableObject
    {
        [System.Serializable]
        private struct Mapping
        {
            /// <summary>
            /// hideInInspector for now to rely on serializable dictionaries like in InGame not implemented
            /// </summary>
            [HideInInspector] public string Name;

            public Texture2D Icon;

            public Mapping(string name)
            {
                this.Name = name;
                this.Icon = null;
            }
        }

        //no special format for these lists now. they're just lists of name -> ui texture mappings
        [SerializeField] List<Mapping> _deviceMappings = new List<Mapping>();
        Dictionary<string, Texture2D> _lookupTableDevice = new Dictionary<string, Texture2D>();
        [SerializeField] List<Mapping> _keyMappings = new List<Mapping>();
        Dictionary<string, Texture2D> _lookupTableKey = new Dictionary<string, Texture2D>();
        [SerializeField] List<Mapping> _mouseMappings = new List<Mapping>();
        Dictionary<string, Texture2D> _lookupTableMouse = new Dictionary<string, Texture2D>();

        void Awake()
        {
            InitializeAll();
        }

        void OnValidate()
        {
            InitializeAll();
        }

        void InitializeAll()
        {
            string[] deviceNames = System.Enum.GetNames(typeof(InControl.InputControlType));
            Initialize(deviceNames, _deviceMappings, out _lookupTableDevice);

            string[] keyNames = InControl.KeyInfo.KeyList.Select(x => x.Name).ToArray();
            Initialize(keyNames, _keyMappings, out _lookupTableKey);

            string[] mouseNames = System.Enum.GetNames(typeof(InControl.Mouse));
            Initialize(mouseNames, _mouseMappings, out _lookupTableMouse);
        }

        void Initialize(string[] ids, List<Mapping> mappings, out Dictionary<string, Texture2D> lut)
        {
            lut = mappings
                .Where(x => x.Name != null)
                .ToDictionary(x => x.Name, x => x.Icon);

            //check for new keys and create the missing mappings if any found
            //adds missing mappings preserving order of the editor list
            if (lut.Count != ids.Length)
            {
                List<Mapping> newMappings = new List<Mapping>(ids.Select(x => new Mapping(x)));

                for (int i = 0; i < newMappings.Count; i++)
                {
                    Mapping map = newMappings[i];
                    Texture2D icon;
                    if (!lut.TryGetValue(map.Name, out icon))
                    {
                        continue;
                    }
                    map.Icon = icon;
                    newMappings[i] = map;
                }

                mappings.Clear();
                mappings.AddRange(newMappings);

                //recursion is lame. this eliminates duplicate behavior
                Initialize(ids, mappings, out lut);
            }
        }

        //returns null if icon map doesn't contain icon for command
        public Texture2D GetIcon(string key)
        {
            Texture2D icon = null;

            if (_lookupTableDevice.TryGetValue(key, out icon)
                || _lookupTableKey.TryGetValue(key, out icon)
                || _lookupTableMouse.TryGetValue(key, out icon))
            {
                return icon;
            }

            return null;
        }
    }
}
