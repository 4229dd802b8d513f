using System;
using System.Collections.Generic;
using UnityEngine;

// Sets Time.timeScale from the modifiers in play: each has an owner (gone when the owner is destroyed), a scale,
// a priority (the lowest number wins) and an optional condition; slow-downs and tweens are timed modifiers.
public static class TimeController
{
    private class Modifier
    {
        public object Owner;
        public Func<float> Scale;
        public int Priority;
        public Func<bool> IsActive;
        public float EndTime = -1f;
    }

    private class Driver : MonoBehaviour
    {
        private void Update()
        {
            Apply();
        }
    }

    private static readonly List<Modifier> _modifiers = new List<Modifier>();
    private static Driver _driver;

    public static void AddModifier(object owner, float scale, int priority)
    {
        AddModifier(owner, () => scale, priority, null);
    }

    public static void AddModifier(object owner, Func<float> scale, int priority, Func<bool> isActive)
    {
        Add(new Modifier { Owner = owner, Scale = scale, Priority = priority, IsActive = isActive });
    }

    // Holds time at the scale for the duration, then eases back to normal over easeOut seconds.
    public static void SlowTime(float scale, float duration, float easeOut = 0f)
    {
        float start = Time.realtimeSinceStartup;
        Add(new Modifier
        {
            Scale = () =>
            {
                float t = Time.realtimeSinceStartup - start - duration;
                return t <= 0f || easeOut <= 0f ? scale : Mathf.Lerp(scale, 1f, t / easeOut);
            },
            EndTime = start + duration + easeOut
        });
    }

    // Moves the time scale from start to end over the duration.
    public static void TweenTime(float startScale, float endScale, float duration)
    {
        float start = Time.realtimeSinceStartup;
        Add(new Modifier
        {
            Scale = () => duration <= 0f ? endScale : Mathf.Lerp(startScale, endScale, (Time.realtimeSinceStartup - start) / duration),
            EndTime = start + duration
        });
    }

    public static bool IsGamePaused()
    {
        return Time.timeScale <= 0.001f;
    }

    private static void Add(Modifier modifier)
    {
        _modifiers.Add(modifier);
        if (_driver == null)
        {
            var go = new GameObject("TimeController");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _driver = go.AddComponent<Driver>();
        }
        Apply();
    }

    private static void Apply()
    {
        float now = Time.realtimeSinceStartup;
        Modifier best = null;
        for (int i = _modifiers.Count - 1; i >= 0; i--)
        {
            Modifier m = _modifiers[i];
            var unityOwner = m.Owner as UnityEngine.Object;
            bool ownerGone = m.Owner != null && unityOwner is UnityEngine.Object && unityOwner == null;
            if (ownerGone || (m.EndTime >= 0f && now >= m.EndTime))
            {
                _modifiers.RemoveAt(i);
                continue;
            }
            if ((m.IsActive == null || m.IsActive()) && (best == null || m.Priority <= best.Priority))
            {
                best = m;
            }
        }
        Time.timeScale = best != null ? best.Scale() : 1f;
    }
}
