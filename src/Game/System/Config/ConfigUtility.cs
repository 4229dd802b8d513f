/*
 * Holds editor and development settings in static, case-insensitive dictionaries, one per value
 * type, and writes them to a user config file. Init must run first, because it creates the
 * dictionaries that Set<T>, RemoveConfig and Save use. Load and Save both use the /Config/ path
 * with the same file name through GameDB. Most public mutators carry Conditional attributes, so
 * calls to them are compiled out unless UNITY_EDITOR or ALLOW_CONFIGS is defined where the call is
 * made.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
namespace Melbetix.Unity.Config
{
    public static class ConfigUtility
    {
        // (keys are case-insensitive)
        static Dictionary<string, string> _stringConfigs;
        static Dictionary<string, int> _intConfigs;
        static Dictionary<string, float> _floatConfigs;
        static Dictionary<string, bool> _boolConfigs;

        /// <summary>
        /// Until Init sets this, the dictionaries and the properties exposing them are null.
        /// Set&lt;T&gt; and RemoveConfig return without doing anything.
        /// </summary>
        static bool _initialized = false;

        //We will use these to save user data while developing and for loading default
        //configs for all dev types (debug, release, research, etc).
        static string _userConfigFilename = "user.cfg.json";

        public static Dictionary<string, string> StringConfigs
        {
            get { return _stringConfigs; }
        }

        public static Dictionary<string, int> IntConfigs
        {
            get { return _intConfigs; }
        }

        public static Dictionary<string, float> FloatConfigs
        {
            get { return _floatConfigs; }
        }

        public static Dictionary<string, bool> BoolConfigs
        {
            get { return _boolConfigs; }
        }

        /// <summary>
        /// Calling it more than once is harmless. Later calls return at once and keep the existing
        /// entries.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
        public static void Init()
        {
            if (_initialized)
            { return; }
            _stringConfigs = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            _intConfigs = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
            _floatConfigs = new Dictionary<string, float>(StringComparer.OrdinalIgnoreCase);
            _boolConfigs = new Dictionary<string, bool>(StringComparer.OrdinalIgnoreCase);
            _initialized = true;
        }

        /// <summary>
        /// Returns quietly when the file is missing or empty, is not valid JSON, or is not a JSON
        /// object at the top level.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
        public static void Load()
        {
            string configFile = GameDB.LoadStringAsset("/Config/" + _userConfigFilename);
            if (String.IsNullOrEmpty(configFile))
            { return; }

            SimpleJSON.JSONNode jsonNode = GameDB.ParseJSON(configFile, false);
            if (null == jsonNode)
            { return; }
            SimpleJSON.JSONClass jsonClass = jsonNode as SimpleJSON.JSONClass;
            if (null == jsonClass)
            { return; }

            foreach (var entry in jsonClass)
            {
            }
        }

        /// <summary>
        /// Must follow Init, because the loops read the dictionaries that Init creates. The output
        /// goes to the same path that Load reads.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
        public static void Save()
        {
            SimpleJSON.JSONClass saveObj = new SimpleJSON.JSONClass();
            // The loops run in the order bool, float, int, string. If a key sits in more than one
            // dictionary, the later loop's value overwrites the earlier one in saveObj.
            foreach (var config in _boolConfigs)
            {
                saveObj[config.Key] = new SimpleJSON.JSONData(config.Value);
            }

            foreach (var config in _floatConfigs)
            {
                saveObj[config.Key] = new SimpleJSON.JSONData(config.Value);
            }

            foreach (var config in _intConfigs)
            {
                saveObj[config.Key] = new SimpleJSON.JSONData(config.Value);
            }

            foreach (var config in _stringConfigs)
            {
                // Strings are assigned directly and become JSON string nodes. The other types are
                // wrapped in JSONData.
                saveObj[config.Key] = config.Value;
            }

            GameDB.SaveJSONAsset(saveObj, "/Config/" + _userConfigFilename);
        }

        /// <summary>
        /// Uses the same parse order as BasicConfigData.InternalSet, except that float.TryParse
        /// here uses the current culture instead of the invariant one.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
        private static void InternalSet(string key, string value, bool checkIfAlreadySet)
        {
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
            else if (float.TryParse(value, out floatValue))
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

        public static bool GetValue<T>(string configName, ref T value)
        {
            return false;
        }

        public static bool IsSet(string configName)
        {
            return false;
        }

        public static bool IsBoolSet(string configName)
        {
            return false;
        }

        [Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
        public static void Set(string configName, string value)
        {

        }

        /// <summary>
        /// Only exact int, bool, float and string are stored. For example, Set("Speed", 3) goes to
        /// the int dictionary, and a double or enum argument is ignored. Setting a key does not
        /// remove it from the other dictionaries.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
        public static void Set<T>(string configName, T value)
        {
            if (!_initialized)
            { return; }

            var valueType = typeof(T);

            if (valueType == typeof(int))
            {
                _intConfigs[configName] = (int)Convert.ChangeType(value, typeof(int));
            }
            else if (valueType == typeof(bool))
            {
                _boolConfigs[configName] = (bool)Convert.ChangeType(value, typeof(bool));
            }
            else if (valueType == typeof(float))
            {
                _floatConfigs[configName] = (float)Convert.ChangeType(value, typeof(float));
            }
            else if (valueType == typeof(string))
            {
                _stringConfigs[configName] = (string)Convert.ChangeType(value, typeof(string));
            }
        }

        /// <summary>
        /// Removes the key from the first dictionary that holds it, checked in the order bool,
        /// float, int, string. A copy of the same key in a later dictionary stays.
        /// </summary>
        [Conditional("UNITY_EDITOR"), Conditional("ALLOW_CONFIGS")]
        public static void RemoveConfig(string key)
        {
            if (!_initialized)
            { return; }

            if (_boolConfigs.ContainsKey(key))
            {
                _boolConfigs.Remove(key);
            }
            else if (_floatConfigs.ContainsKey(key))
            {
                _floatConfigs.Remove(key);
            }
            else if (_intConfigs.ContainsKey(key))
            {
                _intConfigs.Remove(key);
            }
            else if (_stringConfigs.ContainsKey(key))
            {
                _stringConfigs.Remove(key);
            }
        }
    }
}
