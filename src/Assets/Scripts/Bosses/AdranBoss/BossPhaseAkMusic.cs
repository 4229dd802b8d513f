/*
 * Starts a boss phase's music by posting its configured name as an audio event, skipping empty
 * names, and finishes the action immediately.
 */
using UnityEngine;

using Melbetix.Unity.Audio;

[System.Serializable]
public class BossPhaseAkMusicSettings
{
    public string MusicName;
}

public class BossPhaseAkMusic : BossPhaseAction<BossPhaseAkMusicSettings>
{
    protected override void DoBossAction()
    {
        var settings = CurrentSettings;
        if (string.IsNullOrEmpty(settings.MusicName) == false)
        {
            MelbetixAudio.PostEvent(settings.MusicName);
        }

        FinishAction();
    }
}
