/*
 * Plays a boot sequence of objects one at a time, moving on after a timer or a press of the
 * progress key. Start hides every item except the first and fades the camera in. Update waits
 * until _nextSkip has passed, shows the PressA prompt for items that need a press, then starts
 * NextItemRoutine. That routine scales the current item out, scales the next one in and sets a new
 * _nextSkip from that item's SkipDelay. After the last item the camera fades out and the next
 * level loads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Input;
using Melbetix.Unity.Audio;
using UnityEngine;

public class UIBootScene : MonoBehaviour
{
    /// <summary>
    /// One step of the sequence: the object shown for that step, the seconds before it can be
    /// skipped, and whether it advances without waiting for input.
    /// </summary>
    [Serializable]
    private class SequenceItem
    {
        public GameObject ToEnable;

        public float SkipDelay;

        public bool AutoSkip;
    }

    [SerializeField]
    private List<SequenceItem> _sequenceItems = new List<SequenceItem>();

    public ScaleTo PressA;

    private int _index;

    /// <summary>
    /// Time.time after which Update may advance; float.MaxValue while a transition is running.
    /// </summary>
    private float _nextSkip;

    private IEnumerator Start()
    {
        // Starts at 1 so the first item keeps its scene state and is the one visible at boot.
        for (int i = 1; i < _sequenceItems.Count; i++)
        {
            SequenceItem sequenceItem = _sequenceItems[i];
            if (sequenceItem.ToEnable != null)
            {
                sequenceItem.ToEnable.SetActive(false);
            }
        }
        PressA.gameObject.SetActive(false);
        // Reads index 0, so the list needs at least one item. With SkipDelay 2 at time 10, the
        // first skip becomes possible after 12.
        _nextSkip = Time.time + _sequenceItems[0].SkipDelay;
        while (CameraMotor.Instance == null)
        {
            yield return null;
        }
        yield return new WaitForEndOfFrame();
        CameraMotor.Instance.FadeIn(0.75f, 0f, overrideCurrentFade: true);
    }

    private IEnumerator NextItemRoutine()
    {
        if (PressA.gameObject.activeSelf)
        {
            PressA.DoScale(false);
            HelperFunctions.DelayAction(PressA, delegate
            {
                PressA.gameObject.SetActive(false);
            }, PressA.ScaleDuration);
            MelbetixAudio.PostEvent("Menu_Confirm");
        }
        // Every item except the last advances to the next one; the last item ends the sequence
        // instead.
        if (_index < _sequenceItems.Count - 1)
        {
            SequenceItem lastItem = _sequenceItems[_index];
            if (lastItem.ToEnable != null)
            {
                Transform t = lastItem.ToEnable.transform;
                ScaleTo.PlayTween(t, t.localScale, 0.01f, 1.2f, 0.35f, beginScaled: false, reverseProgress: false, beginActive: true);
                // Waits the same 0.35 s as the tween, so the old item is deactivated only after it
                // has scaled out.
                yield return new WaitForSeconds(0.35f);
                t.gameObject.SetActive(false);
            }
            _index++;
            SequenceItem currentItem = _sequenceItems[_index];
            if (currentItem.ToEnable != null)
            {
                currentItem.ToEnable.SetActive(true);
                Transform currentTransform = currentItem.ToEnable.transform;
                ScaleTo.PlayTween(currentTransform, currentTransform.localScale, 0.01f, 1.2f, 0.35f, beginScaled: true, reverseProgress: false, beginActive: true);
            }
            _nextSkip = Time.time + currentItem.SkipDelay;
        }
        else
        {
            // _nextSkip stays at float.MaxValue on this path, so Update never starts another
            // transition while the level loads.
            CameraMotor.Instance.FadeOut(1f, 0f, overrideCurrentFade: true);
            yield return new WaitForSeconds(1.5f);
            yield return Game.LoadNextLevelAsync();
        }
    }

    private void Update()
    {
        if (!(Time.time > _nextSkip))
        {
            return;
        }
        SequenceItem currentItem = _sequenceItems[_index];
        if (!PressA.gameObject.activeSelf && !currentItem.AutoSkip)
        {
            PressA.gameObject.SetActive(true);
            PressA.DoScale(true);
        }
        if (currentItem.AutoSkip || GlobalInputManager.IsProgressKeyDown)
        {
            // Stops Update from starting a second routine on later frames until NextItemRoutine
            // sets a new time.
            _nextSkip = float.MaxValue;
            StartCoroutine(NextItemRoutine());
        }
    }
}
