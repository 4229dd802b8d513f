/*
 * Gives game code a static entry point to the audio engine singleton, forwarding each call to
 * MelbetixAudioEngine.Instance after checking that it exists. With no engine, calls fail quietly:
 * play calls return a play ID of 0, queries return false or a neutral tempo of 1.0, and stop or
 * state calls do nothing. A returned play ID is what Stop takes later, and 0 means nothing was
 * started. MelbetixAudioObject posts attached playback through MelbetixAudioObjectCall, and
 * FreeAudioObject hands objects back to the engine pool.
 */
using System;
using UnityEngine;

namespace Melbetix.Unity.Audio
{
    public static class MelbetixAudio
    {
        public const string GENERIC_STOP_EVENT = "stop";

        public delegate void OnAudioInitDelegate();

        public static OnAudioInitDelegate OnAudioInit = null;

        /// <summary>
        /// Stays false until an engine instance exists and that engine reports itself ready, so a
        /// startup coroutine can poll it each frame.
        /// </summary>
        public static bool IsReady()
        {
            var engine = MelbetixAudioEngine.Instance;
            
            if (engine == null)
            {
                return false;
            }

            return engine.IsReady();
        }

        /// <summary>
        /// Returns false rather than throwing when no engine exists, so a lookup before startup
        /// reads the same as an unknown event name.
        /// </summary>
        public static bool IsAudioEvent(string eventName)
        {
            var engine = MelbetixAudioEngine.Instance;
            
            if (engine == null)
            {
                return false;
            }

            return engine.IsAudioEvent(eventName);
        }

        /// <summary>
        /// MelbetixAudioObject uses this to post its event on its own transform. onFinish is passed
        /// to the engine unchanged, so any cleanup wrapping must already be in it.
        /// </summary>
        public static uint MelbetixAudioObjectCall(string eventName, Transform parent, Action onFinish = null)
        {
            var engine = MelbetixAudioEngine.Instance;
            
            if (engine == null)
            {
                return 0;
            }

            return engine.MelbetixAudioObjectCall(eventName, parent, onFinish);
        }
        
        /// <summary>
        /// Plays with no position or parent, returning 0 when there is no engine.
        /// </summary>
        public static uint PostEvent(string eventName, Action onFinish = null)
        {
            var engine = MelbetixAudioEngine.Instance;
            
            if (engine == null)
            {
                return 0;
            }

            return engine.PlayEvent(eventName, onFinish);
        }

        /// <summary>
        /// Starts the music automatically after fadeIn seconds
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="fadeInDuration"></param>
        public static uint PostMusicEvent(string eventName, float fadeInDuration = 0.0f)
        {
            var engine = MelbetixAudioEngine.Instance;
            
            if (engine == null)
            {
                return 0;
            }

            return engine.PlayMusicEvent(eventName, fadeInDuration);
        }

        /// <summary>
        /// Convenience overload that discards the created audio object and returns only the play
        /// ID.
        /// </summary>
        public static uint PostEventAttached(string eventName, Transform parent, Action onFinish = null)
        {
            MelbetixAudioObject po;
            return PostEventAttached(eventName, parent, out po, onFinish);
        }

        public static uint PostEventAttached(string eventName, Transform parent, out MelbetixAudioObject createdObject, Action onFinish = null)
        {
            // Set first so the out parameter has a defined value on every early return.
            createdObject = null;
            
            var engine = MelbetixAudioEngine.Instance;
            // A missing parent is treated like a missing engine: nothing plays and 0 is returned.
            if (engine == null || parent == null)
            {
                return 0;
            }
            
            return engine.PlayEventOn(eventName, parent, out createdObject, onFinish);
        }

        /// <summary>
        /// The created object is dropped here, so the caller can stop the sound only through the
        /// returned ID.
        /// </summary>
        public static uint PostEventAt(string eventName, Vector3 worldPosition, Action onFinish = null)
        {
            var engine = MelbetixAudioEngine.Instance;
            if (engine == null)
            {
                return 0;
            }

            MelbetixAudioObject pao = null;
            return engine.PlayEventAt(eventName, worldPosition, out pao, onFinish);
        }

        public static uint PostEventAt(string eventName, Vector3 worldPosition, out MelbetixAudioObject createdObject, Action onFinish = null)
        {
            var engine = MelbetixAudioEngine.Instance;
            if (engine == null)
            {
                createdObject = null;
                return 0;
            }

            return engine.PlayEventAt(eventName, worldPosition, out createdObject, onFinish);
        }

        public static void SetState(string stateGroup, string stateName)
        {
            var engine = MelbetixAudioEngine.Instance;
            if (engine != null)
            {
                engine.SetState(stateGroup, stateName);
            }
        }

        public static void SetRTPC(string rtpcName, float value, GameObject go = null)
        {
            var engine = MelbetixAudioEngine.Instance;
            if (engine != null)
            {
                engine.SetRTPCValue(rtpcName, value, go);
            }
        }

        /// <summary>
        /// Every post method returns 0 when nothing started, so stopping 0 is a no-op and callers
        /// can pass a failed result back without checking it.
        /// </summary>
        public static void Stop(uint playID, float fadeDuration = 0.0f)
        {
            if (playID == 0)
            {
                return;
            }

            var engine = MelbetixAudioEngine.Instance;
            if (engine != null)
            {
                engine.StopEvent(playID, fadeDuration);
            }
        }

        public static void StopMusic(float fadeDuration = 0.0f)
        {
            var engine = MelbetixAudioEngine.Instance;
            if (engine != null)
            {
                engine.StopMusicWithFade(fadeDuration);
            }
        }

        public static void StopAll()
        {
            var engine = MelbetixAudioEngine.Instance;
            if (engine != null)
            {
                engine.StopAll();
            }
        }

        public static void StopAll(float fadeDuration)
        {
            var engine = MelbetixAudioEngine.Instance;
            if (engine != null)
            {
                engine.StopAllWithFade(fadeDuration);
            }
        }
        
        /// <summary>
        /// Stops everything the engine plays on the given GameObject. MelbetixAudioObject.StopAll
        /// passes its own GameObject here.
        /// </summary>
        public static void StopAll(GameObject go)
        {
            var engine = MelbetixAudioEngine.Instance;
            if (engine != null)
            {
                engine.StopAllOn(go);
            }
        }

        public static void StopAllButMusic(float fadeOutLength)
        {
            var engine = MelbetixAudioEngine.Instance;
            if (engine != null)
            {
                engine.StopAllButMusic();
            }
        }

        public static void RegisterListener(GameObject listener)
        {
            var engine = MelbetixAudioEngine.Instance;
            if (engine != null)
            {
                engine.RegisterListener(listener);
            }
        }

        /// <summary>
        /// Returns 1.0, a neutral multiplier, when no engine exists. The -1 default for baselineBPM
        /// is passed to the engine unchanged.
        /// </summary>
        public static float GetNormalizedMusicPlaybackTempo(float baselineBPM = -1.0f)
        {
            var engine = MelbetixAudioEngine.Instance;
            if (engine != null)
            {
                return engine.GetNormalizedMusicPlaybackTempo(baselineBPM);
            }

            return 1.0f;
        }

        /// <summary>
        /// A null object, a destroyed GameObject or a missing engine makes this a no-op. Otherwise
        /// the object goes back to the engine's pool.
        /// </summary>
        public static void FreeAudioObject(MelbetixAudioObject audioObject)
        {
            if (audioObject == null || audioObject.gameObject == null || MelbetixAudioEngine.Instance == null)
            {
                return;
            }

            MelbetixAudioEngine.Instance.ReturnToPool(audioObject);
        }
        
        public static void ReloadLooseAudio()
        {
            var engine = MelbetixAudioEngine.Instance;          
            
            if (engine != null)
            {
                engine.ReloadLooseAudio();
            }
        }
    }
}
