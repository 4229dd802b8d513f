/*
 * Abstract base for an audio engine singleton whose public playback, query, state and stop methods
 * are virtual placeholders returning false, 0 or null here. Awake builds an ObjectPool of audio
 * objects, 100 up front and grown by 5, created through CreateAudioObject and
 * CreateAudioObjectInternal and reset by ResetAudioObjectInternal; GetObject and ReturnToPool use
 * that pool or else create and destroy objects directly. ReloadLooseAudio indexes .wav files under
 * the streaming assets Audio/Loose folder into a static name-to-path table that TryPlayOverride
 * checks. PlayDebugAudio, compiled only under development symbols, streams a WAV into a debug
 * AudioSource through a coroutine.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using Melbetix.Core.Pool;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.Unity.Audio
{
    public abstract class MelbetixAudioEngine : MonoBehaviour
    {
        /// <summary>
        /// Initial value of _currentTempoBPM and the substitute for a negative baseline in
        /// GetNormalizedMusicPlaybackTempo.
        /// </summary>
        public const float GlobalBaselineTempoBPM = 60.0f;
        
        
        /// <summary>
        /// Cleared in OnDestroy; PlayDebugAudio and its coroutine reach the debug source through
        /// this rather than this object.
        /// </summary>
        public static MelbetixAudioEngine Instance { get; protected set; }
        [SerializeField] private AudioSource _debugAudioSource;
        
        protected int _currentBeatsPerBar;
        
        protected bool _isShuttingDown;

        protected ObjectPool<MelbetixAudioObject> _pooledObjects;
        
        /// <summary>
        /// Read only in Awake, so turning pooling off must happen before base Awake runs; GetObject
        /// and ReturnToPool then create and destroy objects directly.
        /// </summary>
        protected bool _useAudioObjectPool = true;

        protected float _currentTempoBPM = MelbetixAudioEngine.GlobalBaselineTempoBPM;

        public float CurrentTempoBPM
        {
            get { return _currentTempoBPM; }
        }
        
        /// <summary>
        /// Exposes the integer beats per bar as a float.
        /// </summary>
        public float CurrentBeatsPerBar
        {
            get { return _currentBeatsPerBar; }
        }

        public virtual bool IsReady()
        {
            return false;
        }

        public virtual bool IsAudioEvent(string eventName)
        {
            return false;
        }
        
        public virtual bool CheckEvent(uint eventID)
        {
            return false;
        }

        public virtual bool CheckEvent(uint eventID, string eventName)
        {
            return false;
        }

        public virtual void SuspendEngine(bool renderAnyways)
        {
            
        }

        public virtual void ResumeEngine()
        {
            
        }

        public virtual void LocalizeAudio()
        {
            
        }

        public virtual uint MelbetixAudioObjectCall(string eventName, Transform parent, Action onFinish)
        {
            return 0;
        }

        public virtual uint PlayEventOn(string eventName, Transform parent, out MelbetixAudioObject audioObject, Action onFinish)
        {
            audioObject = null;
            return 0;
        }

        public virtual uint PlayMusicEvent(string eventName, float fadeInDuration)
        {
            return 0;
        }

        public virtual uint PlayEventAt(string eventName, Vector3 worldPos, out MelbetixAudioObject audioObject, Action onFinish = null)
        {
            audioObject = null;
            return 0;
        }

        public virtual uint PlayEvent(string eventName, Action onFinish)
        {
            return 0;
        }

        public virtual void SetState(string stateGroup, string stateName)
        {
            
        }

        public virtual uint SetRTPCValue(string valueName, float newValue, GameObject go)
        {
            return 0;
        }

        public virtual void StopEvent(uint id, float fadeDuration)
        {
            
        }

        public virtual void StopAll()
        {
            
        }

        public virtual void StopAllWithFade(float fadeDuration)
        {
            
        }

        public virtual void StopAllOn(GameObject go)
        {
            
        }

        public virtual void StopMusicWithFade(float fadeDuration)
        {
            
        }

        public virtual  void StopAllButMusic()
        {
            
        }

        public virtual void RegisterListener(GameObject listener)
        {
            
        }

        protected virtual void Awake()
        {
            if (_useAudioObjectPool)
            {
                // Every released object passes through ResetAudioObjectInternal before going back
                // on the pool's stack.
                _pooledObjects = new ObjectPool<MelbetixAudioObject>(CreateAudioObject, ResetAudioObjectInternal, 100, 5);
            }
        }

        /// <summary>
        /// Ratio of current tempo to a baseline: at 120 BPM with baseline -1 the baseline becomes
        /// 60, giving 2. Only negative baselines are replaced; 0 goes straight into the division.
        /// </summary>
        public float GetNormalizedMusicPlaybackTempo(float baselineBPM)
        {
            if (baselineBPM < 0.0f)
            {
                baselineBPM = MelbetixAudioEngine.GlobalBaselineTempoBPM;
            }
            
            return _currentTempoBPM / baselineBPM;
        }

        // used for pooling
        MelbetixAudioObject CreateAudioObject()
        {
            // A null result is still handed to the pool; the pool's GetObject calls this factory
            // again when it pops a null.
            var audioObject = CreateAudioObjectInternal("pooled");

            if (audioObject == null)
            {
                return null;
            }
            
            // Pooled objects wait as inactive children of the engine at the world origin, since
            // position is set after parenting.
            audioObject.transform.parent = transform;
            audioObject.transform.position = Vector3.zero;
            audioObject.gameObject.SetActive(false);

            return audioObject;
        }

        protected virtual MelbetixAudioObject CreateAudioObjectInternal(string soundName = "", bool pooled = true)
        {
            return null;
        }
        
        /// <summary>
        /// Runs on every pooled release: deactivates, reparents under the engine, then lets the
        /// object clear its own state through Reset. Null is ignored.
        /// </summary>
        protected virtual void ResetAudioObjectInternal(MelbetixAudioObject pao)
        {
            if (pao == null)
            {
                return;
            }
            
            pao.gameObject.SetActive(false);
            pao.transform.parent = transform;
            pao.Reset();
        }

        public virtual void Initialize(MelbetixAudioObject pao)
        {
            
        }

        /// <summary>
        /// Pooled objects are renamed on each checkout, e.g. "hit" becomes WWise Event 'hit';
        /// unpooled ones are created with that name and pooled set to false.
        /// </summary>
        protected MelbetixAudioObject GetObject(string soundName = "generic")
        {
            var objName = string.Format("WWise Event '{0}'", soundName);
            
            MelbetixAudioObject pao = null;
            
            if (_pooledObjects != null)
            {
                pao = _pooledObjects.GetObject();
                pao.name = objName;
            }
            else
            {
                pao = CreateAudioObjectInternal(objName, false);    
            }
            
            return pao;
        }

        public void ReturnToPool(MelbetixAudioObject pao)
        {
            if (_pooledObjects != null)
            {
                _pooledObjects.ReleaseObject(pao);
            }
            else
            {
                // Without a pool, the object's GameObject is destroyed instead of kept for reuse.
                Destroy(pao.gameObject);
            }
        }

        private void OnApplicationQuit()
        {
            _isShuttingDown = true;
        }

        private void OnDestroy()
        {
            Instance = null;
        }
        
        // this function reloads all the audio loaded by debug reload, etc
        public void ReloadLooseAudio()
        {
            // Clearing first drops entries for files removed since the last scan.
            LoadedLooseAudioSources.Clear();
            
            // now add all the loose audio
            var dir = Path.Combine(Application.streamingAssetsPath, "Audio/Loose/");
            if (Directory.Exists(dir))
            {
                // Subfolders are searched too; files sharing a name in different folders share one
                // key, and the one enumerated last wins.
                var files = Directory.GetFiles(dir, "*.wav", SearchOption.AllDirectories);
                
                foreach (var f in files)
                {
                    if (string.IsNullOrEmpty(f))
                    {
                        continue;
                    }
                    
                    // Strips the extension by text replacement, so "hit.wav" becomes "hit"; the
                    // replace is case-sensitive and removes every ".wav" in the name.
                    var fileParsedWithoutExtension = Path.GetFileName(f).Replace(".wav", string.Empty);
                    
                    if (string.IsNullOrEmpty(fileParsedWithoutExtension))
                    {
                        continue;
                    }
                    
                    LoadedLooseAudioSources[fileParsedWithoutExtension] = Path.GetFullPath(f);
                }
            }   
        }

        protected bool TryPlayOverride(string eventName)
        {            
            // Only reports whether a loose file is registered under the exact, case-sensitive
            // event name; nothing is played here.
            if (LoadedLooseAudioSources.ContainsKey(eventName))
            {
                return true;    
            }
            
            return false;
        }

        /// <summary>
        /// Calls compile away entirely unless DEV_MODE, DEVELOPMENT_BUILD or UNITY_EDITOR is
        /// defined where they are made.
        /// </summary>
        [Conditional("DEV_MODE"), Conditional("DEVELOPMENT_BUILD"), Conditional("UNITY_EDITOR")]
        public static void PlayDebugAudio(string url)
        {
            if (Instance == null || Instance._debugAudioSource == null)
            {
                DebugMelbetix.LogError("No Instance or DebugAudioSource is defined");
                return;
            }
            else if (Instance._debugAudioSource.clip != null && Instance._debugAudioSource.clip.loadState == AudioDataLoadState.Loading)
            {
                DebugMelbetix.LogError("Currently loading another audio clip, please wait");
                return;
            }
            
            Instance.StartCoroutine(Instance.PlaySound(url));
        }

        private IEnumerator PlaySound(string url)
        {
            WWW request = new WWW(url);
            
            // Waits for the download to finish, then logs and stops on any error.
            yield return request;
            
            if (request.error != null)
            {
                DebugMelbetix.LogError("Error playing sound: " + request.error);
                yield break;
            }
            
            // Builds a 2D, streamed WAV clip, then polls every 0.1 seconds until it is loaded
            // before playing.
            Instance._debugAudioSource.clip = 
                request.GetAudioClip(
                    false,
                    true, 
                    AudioType.WAV);
            
            while (Instance._debugAudioSource.clip.loadState != AudioDataLoadState.Loaded)
            {
                yield return new WaitForSeconds(0.1f);
            }

            Instance._debugAudioSource.Play();
        }
        
        /// <summary>
        /// Static, so the loose-audio table is shared by every engine instance and outlives any one
        /// singleton.
        /// </summary>
        private static readonly Dictionary<string, string> LoadedLooseAudioSources = new Dictionary<string, string>();
    }
}
