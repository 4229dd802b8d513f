/*
 * Attaches EffectSettings to a game object so EffectSettings.Get can find them.
 */
using UnityEngine;

public class EffectSettingsComponent : MonoBehaviour {

	public EffectSettings Settings = new EffectSettings();

}
