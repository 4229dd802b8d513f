/*
 * Shows the normal mode's high and last scores as plain integer text and plays a high-score
 * celebration. Refresh copies HighScore and CurrentScore into their text fields, so callers set
 * those fields first. Start hides the notification, and HighScoreRoutine, run as a coroutine,
 * reveals it with a sound, a springy bloop and an optional effect.
 */
using System.Collections;
using Melbetix.Unity.Audio;
using UnityEngine;
using I2.Loc;
using TMPro;

public class UINormalModeContent : Element
{
    public class NormalButtonSelectedEvent
    {
        public NormalButtonSelectedEvent(bool selected) { Selected = selected; }

        public bool Selected { get; private set; }
    }

    public int                HighScore;
    public int                CurrentScore;
    public TextMeshPro        HighScoreText;
    public TextMeshPro        LastScoreText;
    public GameObject         HighScoreNotification;
    public Transform          HighScoreEffectRoot;

    public string                     HighScoreEffect           = "HighScoreEffect";

    private string FormatScore(int score)
    {
        return score.ToString();
    }

    public IEnumerator HighScoreRoutine()
    {
        if (HighScoreNotification == null)
        {
            // Without a notification object the routine ends at once, with no sound, no effect and
            // no one-second wait.
            yield break;
        }

        // display high score and play sound
        HighScoreNotification.SetActive(true);
        MelbetixAudio.PostEvent("UI_Mode_Normal_High_Score");
        AnimationBloop.DoBloop(HighScoreNotification, AnimationBloop.BloopMode.SpawnSpringy, false);
        if (HighScoreEffectRoot != null)
        {
            EffectUtil.PlayEffect(HighScoreEffectRoot, HighScoreEffect);
        }

        // wait for final display
        yield return new WaitForSeconds(1.0f);
    }
    
    public void Refresh()
    {
        if (HighScoreText != null)
        {
            HighScoreText.text = FormatScore(HighScore);
        }
        if (LastScoreText != null)
        {
            LastScoreText.text = FormatScore(CurrentScore);
        }
    }

    void Start()
    {
        if (HighScoreNotification != null)
        {
            HighScoreNotification.SetActive(false);
        }
    }
}
