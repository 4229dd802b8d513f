/*
 * Per-object effect flags, read through Get, which returns the settings on an
 * EffectSettingsComponent or new all-false defaults when the object has none.
 */
using System;
using UnityEngine;

[Serializable]
public class EffectSettings {

	public bool Attached;
	public bool UseSpawnerRotation;
	public bool CopySourceLayer;

	public static EffectSettings Get(GameObject obj) {
		EffectSettingsComponent comp = obj.GetComponent<EffectSettingsComponent>();
		if (comp != null) {
			return comp.Settings;
		} else {
			return new EffectSettings();
		}
	}

	public static EffectSettings Get(Component comp) {
		return Get(comp.gameObject);
	}

}
