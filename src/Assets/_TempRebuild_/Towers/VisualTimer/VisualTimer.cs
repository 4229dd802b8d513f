/*
 * Counts TimeRemaining down on each unpaused frame and shows it in TimerText, rounded up to whole
 * seconds. It plays UnpauseEffect when Paused turns false, and plays TimeRunningOutEffect on each
 * newly shown second at or below TimeRunningOutDuration.
 */
using TMPro;
using UnityEngine;

public class VisualTimer : MonoBehaviour
{
    public  string TimeRunningOutEffect = "TimeRunningOut";
    public string UnpauseEffect = "MiniGame_Start_Button";
    public int      TimeRunningOutDuration = 10;
    public bool     Paused;
    public float    TimeRemaining;
    public TextMeshPro TimerText;

    private int _lastTime;
    private bool _wasPaused;
    public bool IsComplete { get { return (TimeRemaining <= 0f); } }

    private void Start()
    {
        // -1 never equals the ceiling of a non-negative time, so the first counting frame always
        // writes the text.
        _lastTime = -1;
        if (TimerText != null)
            TimerText.text = Mathf.CeilToInt(TimeRemaining).ToString();
    }
    
    private void Update()
    {

        if (Paused != _wasPaused)
        {
            _wasPaused = Paused;
            if (!Paused)
            {
                EffectUtil.PlayEffect(this, UnpauseEffect, false, false);
            }
        }

        if (!Paused)
        {
            if (TimeRemaining > 0f)
            {
                TimeRemaining -= Time.deltaTime;
                // Clamping keeps the value at exactly 0, so later frames fail the
                // greater-than-zero test and stop counting.
                if (TimeRemaining < 0f)
                {
                    TimeRemaining = 0f;
                }
                if (TimerText != null)
                {
                    int newTime = Mathf.CeilToInt(TimeRemaining);
                    // Text and the warning change only when the whole second changes. With a
                    // duration of 10, 10.4 shows 11, and dropping below 10.0 shows 10 and plays
                    // the effect once for that second. With no TimerText the warning effect never
                    // plays.
                    if (newTime != _lastTime)
                    {
                        _lastTime = newTime;
                        TimerText.text = newTime.ToString();
                        if (newTime <= TimeRunningOutDuration)
                        {
                            EffectUtil.PlayEffect(this, TimeRunningOutEffect, false, false);
                        }
                    }
                }
            }
        }
    }
}
