// Calls its owners back on each beat of the playing music (the sound engine's ON_MUSIC_BEAT), with the beat's place in the bar; rounds times to the music's beat grid.
using System;
using System.Collections;
using System.Collections.Generic;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Events;
using UnityEngine;

public class MusicClockSubscriber : MonoBehaviour
{
    /// <summary>
    /// The Owner is checked before each call, so a destroyed owner stops getting beats without
    /// being removed.
    /// </summary>
    class Callback
    {
        public UnityEngine.Object Owner;
        public Action<int> Action;
        public BeatType Beat;
    }

    const float DefaultTempoBPM = 120f;
    const int DefaultBeatsPerBar = 4;

    /// <summary>
    /// Static, so every subscriber shares one beat count and beat time.
    /// </summary>
    static float _lastBeatTime;
    static int _lastBeatFrame = -1;
    static int _beatCount;

    readonly List<Callback> _callbacks = new List<Callback>();
    bool _registered;

    /// <summary>
    /// Reuses the subscriber already on the owner's object and adds one only when there is none.
    /// </summary>
    public static MusicClockSubscriber On(Component owner)
    {
        MusicClockSubscriber subscriber = owner.GetComponent<MusicClockSubscriber>();
        return subscriber != null ? subscriber : owner.gameObject.AddComponent<MusicClockSubscriber>();
    }

    public void AddCallback(UnityEngine.Object owner, Action<int> callback, BeatType beat)
    {
        _callbacks.Add(new Callback { Owner = owner, Action = callback, Beat = beat });
        if (!_registered)
        {
            GlobalEvents.Node.RegisterEventHandler("ON_MUSIC_BEAT", OnBeat);
            _registered = true;
        }
    }

    void OnDestroy()
    {
        if (_registered && GlobalEvents.HasInstance)
            GlobalEvents.Node.RemoveEventHandler("ON_MUSIC_BEAT", OnBeat);
    }

    void OnBeat()
    {
        // Every subscriber's OnBeat runs for the same beat in one frame; only the first advances
        // the shared count.
        if (_lastBeatFrame != Time.frameCount)
        {
            _lastBeatFrame = Time.frameCount;
            _lastBeatTime = Time.time;
            _beatCount++;
        }

        int beatsPerBar = MelbetixAudioEngine.Instance != null && MelbetixAudioEngine.Instance.CurrentBeatsPerBar > 0 ? (int)MelbetixAudioEngine.Instance.CurrentBeatsPerBar : DefaultBeatsPerBar;
        // Zero-based place in the bar: with 4 beats per bar, the sixth beat gives (6-1)%4 = 1.
        int localTick = (_beatCount - 1) % beatsPerBar;
        // Loops over a copy, so a callback may add callbacks without breaking the loop.
        foreach (Callback callback in _callbacks.ToArray())
        {
            if (callback.Owner == null)
                continue;
            if (callback.Beat == BeatType.Half)
            {
                // Half beats double the ticks: the even tick comes now and the odd one half a beat
                // later.
                callback.Action(localTick * 2);
                StartCoroutine(HalfBeat(callback, localTick * 2 + 1));
            }
            else
                callback.Action(localTick);
        }
    }

    IEnumerator HalfBeat(Callback callback, int localTick)
    {
        yield return new WaitForSeconds(BeatDuration(BeatType.Half));
        if (callback.Owner != null)
            callback.Action(localTick);
    }

    public static float BeatDuration(BeatType beat)
    {
        float tempo = MelbetixAudioEngine.Instance != null && MelbetixAudioEngine.Instance.CurrentTempoBPM > 0 ? MelbetixAudioEngine.Instance.CurrentTempoBPM : DefaultTempoBPM;
        // At 120 BPM a full beat lasts 0.5 s and a half beat 0.25 s.
        return 60f / tempo * BeatTypeHelpers.GetScale(beat);
    }

    public static float TimeToNearestBeat(float time, BeatType beat)
    {
        float duration = BeatDuration(beat);
        // The grid starts at the last beat: last beat 10.0 s, 120 BPM, time 10.7 gives round(1.4)
        // = 1, so 10.5.
        return _lastBeatTime + Mathf.Round((time - _lastBeatTime) / duration) * duration;
    }

    public static float DurationToNearestBeat(float duration, BeatType beat)
    {
        float beatDuration = BeatDuration(beat);
        // Never less than one beat: 0.1 s at 120 BPM gives 0.5 s.
        return Mathf.Max(1f, Mathf.Round(duration / beatDuration)) * beatDuration;
    }
}
