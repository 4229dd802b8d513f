/*
 * When the base class reports its platform action, this plays a one-shot effect and starts a
 * looping sound. The loop stops when a separate StopActionType action arrives or when the
 * component is disabled. The loop is created once and reused on later triggers.
 */
using UnityEngine;
using Melbetix.SuperLucky.EditorHelpers;

public class LoopSoundOnPlatformAction : TriggerOnPlatformAction {
	public const float DefaultMaximumRange = 30.0f;
	
	public bool OverrideRangeRequirement;
	public float MaximumRange = DefaultMaximumRange;
	public string EffectToPlay;
	public string SoundToPlay;

    public PlatformActionType StopActionType;
    private LoopingEffect _loopingEffect;

    protected override void OnPlatformAction(PlatformActionEvent e) {
        base.OnPlatformAction(e);

        if (e.ActionType == StopActionType) {
            OnStopAction();
        }
    }

	protected override void OnActionTrigger() {
		// Without the override flag, the fixed 30-unit range is used and MaximumRange is ignored.
		float maximumRange = OverrideRangeRequirement ? MaximumRange : DefaultMaximumRange;
		
		if (!HelperFunctions.ShouldVisuallySimulate(this, maximumRange)) {
			return;
		}
		
        EffectUtil.PlayEffect(this, EffectToPlay, attach: false);               

        if (_loopingEffect == null)
        {
            _loopingEffect = LoopingEffect.Create(SoundToPlay, transform);
        }

        _loopingEffect.Play();
	}

    private void OnStopAction()
    {
        if (_loopingEffect == null) { return; }
        _loopingEffect.Stop();
    }

    private void OnDisable()
    {
        OnStopAction();
    }
}
