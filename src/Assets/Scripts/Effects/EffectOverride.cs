/*
 * Maps effect event types to replacement effect names per object. Start copies the Overrides list
 * into a dictionary; GetEffect returns the mapped name, or the caller's name when the object has
 * no component or no entry.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class EffectOverride : MonoBehaviour {

	[Serializable]
	public class EffectOverridePair {
		public EffectEventType Type;
		public string Effect;
	}

	public List<EffectOverridePair> Overrides = new List<EffectOverridePair>();

	private Dictionary<EffectEventType, string> _overrides = new Dictionary<EffectEventType, string>();

	public static string GetEffect(GameObject go, EffectEventType type, string currentEffect) {
		EffectOverride over = go.GetComponent<EffectOverride>();
		string overEffect;
		if (over != null && over._overrides.TryGetValue(type, out overEffect)) {
			currentEffect = overEffect;
		}
		return currentEffect;
	}

	public void RefreshOverrides() {
		_overrides.Clear();
		for (int i = 0; i < Overrides.Count; i++) {
			// Later pairs with a duplicate type overwrite earlier ones.
			_overrides[Overrides[i].Type] = Overrides[i].Effect;
		}
	}

	private void Start() {
		RefreshOverrides();
	}
}
