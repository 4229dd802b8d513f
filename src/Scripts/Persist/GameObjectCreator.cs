using UnityEngine;

using System;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Storage;

namespace Melbetix.Unity.Persist
{
	/// <summary>
	/// Creates GameObjects from loaded resources for instantiation by different classes.
	/// </summary>
	public static class GameObjectCreator
	{
		/// <summary>
		/// Create a new GameObject
		/// </summary>
		/// <param name="objectName">Name of the resource</param>
		/// <returns>Newly-created GameObject</returns>
		public static GameObject Create(
				string objectName,
				Vector3 position,
				Quaternion rotation)
		{
			UnityEngine.Object loaded = ResourceLoader.Load(objectName);
			if (loaded == null)
			{
				DebugMelbetix.LogErrorFormat("Failed to load a resource named: {0}", objectName);
				return null;
			}

			return UnityEngine.Object.Instantiate(loaded, position, rotation) as GameObject;
		}
	}
}
