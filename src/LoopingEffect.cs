// A looping sound on its own object under a parent: Play starts its event, Stop ends it (and posts the end event, if any).
using Melbetix.Unity.Audio;
using UnityEngine;

public class LoopingEffect : MonoBehaviour
{
    public string StartEvent;
    public string EndEvent;

    /// <summary>
    /// Zero means nothing is playing. Play and Stop both check it, so a second Play starts no
    /// second loop and a second Stop posts no end event.
    /// </summary>
    private uint _playId;

    public static LoopingEffect Create(string startEvent, Transform parent)
    {
        var go = new GameObject("LoopingEffect " + startEvent);
        // Passing false keeps a zero local offset, so the sound sits at the parent.
        go.transform.SetParent(parent, false);
        LoopingEffect effect = go.AddComponent<LoopingEffect>();
        effect.StartEvent = startEvent;
        return effect;
    }

    public static LoopingEffect Play(string startEvent, Transform parent)
    {
        LoopingEffect effect = Create(startEvent, parent);
        effect.Play();
        return effect;
    }

    public void Play()
    {
        if (_playId == 0 && !string.IsNullOrEmpty(StartEvent))
        {
            _playId = MelbetixAudio.PostEventAttached(StartEvent, transform);
        }
    }

    public void Stop(float fadeDuration = 0f)
    {
        if (_playId != 0)
        {
            MelbetixAudio.Stop(_playId, fadeDuration);
            _playId = 0;
            if (!string.IsNullOrEmpty(EndEvent))
            {
                // The end event is posted at a fixed position, not attached to this transform.
                MelbetixAudio.PostEventAt(EndEvent, transform.position);
            }
        }
    }

    private void OnDestroy()
    {
        // Destroying this object or its parent ends the loop at once, with no fade.
        Stop();
    }
}
