/*
 * Drives the end-of-level time display and its animated reveal. CompletionRoutine hides the time
 * texts, plays a scale tween on the time root of the best active medal and triggers the reward
 * animator. It then shows the texts again and scales them in. BloopRoutine and ScaleRoutine each
 * play one scale tween, wait for it to stop running and then wait PostBloopDelay, so the steps run
 * in sequence when a caller yields on them. OnRewardWobble wobbles the controller and plays
 * WobbleCompleteEffect on it.
 */
using UnityEngine;
using TMPro;

using Melbetix.Unity.Audio;

using System.Collections;
using Melbetix.SuperLucky.Records;

public class UISetTextToTime : MonoBehaviour
{
    public TextMeshPro TimeText;
    public TextMeshPro BestTime;
    public TextMeshPro BronzeTimeText;
    public TextMeshPro SilverTimeText;
    public TextMeshPro GoldTimeText;
    public GameObject FishMedal;
    public GameObject BronzeMedal;
    public GameObject SilverMedal;
    public GameObject GoldMedal;
    public GameObject BronzeTimeRoot;
    public GameObject SilverTimeRoot;
    public GameObject GoldTimeRoot;
    public Animator RewardAnimator;
    public bool DoChoreography;
    public UIWobble WobbleController;
    public float InitialChoreographyDelay = 0.5f;
    public float PostBloopDelay = 0.25f;
    public Vector3 WobbleOnRewardSpinComplete = Vector3.up;
    public string WobbleCompleteEffect;
    public string SfxMenuAppearSuccess;
    public string SfxMenuAppearFailure;
    public string RewardEffectGold;
    public string RewardEffectSilver;
    public string RewardEffectBronze;
    public string RewardEffectFailure;

    private bool _timeIsBestTime;

    private void OnRewardWobble()
    {
        if (this.WobbleController != null)
        {
            this.WobbleController.Wobble(this.WobbleOnRewardSpinComplete);
            EffectUtil.PlayEffect(this.WobbleController, this.WobbleCompleteEffect);
        }

    }

    private IEnumerator CompletionRoutine()
    {
        yield return new WaitForSeconds(this.InitialChoreographyDelay);

        this.TimeText.gameObject.SetActive(false);
        this.BestTime.gameObject.SetActive(false);

        Transform medalTransform = null;

        // Medals are checked in the order gold, silver, bronze, so only the best active one is
        // animated. With none active, the bloop step is skipped.
        if (GoldMedal.activeSelf)
        {
            medalTransform = this.GoldTimeRoot.transform;
        }
        else if (SilverMedal.activeSelf)
        {
            medalTransform = this.SilverTimeRoot.transform;
        }
        else if (BronzeMedal.activeSelf)
        {
            medalTransform = this.BronzeTimeRoot.transform;
        }

        if (medalTransform != null)
        {
            yield return StartCoroutine(this.BloopRoutine(medalTransform));
        }


        if (this.RewardAnimator != null)
        {
            this.RewardAnimator.SetTrigger("Action");
        }


        this.TimeText.gameObject.SetActive(true);
        this.BestTime.gameObject.SetActive(true);

        // When the current time text equals the best time text, both scale together. The TimeText
        // tween is not waited on, but the routine waits for the BestTime tween, which has the same
        // duration.
        if (this.TimeText.text == this.BestTime.text)
        {
            StartCoroutine(this.ScaleRoutine(TimeText.transform));
            yield return StartCoroutine(this.ScaleRoutine(BestTime.transform));
        }
        else
        {
            yield return StartCoroutine(this.ScaleRoutine(TimeText.transform));
        }
    }

    private IEnumerator BloopRoutine(Transform trans, float duration = 0.25f, float scale = 1.5f)
    {
        AbstractGoTween scaleTween = Melbetix.SuperLucky.Effects.ScaleTo.PlayTween(trans, trans.localScale, 1.0f, scale, duration, true, true);

        // Polling the tween state keeps the coroutine alive until the tween finishes, so a caller
        // yielding on this routine resumes only after the tween plus PostBloopDelay.
        while (scaleTween.state == GoTweenState.Running)
        {
            yield return null;
        }

        yield return new WaitForSeconds(PostBloopDelay);
    }

    private IEnumerator ScaleRoutine(Transform trans, float duration = 0.25f, float scale = 1.2f)
    {
        // Differs from BloopRoutine only in passing 0.01 instead of 1.0 as the third tween
        // argument and in its default scale of 1.2.
        AbstractGoTween scaleTween = Melbetix.SuperLucky.Effects.ScaleTo.PlayTween(trans, trans.localScale, 0.01f, scale, duration, true, true);
 
        while (scaleTween.state == GoTweenState.Running)
        {
            yield return null;
        }

        yield return new WaitForSeconds(PostBloopDelay);
    }

}
