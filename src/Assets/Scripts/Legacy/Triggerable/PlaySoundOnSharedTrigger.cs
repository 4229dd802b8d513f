/*
 * Plays, restarts or toggles sounds each time a named shared trigger fires. OnSharedTrigger checks
 * whether the one-shot and looping sounds it last started are still active. It stops any that are,
 * with a fade, and posts StopSound. It then starts PlaySound and LoopSound, unless ToggleStartStop
 * is set and something was playing. The audio objects returned by each post are kept in fields so
 * that the next trigger and OnDestroy can check and stop them. PlayAttached chooses between
 * following this transform and playing at its position.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Audio;
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.Triggerable
{
    [AddComponentMenu("")]
    [Obsolete("Use SharedTriggerable instead")]
    public class PlaySoundOnSharedTrigger : Element
    {
        [SharedTrigger(VisualLinkType.Trigger)]
        public string SharedTriggerName;
        public bool PlayOnce;
        public string PlaySound;
        public string LoopSound;
        public string StopSound;

        [Tooltip("True: Consecutive triggers Start and Stop the sound effect. False: Consecutive triggers Restart the sound effect")]
        public bool ToggleStartStop;

        // sound accessor
        MelbetixAudioObject _playSound;
        MelbetixAudioObject _loopSound;
        MelbetixAudioObject _stopSound;
        /// <summary>
        /// Set after the first start pass. With PlayOnce, it blocks every later start, but the
        /// stop-on-trigger step still runs.
        /// </summary>
        bool _playedOnce;

        [Tooltip("Play attached to this gameObject")]
        public bool PlayAttached = true;
        [Tooltip("How long to fade out when stopping the sound")]
        public float StopFadeDuration = 0.25f;

        void Start()
        {
            Melbetix.Unity.Events.SharedTrigger.Listen(this, OnSharedTrigger, SharedTriggerName);
        }

        void OnSharedTrigger()
        {
            bool isPlaying = _playSound && _playSound.IsActive();
            bool isLooping = _loopSound && _loopSound.IsActive();
            // Example: with ToggleStartStop on and the loop active, a trigger stops the loop and
            // posts StopSound without restarting. The next trigger finds nothing active and starts
            // the sounds again.
            bool soundIsPlaying = isPlaying || isLooping;
            if (soundIsPlaying)
            {
                if (isPlaying)
                    _playSound.Stop(StopFadeDuration);
                if (isLooping)
                    _loopSound.Stop(StopFadeDuration);
                PlayAudio(StopSound, out _stopSound);
            }

            if (!ToggleStartStop || !soundIsPlaying)
            {
                if (PlayOnce == false || _playedOnce == false)
                {
                    if (!string.IsNullOrEmpty(PlaySound))
                    {
                        PlayAudio(PlaySound, out _playSound);
                    }

                    if (!string.IsNullOrEmpty(LoopSound))
                    {
                        PlayAudio(LoopSound, out _loopSound);
                    }
                    // This is set even when both sound names are empty.
                    _playedOnce = true;
                }
            }
        }

        /// <summary>
        /// An attached post follows this transform. The other branch uses only the position at the
        /// moment of the call.
        /// </summary>
        void PlayAudio(string soundName, out MelbetixAudioObject audioObject, bool playAttached)
        {
            if (playAttached)
                MelbetixAudio.PostEventAttached(soundName, this.transform, out audioObject);
            else
                MelbetixAudio.PostEventAt(soundName, this.transform.position, out audioObject);
        }

        void PlayAudio(string soundName, out MelbetixAudioObject audioObject)
        {
            PlayAudio(soundName, out audioObject, PlayAttached);
        }

        void OnDestroy()
        {
            // Stop all attached audio
            if (_playSound && _playSound.IsActive())
                _playSound.Stop(StopFadeDuration);
            if (_loopSound && _loopSound.IsActive())
                _loopSound.Stop(StopFadeDuration);
            if (_stopSound && !_stopSound.IsActive())
                _stopSound.Stop(StopFadeDuration);

            //Socket post world audio, doesn't matter where
            PlayAudio(StopSound, out _stopSound, false);
        }

        void OnDrawGizmos()
        {
            VisualLinkManager.DrawInputTrigger(this.SharedTriggerName, this);
        }
    }
}
