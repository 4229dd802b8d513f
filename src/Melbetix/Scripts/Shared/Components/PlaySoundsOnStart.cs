using UnityEngine;
using System;
using System.Collections.Generic;
using Melbetix.Unity;
using System.Collections;

#if UNITY_EDITOR
using UnityEditor;
#endif

#if !MELBETIX_CORE_STRIP_AUDIO
using Melbetix.Unity.Audio;
using Melbetix.Unity.Debug;
#endif


/// <summary>
/// Play sound events
/// </summary>
public class PlaySoundOnStart : MonoBehaviour
{
    public static bool _HACK_LOADING_DIORAMA = false;

#if !MELBETIX_CORE_STRIP_AUDIO
    [Tooltip("Only needed by MetamapBook Scene - used to auto constructing preview music name.")]
    public bool IsMusic = false;
    public float PitchShift = 0.0f;

    [SerializeField]
    private bool _attach = true;
    [SerializeField]
    private bool _positional = true;

	[SerializeField]	
    private string _sound;
    [SerializeField]
    private string _stopSound;
    [SerializeField]
    private string _globalFadeOutTrigger;
	uint _soundID = 0;

    public void FadeOut()
    {
        Debug.LogWarning("TODO: Implement FadeOut in Wwise if needed.");
    }

    public virtual void Trigger()
    {
        if (_HACK_LOADING_DIORAMA == true)
        {
            return;
        }

        if(MelbetixAudio.IsReady() == true)
        {
            PlaySound();
        }
        else
        {
            StartCoroutine(WaitUntilWeHaveAudioSource());
        }
    }

    protected virtual void OnEnable()
    {
        Trigger();
    }

    IEnumerator WaitUntilWeHaveAudioSource()
    {
        while (MelbetixAudio.IsReady() == false)
        {
            yield return new WaitForEndOfFrame();
        }

        PlaySound();
    }

    public void PlaySound()
    {
        if (_soundID != 0)
        {
            return;
        }

        if (!String.IsNullOrEmpty(_sound))
        {
            if (_attach)
            {
                _soundID = MelbetixAudio.PostEventAttached(_sound, transform, null);
            }
            else if (_positional == true)
            {
                _soundID = MelbetixAudio.PostEventAt(_sound, transform.position, null);
            }
            else
            {
                _soundID = MelbetixAudio.PostEvent(_sound, null);
            }

            if(PitchShift != 0.0f)
            {
                DebugMelbetix.LogError("Trying to play sound event [" + _sound + "] with pitch shift.");
            }
        }
    }

    public void StopSound()
    {
        if (_soundID != 0)
        {
            MelbetixAudio.Stop(_soundID, 0f);
            _soundID = 0;
        }

        if (!String.IsNullOrEmpty(_stopSound))
        {
            if (_attach)
            {
                MelbetixAudio.PostEventAttached(_stopSound, transform, null);
            }
            else
            {
                MelbetixAudio.PostEventAt(_stopSound, transform.position, null);
            }
        }
    }
    private void OnDisable()
    {
        if (_attach)
        {
            StopSound();
        }
    }

    private void OnDestroy()
    {
        if (_attach)
        {
            StopSound();
        }
    }
#endif
}
