// One shared instance per data type that lives across scene loads (score screen data, zone lists, generation choices...), kept on a hidden object.
using System;
using System.Collections.Generic;
using UnityEngine;

public sealed class StaticData : MonoBehaviour
{
    private static StaticData _instance;

    private readonly Dictionary<Type, object> _data = new Dictionary<Type, object>();

    // False once the holder is gone, as while the game shuts down.
    public static bool HasInstance
    {
        get { return _instance != null; }
    }

    private static Dictionary<Type, object> Data
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("_StaticData");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<StaticData>();
            }
            return _instance._data;
        }
    }

    public static T Get<T>() where T : class, new()
    {
        object value;
        if (!Data.TryGetValue(typeof(T), out value))
        {
            value = new T();
            Data[typeof(T)] = value;
        }
        return (T)value;
    }

    public static void Set<T>(T value) where T : class
    {
        Data[typeof(T)] = value;
    }

    public static void Clear<T>() where T : class
    {
        Data.Remove(typeof(T));
    }
}
