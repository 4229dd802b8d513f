/*
 * Plays configured effects and a sound when the object is enabled, but only once Primed is set.
 * PrimeAndPlay primes the components found under an object and fires each at once. OnEnable
 * ignores a second trigger in the same frame and defers the effect by 0.1 s if audio isn't ready
 * yet.
 */
using UnityEngine;
using Melbetix;
using Melbetix.SuperLucky.Effects;
using System.Collections.Generic;
using Melbetix.Unity.Audio;

public class PlayEffectOnEnable : MonoBehaviour
{
    public bool BloopIn;
    public bool Primed;
    public string Effect;
    public string Effect2;

    [SerializeField]
    private string _Sound;

    [SerializeField]
    private EffectData _effectData;

    private int _lastTriggerFrame = -1;


    public static void PrimeAndPlay(GameObject obj)
    {
        List<PlayEffectOnEnable> comps = HelperFunctions.FindComponentsInChildren<PlayEffectOnEnable>(obj.transform);
        for (int i = 0; i < comps.Count; ++i)
        {
            var comp = comps[i];
            if (comp != null)
            {
                comp.Primed = true;
                // Called directly so it plays even on an already enabled object; the frame guard
                // blocks a double play if the object's own enable fires in the same frame.
                comp.OnEnable();
            }
        }
    }

    public static void PrimeAndPlay(Transform trans)
    {
        PlayEffectOnEnable.PrimeAndPlay(trans.gameObject);
    }

    private void DoEffect()
    {
        if (BloopIn)
        {
            // Cache scale so we can set it back
            Vector3 scale = transform.localScale;

            // Play tween
            ScaleTo.PlayTween(transform, scale, 0.01f, 1.5f, 0.25f, true, false, true);
        }

        EffectUtil.PlayEffect(this, Effect, false, false);
        EffectUtil.PlayEffect(this, Effect2, false, false);

        if (_effectData != null)
        {
            _effectData.DoEffects(transform.position);
        }

        if (!string.IsNullOrEmpty(_Sound))
        {
            MelbetixAudio.PostEventAt(_Sound, transform.position);
        }


    }

    void OnEnable()
    {
        if (PlaySoundOnStart._HACK_LOADING_DIORAMA)
        {
            return;
        }

        if (Primed && Time.frameCount != _lastTriggerFrame)
        {
            // Stamped before choosing the delayed path, so a same-frame repeat is blocked even
            // when DoEffect runs later.
            _lastTriggerFrame = Time.frameCount;
            if (MelbetixAudio.IsReady())
            {
                DoEffect();
            }
            else
            {
                HelperFunctions.DelayAction(this, DoEffect, 0.1f);
            }
        }
        
    }


    private void Prime()
    {
        Primed = true;
    }
}
