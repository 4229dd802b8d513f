/*
 * Plays the configured effect the first time the base class reports its platform action and
 * ignores every later trigger.
 */
using UnityEngine;
using Melbetix.SuperLucky.EditorHelpers;

public class PlayOneTimeEffectOnPlatformAction : TriggerOnPlatformAction {
	public string EffectToPlay;
	
	bool _played;
	
	protected override void OnActionTrigger() {
		if (!_played) {
			EffectUtil.PlayEffect(this, EffectToPlay, attach:false);
		}
		_played = true;
	}
}
