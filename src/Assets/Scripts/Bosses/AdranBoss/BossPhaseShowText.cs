/*
 * Shows the configured text as a score flyoff at this object's position, in the set colour and
 * scale, then finishes the boss action at once.
 */
using UnityEngine;

using Melbetix.Unity;

[System.Serializable]
public class BossPhaseShowTextSettings
{
    public string Text;
    public Color Color = Color.white;
    public float TextScale = 4f;
}

public class BossPhaseShowText : BossPhaseAction<BossPhaseShowTextSettings>
{
    protected override void DoBossAction()
    {
        var settings = CurrentSettings;
        Score.Show(settings.Text, transform.position, settings.Color, settings.TextScale, prefabName: "UI/UIScoreFlyoff");

        FinishAction();
    }
}
