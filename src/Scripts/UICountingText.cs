/*
 * Shows an optional prefix followed by an integer in a TextMeshPro text, and animates that integer
 * from a start value to an end value over a duration. A tween calls DoCount with its progress, and
 * DoCount writes the rounded in-between value through SetCount.
 */
using TMPro;
using UnityEngine;

public class UICountingText : MonoBehaviour
{
    public string Prefix;

    public TextMeshPro Text;

    private GenericTween.TweenInstance _tween;

    public bool DoneCounting
    {
        get
        {
            // Counting counts as done when no tween was ever started or the current tween has
            // completed.
            return _tween == null || _tween.IsComplete;
        }
    }

    public int StartNumber { get; private set; }

    public int EndNumber { get; private set; }

    private void DoCount(float progress)
    {
        // Example: counting from 0 to 10 at progress 0.33 lerps to 3.3, which rounds to 3.
        int currentNumber = Mathf.RoundToInt(Mathf.Lerp(StartNumber, EndNumber, progress));
        SetCount(currentNumber);
    }

    public void CountTo(int startNumber, int endNumber, float duration)
    {
        StartNumber = startNumber;
        EndNumber = endNumber;
        if (_tween != null)
        {
            // The previous tween is marked cancelled before it is replaced, because _tween only
            // keeps the newest one.
            _tween.IsCanceled = true;
        }
        _tween = GenericTween.Create(this, DoCount, duration, false);
    }

    public void CountTo(int endNumber, float duration)
    {
        CountTo(0, endNumber, duration);
    }

    public void SetCount(int currentNumber)
    {
        if (Text != null)
        {
            if (!string.IsNullOrEmpty(Prefix))
            {
                Text.text = Prefix + currentNumber;
            }
            else
            {
                Text.text = currentNumber.ToString();
            }
        }
    }
}
