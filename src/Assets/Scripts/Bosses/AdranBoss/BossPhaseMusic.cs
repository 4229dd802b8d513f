/*
 * Posts the current phase's music name as an audio event, skipping empty names, and finishes
 * immediately.
 */
using UnityEngine;

using Melbetix.Unity;
using Melbetix.Unity.Audio;

[System.Serializable]
public class BossPhaseMusicSettings
{
    public string Music;
}

public class BossPhaseMusic : BossPhaseAction<BossPhaseMusicSettings>
{
    public bool StopWhenAllPhasesComplete = true;

    private void OnAllPhasesComplete(AllBossPhasesCompleteEvent e)
    {
        if (StopWhenAllPhasesComplete == true)
        {
            Debug.LogWarning("TODO: Implement StopWhenAllPhasesComplete if needed.");
        }
    }

    protected override void Start()
    {
        base.Start();
        // Registered after the base setup, once per component, for the event raised when all boss
        // phases have completed.
        Events.RegisterEventHandler<AllBossPhasesCompleteEvent>(OnAllPhasesComplete);
    }

    protected override void DoBossAction()
    {
        var settings = CurrentSettings;
        if (string.IsNullOrEmpty(settings.Music) == false)
        {
            MelbetixAudio.PostEvent(settings.Music);
        }

        FinishAction();
    }
}
