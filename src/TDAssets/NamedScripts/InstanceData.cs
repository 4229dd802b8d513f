/*
 * Keeps one lazily created object per type, held by a self-created GameObject; Get ensures the
 * holder, then returns or creates the cached instance.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class InstanceData : MonoBehaviour
{
	private static InstanceData _instance;

	private Dictionary<Type, object> _instancesByType = new Dictionary<Type, object>();

	private static void EnsureInstance()
	{
		// Unity's null check is also true after the holder is destroyed, so a new holder starts
		// with an empty cache.
		if (_instance == null)
		{
			_instance = new GameObject("_InstanceData").AddComponent<InstanceData>();
		}
	}

	private T GetInternal<T>() where T : class
	{
		object value;
		if (!_instancesByType.TryGetValue(typeof(T), out value))
		{
			// Needs a public parameterless constructor; if creation throws, nothing is cached.
			value = Activator.CreateInstance<T>();
			_instancesByType[typeof(T)] = value;
		}
		return (T)value;
	}

	public static T Get<T>() where T : class
	{
		EnsureInstance();
		return _instance.GetInternal<T>();
	}
}
