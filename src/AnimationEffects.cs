// Receives an animated object's key-frame events (KeyFrame, PlayEffect, PlaySound): plays the named effect or sound on the
// object (a StringReplacements beside it may swap sound names), tells AnimationCallback listeners, and StopAll ends them.
using System.Collections.Generic;
using Melbetix.Unity.Audio;
using UnityEngine;

public class AnimationEffects : MonoBehaviour
{
    public delegate void AnimationEventDelegate(string eventName);

    public AnimationEventDelegate AnimationCallback;

    private readonly List<uint> _sounds = new List<uint>();
    private readonly List<GameObject> _effects = new List<GameObject>();

    public void KeyFrame(string eventName)
    {
        if (AnimationCallback != null)
        {
            AnimationCallback(eventName);
        }
    }

    public void PlayEffect(string effect)
    {
        GameObject instance = EffectUtil.PlayEffect(this, effect, true, true);
        if (instance != null)
        {
            _effects.Add(instance);
        }
        KeyFrame(effect);
    }

    public void PlaySound(string soundEvent)
    {
        StringReplacements replacements = GetComponent<StringReplacements>();
        string sound = replacements != null ? replacements.TryReplaceString(soundEvent) : soundEvent;
        _sounds.Add(MelbetixAudio.PostEventAttached(sound, transform));
        KeyFrame(soundEvent);
    }

    public void StopAll()
    {
        foreach (uint sound in _sounds)
        {
            MelbetixAudio.Stop(sound);
        }
        foreach (GameObject effect in _effects)
        {
            if (effect != null)
            {
                Destroy(effect);
            }
        }
        _sounds.Clear();
        _effects.Clear();
    }
}
