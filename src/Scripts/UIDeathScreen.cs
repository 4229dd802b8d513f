/*
 * A persistent overlay that shows the lives left after a death, or a defeat screen when none
 * remain. SetState records the new state and runs SetStateRoutine. That routine activates the
 * screen, sets the life and score texts, and triggers the lives animation after
 * LivesAnimatorTriggerDelay. Hiding fades the overlay out over FadeDuration and then deactivates
 * the object. TriggerHeadChange and TriggerHideOldLifeCount are public steps called from
 * elsewhere: one makes the head angry and plays death-specific effects, the other replaces the old
 * count with the score and, on defeat, the defeat text.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Interactions;
using Melbetix.SuperLucky.Records;
using Melbetix.Unity.Audio;
using TMPro;
using UnityEngine;

public class UIDeathScreen : MonoBehaviour
{
    /// <summary>
    /// The effects to play on the head for one combination of death type and damage type.
    /// </summary>
    [Serializable]
    private class DeathEffectPair
    {
        public DeathType DeathType;

        public DamageType DamageType = DamageType.Default;

        public List<string> Effects = new List<string>();
    }

    public Material SkyboxMaterial;

    public GameObject DefeatText;

    public GameObject LivesRoot;

    public TextMeshPro NewLifeText;

    public TextMeshPro OldLifeText;

    public TextMeshPro ScoreText;

    public Animator LivesAnimator;

    public string LivesAnimatorTrigger = "Action";

    public float LivesAnimatorTriggerDelay = 1f;

    public string LifeLostEffect = "UI/Life_Lost_Particle";

    public Texture NormalHead;

    public Texture AngryHead;

    public Renderer LuckyHead;

    public float FadeDuration = 0.35f;

    public MelbetixScreenOverlay FadeOverlay;

    public GameObject ToScaleOnStart;

    [SerializeField]
    private List<DeathEffectPair> _effectPairs = new List<DeathEffectPair>();

    private bool _started;

    /// <summary>
    /// The score text's starting scale, captured once so it can be restored after the lost-life
    /// tween shrinks the text.
    /// </summary>
    private Vector3 _scoreTextScale = Vector3.one;

    public DeathScreenState State { get; private set; }

    private void Awake()
    {
        State = DeathScreenState.Hidden;
        // The screen starts inactive and survives scene loads; ShowLives activates it.
        base.gameObject.SetActive(false);
        UnityEngine.Object.DontDestroyOnLoad(base.gameObject);
    }

    public void SetHeadTexture(bool angry)
    {
        if (LuckyHead != null)
        {
            Texture headTexture = (angry ? AngryHead : NormalHead);
            // Renderer.material gives this renderer its own material instance, so the texture swap
            // doesn't affect other renderers sharing the original.
            LuckyHead.material.SetTexture("_Texture", headTexture);
        }
    }

    private void SetOverlayIntensity(float intensity)
    {
        if (FadeOverlay != null)
        {
            FadeOverlay.OverlayIntensity = intensity;
        }
    }

    public void TriggerHeadChange()
    {
        SetHeadTexture(true);
        if (OldLifeText != null)
        {
            EffectUtil.PlayCenteredEffect(OldLifeText, LifeLostEffect);
        }
        MelbetixAudio.PostEvent("Vox_DeathScreenTick");
        // The sound and the life-lost effect still play without a head; only the death effects
        // need one.
        if (LuckyHead == null)
        {
            return;
        }
        DeathType type = CheckpointManager.LastDeathType;
        DamageType damageType = CheckpointManager.LastDamageType;
        // Every pair that matches both the last death type and the last damage type plays all of
        // its effects, so several matching pairs all fire.
        for (int i = 0; i < _effectPairs.Count; i++)
        {
            DeathEffectPair effectPair = _effectPairs[i];
            if (effectPair.DeathType != type || effectPair.DamageType != damageType)
            {
                continue;
            }
            for (int j = 0; j < effectPair.Effects.Count; j++)
            {
                EffectUtil.PlayCenteredEffect(LuckyHead, effectPair.Effects[j]);
            }
        }
    }

    public void TriggerHideOldLifeCount()
    {
        if (OldLifeText != null)
        {
            OldLifeText.text = string.Empty;
        }
        if (ScoreText != null)
        {
            ScoreText.text = Score.CurrentScore.ToString();
            // Pops the score back to the scale saved in StartIfNotStarted, not to its current,
            // possibly shrunk, scale.
            ScaleTo.PlayTween(ScoreText.transform, _scoreTextScale, 0.001f, 1.5f, 0.25f, beginScaled: true, reverseProgress: false, beginActive: true);
        }
        // The defeat text appears only in the defeat state.
        if (State == DeathScreenState.ShowingDefeat && DefeatText != null)
        {
            DefeatText.gameObject.SetActive(true);
            ScaleTo.PlayTween(DefeatText.transform, DefeatText.transform.localScale, 0.001f, 1.5f, 0.25f, beginScaled: true, reverseProgress: false, beginActive: true);
        }
    }

    /// <summary>
    /// Safe to call more than once; callers can run it before Start, which waits for the object's
    /// first activation.
    /// </summary>
    public void StartIfNotStarted()
    {
        if (!_started)
        {
            _started = true;
            if (ScoreText != null)
            {
                _scoreTextScale = ScoreText.transform.localScale;
            }
        }
    }

    private void Start()
    {
        StartIfNotStarted();
    }

    private void OnDisable()
    {
        // Disabling the object while it is shown sets the state to Hidden, so the state never
        // stays visible while the object is inactive.
        if (State != DeathScreenState.Hidden)
        {
            SetState(DeathScreenState.Hidden);
        }
    }

    private void ShowLives(int count)
    {
        base.gameObject.SetActive(true);
        if (LivesRoot != null)
        {
            LivesRoot.SetActive(true);
        }
        if (DefeatText != null)
        {
            DefeatText.SetActive(false);
        }
        if (NewLifeText != null)
        {
            NewLifeText.text = string.Empty;
        }
        if (OldLifeText != null)
        {
            OldLifeText.text = count.ToString();
        }
        if (ScoreText != null)
        {
            ScoreText.text = Score.CurrentScore.ToString();
        }
        SetHeadTexture(false);
    }

    public void SetState(DeathScreenState state)
    {
        if (State != state)
        {
            State = state;
            // Runs on StaticCoroutine because this object is inactive while hidden, and Unity
            // can't start a coroutine on an inactive object.
            StaticCoroutine.Do(SetStateRoutine(State));
        }
    }

    private int GetLifeTotal()
    {
        return SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.GetIntValue();
    }

    private IEnumerator SetStateRoutine(DeathScreenState state)
    {
        int lives = GetLifeTotal();
        bool beActive = true;
        switch (state)
        {
        case DeathScreenState.ShowingLives:
            ShowLives(lives);
            if (LivesAnimator != null)
            {
                LivesAnimator.SetTrigger("Reset");
                LivesAnimator.SetTrigger("ShowLives");
            }
            break;
        case DeathScreenState.ShowingLivesLost:
            // Shows the count before the loss first: with 3 lives the old text reads 4, and after
            // the delay the new text reads 3.
            ShowLives(lives + 1);
            HelperFunctions.DelayAction(this, delegate
            {
                if (NewLifeText != null)
                {
                    NewLifeText.text = lives.ToString();
                }
                if (OldLifeText != null)
                {
                    OldLifeText.text = (lives + 1).ToString();
                }
                if (LivesAnimator != null)
                {
                    LivesAnimator.SetTrigger("Reset");
                    LivesAnimator.SetTrigger("ShowLivesLost");
                }
                if (ScoreText != null && Score.CurrentScore != 0)
                {
                    GenericTween.TweenInstance tweenInstance = GenericTween.ScaleTo(ScoreText.transform, Vector3.one * 0.001f, 0.15f, false, false);
                    // Cubic easing makes the shrink start slowly and then speed up. It runs only
                    // when there is a score to hide.
                    tweenInstance.ProgressConverter = (float t) => t * t * t;
                }
            }, LivesAnimatorTriggerDelay);
            break;
        case DeathScreenState.ShowingDefeat:
            // Defeat first shows 0, then after the delay animates from "1" to "0!".
            ShowLives(0);
            HelperFunctions.DelayAction(this, delegate
            {
                if (NewLifeText != null)
                {
                    NewLifeText.text = "0!";
                }
                if (OldLifeText != null)
                {
                    OldLifeText.text = "1";
                }
                if (LivesAnimator != null)
                {
                    LivesAnimator.SetTrigger("Reset");
                    LivesAnimator.SetTrigger("ShowLivesDefeat");
                }
                if (ScoreText != null && Score.CurrentScore != 0)
                {
                    GenericTween.TweenInstance tweenInstance = GenericTween.ScaleTo(ScoreText.transform, Vector3.one * 0.001f, 0.15f, false, false);
                    tweenInstance.ProgressConverter = (float t) => t * t * t;
                }
            }, LivesAnimatorTriggerDelay);
            break;
        // Every other state, including Hidden, takes the fade-out branch below.
        default:
            beActive = false;
            break;
        }
        if (beActive)
        {
            SetOverlayIntensity(0f);
            if (ToScaleOnStart != null)
            {
                Vector3 localScale = ToScaleOnStart.transform.localScale;
                ToScaleOnStart.transform.localScale = Vector3.one * 0.1f;
                GenericTween.ScaleTo(ToScaleOnStart.transform, localScale, 0.35f, true, true);
            }
        }
        else
        {
            // Drives SetOverlayIntensity over FadeDuration, waits for it to finish, then
            // deactivates the screen.
            GenericTween.Create(this, SetOverlayIntensity, FadeDuration, false);
            yield return new WaitForSeconds(FadeDuration);
            base.gameObject.SetActive(false);
        }
        if (FadeOverlay != null)
        {
            // The overlay is enabled only while the screen object is active.
            FadeOverlay.enabled = base.gameObject.activeSelf;
        }
    }
}
