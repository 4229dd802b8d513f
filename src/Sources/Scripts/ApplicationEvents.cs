/*
 * Lazily creates one hidden GameObject that survives scene loads and holds a shared EventNode,
 * which any code reaches through the static Node property. Only reading Node creates that object,
 * so removing handlers or sending events before then does nothing.
 */
using System;
using UnityEngine;
using Melbetix.Unity.Events;
using Melbetix.Unity.Utility;

namespace Melbetix.SuperLucky.Global {
	public class ApplicationEvents : MonoBehaviour {
		private static ApplicationEvents _instance;
		private readonly EventNode _node = new EventNode();

		private static void EnsureInstance() {
			if (_instance == null) {
				_instance = new GameObject("_ApplicationEvents").AddComponent<ApplicationEvents>();
				DontDestroyOnLoad(_instance.gameObject);
			}
		}

		public static EventNode Node {
			get {
				EnsureInstance();
				return _instance._node;
			}
		}

		public static bool HasInstance {
			get {
				return _instance != null;
			}
		}

		public static void RemoveEventHandler<T>(Action<T> callback) {
			if (_instance == null)
				return;
			_instance._node.RemoveEventHandler(callback);
		}

		public static void SendEventThreadSafe(object e) {
			if (_instance == null)
				return;
			// Sending is queued onto the main thread, and the instance is read again when the
			// callback runs.
			ThreadSafeCallback.RunOnMainThread(() => {
				_instance._node.SendEvent(e);
			});
		}

	}
}
