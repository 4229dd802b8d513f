/*
 * Shows a time trial's medal thresholds and its best and last times, and maps a time to a medal
 * material, where lower times are better. Medal materials and the complete-or-in-progress state
 * come from the nearest ancestor UIGameModeButton. Refresh fills the texts and sets the medal.
 * When the new best time earns a different medal than the previous best during a time trial,
 * Refresh first shows the previous medal. It then queues a routine that waits one second before
 * BloopNewPaw swaps in the new medal with an effect, a scale tween and a sound.
 */
using UnityEngine;
using System.Collections;

using TMPro;
using Melbetix.SuperLucky.Records;


public class UITimeTrialSelection : Element
{
    public TextMeshPro BronzeTimeText;
    public TextMeshPro SilverTimeText;
    public TextMeshPro GoldTimeText;
    public TextMeshPro BestTimeText;
    public TextMeshPro LastTimeText;

    public float BloopScale = 1.5f;
    public float BloopDuration = 0.25f;
    public Material BronzeMaterial;
    public Material SilverMaterial;
    public Material GoldMaterial;
    public string NewMedalEffect;

    public float LastBestTime;
    public float BestTime;
    public float LastTime;
    public float BronzeTime;
    public float SilverTime;
    public float GoldTime;

    public GameObject ContentObject;
    public GameObject ProgressObject;

    public GameObject LockedPrefab;

    public GameObject MakeLockedPrefab()
    {
        if (this.LockedPrefab == null)
        {
            return null;
        }

        GameObject lockedPrefab = Object.Instantiate(this.LockedPrefab, Vector3.zero, Quaternion.identity);
        // Passing false keeps the zero position and identity rotation as local values, so the
        // instance sits at the parent's local origin.
        lockedPrefab.transform.SetParent(this.transform.parent, false);

        return lockedPrefab;
    }

    public Material CalculateMedalMaterial(float time)
    {
        // A time of zero or less means no recorded time and gives no medal.
        if (time > 0.0f)
        {
            // Comparisons are strict. Example: with Gold 30, Silver 45 and Bronze 60, a time of 40
            // gives Silver and a time of 60 gives null.
            if (time < GoldTime)
            {
                return this.GoldMaterial;
            }
            else if (time < SilverTime)
            {
                return this.SilverMaterial;
            }
            else if (time < BronzeTime)
            {
                return this.BronzeMaterial;
            }
        }

        return null;
    }

    private void SetTimeText(TextMeshPro text, float time, bool includeFractions = true)
    {
        if (text == null)
        {
            return;
        }

        // An unset time shows blank text rather than a formatted zero.
        if(time <= 0.0f)
        {
            text.text = string.Empty;
            return;
        }

        text.text = UIScoreScreen.FormatTime(time, includeFractions);
    }

    private void SetPawRendererForTime(float time)
    {
        var modeButton = HelperFunctions.FindComponentUpwards<UIGameModeButton>(this.transform, false);

        if (modeButton != null)
        {
            modeButton.ReplaceMedalMaterials(CalculateMedalMaterial(time));
        }
    }

    public void BloopNewPaw()
    {
        this.RefreshContentState();
        this.SetPawRendererForTime(this.BestTime);

        var modeButton = HelperFunctions.FindComponentUpwards<UIGameModeButton>(this.transform, false);

        if (modeButton != null)
        {
            EffectUtil.PlayCenteredEffect(modeButton, NewMedalEffect);
            // Falls back to the button's own transform when it has no IconAnchor.
            var anchor = modeButton.IconAnchor ? modeButton.IconAnchor.transform : modeButton.transform;
            Melbetix.SuperLucky.Effects.ScaleTo.PlayTween(anchor, anchor.localScale, 1.0f, BloopScale, BloopDuration, true, false, true);
        }

        Melbetix.Unity.Audio.MelbetixAudio.PostEvent("UI_Mode_Time_Trial_High_Score");
    }

    private IEnumerator BloopNewPawRoutine()
    {
        yield return new WaitForSeconds(1.0f);
        this.BloopNewPaw();
    }

    private void RefreshContentState()
    {
        var modeButton = HelperFunctions.FindComponentUpwards<UIGameModeButton>(this.transform, false);

        if (modeButton != null)
        {
            // A completed mode shows the time content, and any other state shows the progress
            // object instead. If no button is found, neither object changes.
            bool complete = modeButton.ModeState == UIGameModeButton.State.Complete;

            if (this.ContentObject != null)
            {
                this.ContentObject.SetActive(complete);
            }

            if (this.ProgressObject != null)
            {
                this.ProgressObject.SetActive(!complete);
            }
        }
    }

    public void Refresh()
    {
        this.RefreshContentState();

        // Medal thresholds are shown without fractions, while best and last times include them.
        this.SetTimeText(BronzeTimeText, BronzeTime, false);
        this.SetTimeText(SilverTimeText, SilverTime, false);
        this.SetTimeText(GoldTimeText, GoldTime, false);
        this.SetTimeText(BestTimeText, BestTime);
        this.SetTimeText(LastTimeText, LastTime);

        var lastMedal = this.CalculateMedalMaterial(LastBestTime);
        var bestMedal = this.CalculateMedalMaterial(BestTime);

        // The medal change is animated only in time trial mode and only when a best time exists.
        // Example: a previous best of 50 (bronze) and a new best of 40 (silver) show bronze now
        // and swap to silver in the queued routine.
        if (lastMedal != bestMedal && this.BestTime > 0.0f && Game.ActiveMode is TimeTrialModeController)
        {
            if (lastMedal == null)
            {
                // With no previous medal, the new medal is shown right away, but the bloop is
                // still queued.
                this.SetPawRendererForTime(BestTime);
            }
            else
            {
                this.SetPawRendererForTime(LastBestTime);
            }

            // The queued routine is the one-second delay before BloopNewPaw.
            ChoreographyController.AddLast(this.BloopNewPawRoutine, this);
        }
        else
        {
            this.SetPawRendererForTime(BestTime);
        }
    }
}
