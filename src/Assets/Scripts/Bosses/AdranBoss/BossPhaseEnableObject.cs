/*
 * Activates each listed object for the current phase, skipping null entries, then finishes
 * immediately. Nothing here deactivates them again, and cancelling leaves them as they are.
 */
using UnityEngine;
using System.Collections.Generic;

using Melbetix.Unity;

[System.Serializable]
public class BossPhaseEnableObjectSettings
{
    public List<GameObject> ToEnable;
}

public class BossPhaseEnableObject : BossPhaseAction<BossPhaseEnableObjectSettings>
{
    protected override void DoBossAction()
    {
        var settings = CurrentSettings;
        var toEnable = settings.ToEnable;
        for (int i = 0; i < toEnable.Count; i++)
        {
            var go = toEnable[i];
            if (go != null)
            {
                go.SetActive(true);
            }
        }

        FinishAction();
    }

    protected override void OnCancel()
    {
        
    }
}
