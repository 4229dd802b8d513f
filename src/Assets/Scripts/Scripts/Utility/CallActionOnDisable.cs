/*
 * Runs the OnDisabled callback, if one is set, whenever this component becomes disabled or
 * inactive.
 */
using UnityEngine;
 
public class CallActionOnDisable : MonoBehaviour {
	public System.Action OnDisabled;
 
	private void OnDisable() {
		if(OnDisabled != null) {
			OnDisabled();
		}
	}
}
