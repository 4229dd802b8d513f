/*
 * Loads one JSON object from a config asset and keeps its settings as typed values. Load reads the
 * text through GameDB from the /Config/ folder. InternalSet then sorts each entry into an int,
 * float, bool or string dictionary by which parse succeeds first. Init wraps Load and only marks
 * the object ready after a successful load. GetValue and IsSet answer nothing before that point.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
namespace Melbetix.Unity.Config
{
    public class BasicConfigData
    {
        /// <summary>
        /// The four dictionaries share case-insensitive keys, so "Volume" and "volume" are the same
        /// setting; InternalSet puts each value in one of them according to the first parse that
        /// succeeds.
        /// </summary>
        Dictionary<string, string> _stringConfigs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, int> _intConfigs = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, float> _floatConfigs = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
        Dictionary<string, bool> _boolConfigs = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);


        private string _configFilename = "basic.cfg.json";

        /// <summary>
        /// Becomes true only after Load succeeds. A failed Init leaves it false, so Init can be
        /// called again later to retry.
        /// </summary>
        bool _initialized = false;

        public BasicConfigData(string configFileName)
        { _configFilename = configFileName; }

        // string configName -> string value
        public Dictionary<string, string> StringConfigs
        {
            get { return _stringConfigs; }
        }

        // string configName -> int value
        public Dictionary<string, int> IntConfigs
        {
            get { return _intConfigs; }
        }

        // string configName -> float value
        public Dictionary<string, float> FloatConfigs
        {
            get { return _floatConfigs; }
        }

        // string configName -> bool value
        public Dictionary<string, bool> BoolConfigs
        {
            get { return _boolConfigs; }
        }

        /// <summary>
        /// Load reads this name, so changing it after a successful Init has no effect, because Init
        /// returns early and never reloads.
        /// </summary>
        public string ConfigFilename
        {
            get { return _configFilename; }
            set
            { _configFilename = value; }
        }

        public bool Init()
        {
            if (_initialized)
            { return true; }
            if (false == Load())
            { return false; }

            _initialized = true;
            return true;
        }

        /// <summary>
        /// Returns false, storing nothing, for a missing or empty asset, unparseable JSON, or a
        /// top-level value that is not an object, such as an array.
        /// </summary>
        private bool Load()
        {
            string configFile = GameDB.LoadStringAsset("/Config/" + ConfigFilename);
            if (String.IsNullOrEmpty(configFile))
            { return false; }
            SimpleJSON.JSONNode config = GameDB.ParseJSON(configFile, false);
            if (null == config)
            { return false; }
            var node = config as SimpleJSON.JSONClass;
            if (null == node)
            { return false; }

            foreach (var entry in node)
            {
                InternalSet(entry.Key, entry.Value, true);
            }

            return true;
        }

        /// <summary>
        /// Parse order decides the type. "5" becomes int 5, "2.5" float 2.5, "1e3" float 1000 (int
        /// parsing fails, NumberStyles.Float accepts it), "true" bool, and "abc" stays a string.
        /// </summary>
        private void InternalSet(string key, string value, bool checkIfAlreadySet)
        {
            // During Load _initialized is still false, so every JSON entry is stored. A later key
            // that matches an earlier one ignoring case replaces it in the same dictionary.
            if (_initialized && checkIfAlreadySet)
            {
                if (IsSet(key))
                { return; }
            }

            int intValue;
            float floatValue;
            bool boolValue;
            if (int.TryParse(value, out intValue))
            {
                _intConfigs[key] = intValue;
            }
            else if (float.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out floatValue))
            {
                _floatConfigs[key] = floatValue;
            }
            else if (bool.TryParse(value, out boolValue))
            {
                _boolConfigs[key] = boolValue;
            }
            else
            {
                _stringConfigs[key] = value;
            }
        }


        /// <summary>
        /// Picks the dictionary from typeof(T) and converts the stored value with
        /// Convert.ChangeType. It returns true only on a hit.
        /// </summary>
        public bool GetValue<T>(string configName, ref T value)
        {
            if (!_initialized)
            { return false; }

            Type kind = typeof(T);

            if (kind == typeof(int))
            {
                if (_intConfigs.ContainsKey(configName))
                {
                    value = (T)Convert.ChangeType(_intConfigs[configName], kind);
                    return true;
                }
            }
            else if (kind == typeof(float))
            {
                // A float request falls back to the int dictionary, so "5" stored as int 5 reads
                // as 5.0f. An int request never reads a float entry.
                if (_floatConfigs.ContainsKey(configName))
                {
                    value = (T)Convert.ChangeType(_floatConfigs[configName], kind);
                    return true;
                }
                else if (_intConfigs.ContainsKey(configName))
                {
                    value = (T)Convert.ChangeType(_intConfigs[configName], kind);
                    return true;
                }
            }
            else if (kind == typeof(bool))
            {
                if (_boolConfigs.ContainsKey(configName))
                {
                    value = (T)Convert.ChangeType(_boolConfigs[configName], kind);
                    return true;
                }
            }
            else
            {
                // Every other T, string included, reads the string dictionary and is converted
                // from that text.
                if (_stringConfigs.ContainsKey(configName))
                {
                    value = (T)Convert.ChangeType(_stringConfigs[configName], kind);
                    return true;
                }
            }

            // On a miss, or before Init, the ref argument keeps the value the caller passed in.
            return false;
        }

        public bool IsSet(string configName)
        {
            if (!_initialized)
            { return false; }

            // Checks all four dictionaries, since a key's type depends on how its text parsed.
            return (_intConfigs.ContainsKey(configName) ||
                    _floatConfigs.ContainsKey(configName) ||
                    _boolConfigs.ContainsKey(configName) ||
                    _stringConfigs.ContainsKey(configName));
        }
    }
}
