/*
 * Plays the phase's named effect on this object and finishes at once. Cancel is overridden to do
 * nothing, since the action leaves nothing running.
 */
using UnityEngine;

using Melbetix.Unity.Audio;

[System.Serializable]
public class BossPhaseEffectSettings
{
    public string EffectName;
}

public class BossPhaseEffect : BossPhaseAction<BossPhaseEffectSettings>
{
    protected override void DoBossAction()
    {
        var settings = CurrentSettings;
        EffectUtil.PlayEffect(this, settings.EffectName);

        FinishAction();
    }

    protected override void OnCancel()
    {
    }
}
