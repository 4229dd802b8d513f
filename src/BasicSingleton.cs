/*
 * Instance creates a GameObject named "_" plus the type name carrying T on first access, and again
 * after that one is destroyed.
 */
using UnityEngine;
 
public class BasicSingleton<T> : MonoBehaviour where T : MonoBehaviour {
	private static T _instance;
	public static T Instance {
		get {
			if (_instance == null) {
				_instance = new GameObject("_" + typeof(T)).AddComponent<T>();
			}
			return _instance;
		}
	}
}
