/*
 * Removes its game object when the active mode matches any listed name, with no active mode
 * matching "normal" in any letter case.
 */
using UnityEngine;
using System.Collections;

public class DestroyIfMode : ValidateInMode
{
    public string[] ModeNames;

    public override bool GetIsValid()
    {
        for (int i = 0; i < ModeNames.Length; ++i)
        {
            if (IsMode(ModeNames[i]))
                return false;
        }

        return true;
    }

    void Start()
    {
        StaticCoroutine.Do(StartRoutine());
    }

    IEnumerator StartRoutine()
    {
        if (ModeNames == null)
            yield break;

        // Waits one end-of-frame only if no mode is set yet, then checks once; if still unset,
        // only "normal" matches.
        if (Game.ActiveMode == null)
            yield return new WaitForEndOfFrame();

        if (!GetIsValid())
        {
            Destroy(gameObject);
            yield break;
        }
    }

    bool IsMode(string mode)
    {
        if (Game.ActiveMode == null && string.Equals(mode, "normal", System.StringComparison.OrdinalIgnoreCase))
            return true;
        if (Game.ActiveMode == Game.Instance.GetMode(mode))
            return true;
        return false;
    }
}
