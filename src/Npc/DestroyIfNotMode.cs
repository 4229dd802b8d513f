/*
 * Destroys its game object once a mode is active and it is not the one named by RequiredMode; an
 * empty name keeps it.
 */
using UnityEngine;
using System.Collections;

public class DestroyIfNotMode : ValidateInMode
{
    public string RequiredMode;

    public override bool GetIsValid()
    {
        if (string.IsNullOrEmpty(RequiredMode) ||
            Game.ActiveMode == null ||
            Game.ActiveMode == Game.Instance.GetMode(RequiredMode))
        {
            return true;
        }

        return false;
    }

    void Start()
    {
        StaticCoroutine.Do(DoStart());
    }

    IEnumerator DoStart()
    {
        if (string.IsNullOrEmpty(RequiredMode))
            yield break;

        // Polls every frame, whereas GetIsValid treats no active mode as valid.
        while (Game.ActiveMode == null)
            yield return null;

        if (Game.ActiveMode != Game.Instance.GetMode(RequiredMode))
        {
            Destroy(gameObject);
        }
    }
}
