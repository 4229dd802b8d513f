/*
 * A credits timer that loads the next level when time runs out or the player skips. The length is
 * Duration, or the movie's duration when a movie is set. Update shows the remaining seconds and
 * lets a held progress key shorten the wait. When time runs out or a skip key is pressed, it
 * starts DoTheThing, which fades the camera out and loads the next level once.
 */
using System.Collections;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Input;
using TMPro;
using UnityEngine;

public class UICreditsSceneController : MonoBehaviour
{
    public TextMeshPro TimeRemainingText;

    public float Duration = 20f;

    public bool AllowSpeedup;

    public float SpeedUpMultiplier = 2f;

    public float FadeOutDuration = 2f;

    public MovieTexture Movie;

    private float _startTime;

    private bool _doingTheThing;

    private void Start()
    {
        _startTime = Time.time;
        if (Movie != null)
        {
            Duration = Movie.duration;
            Movie.Play();
            Movie.loop = false;
        }
    }

    private IEnumerator DoTheThing()
    {
        if (!_doingTheThing)
        {
            // The flag is set before the first yield. StartCoroutine runs the routine up to that
            // point immediately, so Update sees the flag in the same frame.
            _doingTheThing = true;
            if (CameraMotor.Instance != null)
            {
                CameraMotor.Instance.FadeOut(FadeOutDuration, 0f, overrideCurrentFade: true);
                yield return new WaitForSeconds(FadeOutDuration);
            }
            yield return Game.LoadNextLevelAsync();
        }
    }

    private void Update()
    {
        float timeRemaining = Duration - (Time.time - _startTime);
        if (TimeRemainingText != null)
        {
            // Clamped at zero and shown with one decimal place.
            TimeRemainingText.text = $"{Mathf.Max(timeRemaining, 0f):0.0}";
        }
        if (_doingTheThing)
        {
            return;
        }
        if (timeRemaining <= 0f)
        {
            StartCoroutine(DoTheThing());
        }
        else if (AllowSpeedup && GlobalInputManager.IsProgressKeyPressed)
        {
            // Moving the start time back shortens the wait: with a multiplier of 2, the remaining
            // time drops by 3 s per real second. While the key is held, the skip keys are not
            // checked.
            _startTime -= Time.deltaTime * SpeedUpMultiplier;
        }
        else if (GlobalInputManager.Action4.WasPressed || Input.GetKeyDown(KeyCode.Escape))
        {
            StartCoroutine(DoTheThing());
        }
    }
}
