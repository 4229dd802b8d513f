/*
 * On each platform action, plays a named effect, an optional sound and an optional prefab copy at
 * this object's position, but only when the object is close enough to be visually simulated.
 */
using UnityEngine;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Audio;

public class PlayEffectOnPlatformAction : TriggerOnPlatformAction {
	public const float DefaultMaximumRange = 30.0f;
	
	public bool OverrideRangeRequirement;
	public float MaximumRange = DefaultMaximumRange;
	public string EffectToPlay;
	public string SoundToPlay;
	
	public GameObject EffectReference;
	
	protected override void OnActionTrigger() {
		float maximumRange = OverrideRangeRequirement ? MaximumRange : DefaultMaximumRange;
		
		if (!HelperFunctions.ShouldVisuallySimulate(this, maximumRange)) {
			return;
		}
		
		EffectUtil.PlayEffect(this, EffectToPlay, attach:false);
		if (!string.IsNullOrEmpty(SoundToPlay)) {
			MelbetixAudio.PostEventAt(SoundToPlay, transform.position);
		}
		if (EffectReference != null) {
			var effect = Instantiate(EffectReference, transform.position, EffectReference.transform.rotation);
			var settings = effect.GetComponent<EffectSettingsComponent>();
			if (settings != null) {
				// The copy is parented here only when its settings mark it as attached, so it then
				// follows this object.
				if (settings.Settings.Attached) {
					effect.transform.parent = transform;
				}
			}
		}
	}
}
