using System.Collections;
using UnityEngine;
using System.Collections.Generic;
using Melbetix.Unity;
using Melbetix.Core;

public class UIPresent : MonoBehaviour {

    public const string    HadCollectedPrefix   = "book_had_";

    public List<Renderer> Renderers = new List<Renderer>();
    public Material OnMaterial, OffMaterial;

    public Animator        TargetAnimator;
    public GameObject      Particles;
    public string          ActionTrigger        = "BookAction";
    public string          PresentID;

    public bool           _blooping;

    private void OnPresentClosed()
    {
        _blooping = false;
    }

    private void SetMaterialState(bool on)
    {
        Material m = on ? OnMaterial : OffMaterial;
        for (int i = 0; i < Renderers.Count; ++i)
        {
            Renderer r = Renderers[i];
            if (r == null)
            {
                continue;
            }

            r.sharedMaterial = m;
        }
    }

    public void CheckStatus()
    {
        // Set it to off by default
        SetMaterialState(false);

        // No PresentID? This may be a public book with an AnimationKit state control. Just ignore it!
        if (string.IsNullOrEmpty(PresentID))
        {
            return;
        }

        SaveFile save = StaticData.Get<ScoreScreenData>().ActiveSaveFile;

        // Determine if we had collected the item this round
        bool thisRound = save.HasCollectedItem(PresentID);
        // Determine if this is the first time we observed this book (blooping)
        bool stateWasSeen = save.HasCollectedItem(HadCollectedPrefix + PresentID);

        if (Particles != null) {
            Particles.SetActive(thisRound && !stateWasSeen);
        }

        if (!thisRound)
        {
            // Aww, we didn't get the image, kiddo. Back at it for your next run.
            return;
        }

        if (stateWasSeen)
        {
            // state is seen, so we've already bloopin and boppin'
            SetMaterialState(true);
        }
        else
        {
            ChoreographyController.AddLast(BloopInRoutine, this);
        }
    }

    private IEnumerator BloopInRoutine()
    {
        // Turn on the material
        SetMaterialState(true);

        // trigger the bloop
        if (TargetAnimator != null)
        {
            TargetAnimator.SetTrigger(ActionTrigger);
            _blooping = true;
        }

        // Mark the bloop down.
        StaticData.Get<ScoreScreenData>().ActiveSaveFile.CollectItem(HadCollectedPrefix + PresentID);

        // wait for the bloop to finish
        while (_blooping == true)
        {
            yield return null;
        }
    }
}
