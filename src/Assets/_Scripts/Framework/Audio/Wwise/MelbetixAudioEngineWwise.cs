/*
 * Runs the game's audio engine on top of the Wwise sound engine as one persistent instance. Awake
 * sets the Audio layer and rejects a second engine. It then collects known event IDs by reflection
 * and starts a coroutine that waits for readiness, posts the initialization event and applies
 * saved audio settings. Play calls check readiness and the event name. They then attach a pooled
 * audio object to a parent, place one at a point, or post through PostEventCommon, which lets
 * global handlers swap the event name and wires finish and music-sync callbacks. Update keeps the
 * listener's distance scaling in step with the active camera's IPD scale.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Global;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.Unity.Audio.Wwise
{
    public class MelbetixAudioEngineWwise : MelbetixAudioEngine
    {
        /// <summary>
        /// Update divides IPD scales above this threshold by AudioScaleAtOne; at or below it the
        /// listener scale stays 1.
        /// </summary>
        public const float AudioScaleThreshold = 20;
        public const float AudioScaleAtOne = 14;

        private const string _dialogBank = "Dialog";
        private const string _dlc2DialogBank = "DLC_02_Dialog";

        [SerializeField, Tooltip("Event to play on initialization.")]
        string _initializationEvent;

        /// <summary>
        /// One shared instance is reinitialized for every post, so handlers read its name and set
        /// Replacement during SendEvent itself.
        /// </summary>
        static AudioReplacementEvent _audioReplacementEvent = new AudioReplacementEvent(null);

        int _audioLayer;
        /// <summary>
        /// Starts at 0, so the first ready Update applies the listener scale unless the chosen
        /// scale is also 0.
        /// </summary>
        float _lastScale;

        /// <summary>
        /// Filled by SetupExistingEvents from the generated event constants; IsAudioEvent treats a
        /// name as known only if its hashed ID is here.
        /// </summary>
        HashSet<uint> _existingEvents;
        HashSet<uint> _checkedEvents;

        AkAudioListener _listener;

        /// <summary>
        /// Set while the replacement event is dispatched, so a handler that posts audio does not
        /// start a nested replacement.
        /// </summary>
        bool _blockRecursiveReplacement;
        /// <summary>
        /// Becomes true on the first Update, so IsReady stays false through Awake even when the
        /// sound engine is already initialized.
        /// </summary>
        bool _ready;

        [SerializeField, Tooltip("Make the audio objects environment aware to support reverb and other room effects.")]
        bool _audioDefaultsToEnvironmentAware = true;

        readonly string STOP_MUSIC_EVENT = "StopAllMusic";
        readonly string STOP_SFX_EVENT = "StopAllSFX";

        #region overrides

        public override bool IsReady()
        {
            return AkSoundEngine.IsInitialized() && _ready;
        }

        public override bool IsAudioEvent(string eventName)
        {
            // Names are hashed with the sound engine's ID function; before SetupExistingEvents
            // runs the set is null and every name reports false.
            uint soundId = GetIDFromString(eventName);
            return _existingEvents != null && _existingEvents.Contains(soundId);
        }

        public override bool CheckEvent(uint eventID)
        {
            return true;
        }

        public override bool CheckEvent(uint eventID, string eventName)
        {
            return true;
        }

        public override void SuspendEngine(bool renderAnyways)
        {
            AkSoundEngine.Suspend(renderAnyways);
        }

        public override void ResumeEngine()
        {
            AkSoundEngine.WakeupFromSuspend();
        }

        public override uint MelbetixAudioObjectCall(string eventName, Transform parent, Action onFinish)
        {
            if (string.IsNullOrEmpty(eventName) || !IsReady())
                return 0;

            uint soundId = GetIDFromString(eventName);
            if (CheckEvent(soundId, eventName) == false)
                return 0;

            // Posts straight onto the parent's object without a pooled audio object; parent must
            // be non-null here, unlike PlayEventOn, which checks it.
            return PostEventCommon(eventName, soundId, parent.gameObject, onFinish, false);
        }

        public override uint PlayEventOn(string eventName, Transform parent, out MelbetixAudioObject audioObject, Action onFinish)
        {
            audioObject = null;

            if (!IsReady() || parent == null)
                return 0;
            if (string.IsNullOrEmpty(eventName))
                return 0;

            uint soundId = GetIDFromString(eventName);
            if (CheckEvent(soundId, eventName) == false)
                return 0;

            // The monitor is added on demand, so every parent that receives events has one to gate
            // and track them.
            var audioMonitor = parent.GetComponent<MelbetixAudioObjectMonitor>();
            if (audioMonitor == null)
                audioMonitor = parent.gameObject.AddComponent<MelbetixAudioObjectMonitor>();

            // A refusal returns 0 before any pooled object is taken.
            if (!audioMonitor.CanPlayEvent(eventName))
                return 0;

            audioObject = GetObject(eventName);
            if (audioObject == null)
                return 0;

            // Parenting and then snapping to the parent's position makes the sound follow the
            // parent from its origin.
            audioObject.transform.parent = parent;
            audioObject.transform.position = parent.position;
            // A null callback leaves whatever OnFinish the pooled object already carries.
            if (onFinish != null)
                audioObject.OnFinish = onFinish;
            audioObject.Initialize();

            // The object is tracked under its event name before PlayAndDestroy starts it.
            audioMonitor.TrackMelbetixAudioObject(eventName, audioObject);
            return audioObject.PlayAndDestroy(eventName);
        }

        public override uint PlayMusicEvent(string eventName, float fadeInDuration)
        {
            if (string.IsNullOrEmpty(eventName) || !IsReady())
                return 0;

            uint soundId = GetIDFromString(eventName);
            if (CheckEvent(soundId, eventName) == false)
                return 0;

            MelbetixAudioObject audioObject = GetObject(eventName);
            if (audioObject == null)
                return 0;
            audioObject.Initialize();
            // Posted with isMusic true so the music-sync callbacks update tempo and raise beat and
            // bar events.
            uint playingId = PostEventCommon(eventName, soundId, audioObject.gameObject, audioObject.OnFinish, true);

            if (fadeInDuration > 0f && fadeInDuration > 0f && soundId != 0)
            {
                // Pausing at once and then resuming over the fade time produces the fade-in; e.g.
                // 1.5 seconds gives a 1500 ms resume on an exponential curve. Both actions target
                // the event ID on this audio object, not the playing ID.
                AkSoundEngine.ExecuteActionOnEvent(soundId, AkActionOnEventType.AkActionOnEventType_Pause, audioObject.gameObject, 0, AkCurveInterpolation.AkCurveInterpolation_Constant);
                AkSoundEngine.ExecuteActionOnEvent(soundId, AkActionOnEventType.AkActionOnEventType_Resume, audioObject.gameObject, (int)(1000f * fadeInDuration), AkCurveInterpolation.AkCurveInterpolation_Exp1);
            }

            return playingId;
        }

        public override uint PlayEventAt(string eventName, Vector3 worldPos, out MelbetixAudioObject audioObject, Action onFinish)
        {
            audioObject = null;

            if (!IsReady())
                return 0;
            if (string.IsNullOrEmpty(eventName))
                return 0;

            uint soundId = GetIDFromString(eventName);
            if (CheckEvent(soundId, eventName) == false)
                return 0;

            audioObject = GetObject(eventName);
            if (audioObject == null)
                return 0;

            audioObject.transform.position = worldPos;
            if (onFinish != null)
            {
                audioObject.OnFinish = () =>
                {
                    onFinish();
                };
            }
            audioObject.Initialize();
            return audioObject.PlayAndDestroy(eventName);
        }

        public override uint PlayEvent(string eventName, Action onFinish)
        {
            // With no listener anywhere the sound is placed at the world origin.
            AkAudioListener listener = GetRegisteredListener();

            MelbetixAudioObject unused = null;
            return PlayEventAt(eventName, listener != null ? listener.transform.position : Vector3.zero, out unused, onFinish);
        }

        public override void SetState(string stateGroup, string stateName)
        {
            AkSoundEngine.SetState(stateGroup, stateName);
        }

        public override uint SetRTPCValue(string valueName, float newValue, GameObject go)
        {
            // The name is hashed only for the return value; the engine itself is called with the
            // name string.
            uint soundId = GetIDFromString(valueName);
            if (CheckEvent(soundId, valueName) == false)
                return 0;

            AKRESULT result = AkSoundEngine.SetRTPCValue(valueName, newValue, go);
            return soundId;
        }

        public override void StopEvent(uint id, float fadeDuration)
        {
            // Seconds become milliseconds: 0.5 gives 500.
            AkSoundEngine.StopPlayingID(id, (int)(fadeDuration * 1000f));
        }

        public override void StopAll()
        {
            AkSoundEngine.StopAll();
        }

        public override void StopAllWithFade(float fadeDuration)
        {
            DebugMelbetix.LogError("WWise - need a fade all with duration");
            StopAll();
        }

        public override void StopAllOn(GameObject go)
        {
            // A null object is ignored instead of stopping everything.
            if (go != null)
                AkSoundEngine.StopAll(go);
        }

        public override void StopMusicWithFade(float fadeDuration)
        {
            if (fadeDuration > 0f)
            {
                DebugMelbetix.LogError("WWise - need fade music with duration.");
            }
            // Music is stopped by posting the StopAllMusic event at the listener, so it passes the
            // same readiness checks as any play.
            PlayEvent(STOP_MUSIC_EVENT, null);
        }

        public override void StopAllButMusic()
        {
            PlayEvent(STOP_SFX_EVENT, null);
        }

        public override void RegisterListener(GameObject listener)
        {
            // A missing component leaves _listener null, so GetRegisteredListener later falls back
            // to searching the scene.
            _listener = listener.GetComponent<AkAudioListener>();

            if (_listener == null)
                DebugMelbetix.LogError("No AkAudioListener attached to: " + listener.name);
        }

        public override void LocalizeAudio()
        {
            // Nothing changes until the game configuration exists.
            if (GameConfiguration.Instance == null)
                return;

            string curSfxLanguage = AkInitializer.GetCurrentLanguage();
            string curLanguage;
            // The target bank language comes from the localization term Sound_Bank_Language.
            I2.Loc.LocalizationManager.TryGetTermTranslation("Sound_Bank_Language",  out curLanguage);

            // default if not found
            if (string.IsNullOrEmpty(curLanguage))
                curLanguage = "English(US)";

            // Banks are swapped only when the target differs from the current sound engine
            // language, ignoring case; e.g. english(us) against English(US) does nothing.
            if (!string.IsNullOrEmpty(curLanguage) && !string.IsNullOrEmpty(curSfxLanguage) && string.Compare(curLanguage, curSfxLanguage, StringComparison.OrdinalIgnoreCase) != 0 )
                StartCoroutine(SwapLocalizedDialogueSoundBanks(curLanguage));
        }

        public static bool SetCurrentLanguage(string language)
        {
            // The initializer's stored language changes to the new one only after the engine
            // accepts it; on failure it is set to English(US) and false is returned.
            if (AkSoundEngine.SetCurrentLanguage(language) == AKRESULT.AK_Success)
            {
                AkInitializer.SetCurrentLanguage(language);
                return true;
            }

            DebugMelbetix.LogError("Failed to set SoundEngine Localization Language. Reverting to default language.");

            AkInitializer.SetCurrentLanguage("English(US)");
            return false;
        }

        private IEnumerator SwapLocalizedDialogueSoundBanks(string newLanguage)
        {
            // Both dialog banks are unloaded before the language switch; the second unload's
            // result decides whether that bank is loaded again afterwards.
            AkBankManager.UnloadBank(_dialogBank);
            bool dlc2BankLoaded = AkBankManager.UnloadBank(_dlc2DialogBank);

            SetCurrentLanguage(newLanguage);
            // Waits in real time, so a time scale of 0 does not stall the swap.
            yield return new WaitForSecondsRealtime(0.25f);

            AkBankManager.LoadBank(_dialogBank, false, false);

            if (dlc2BankLoaded)
                AkBankManager.LoadBank(_dlc2DialogBank, false, false);
        }

        protected AkAudioListener GetRegisteredListener()
        {
            if (_listener == null)
            {
                // The first listener found in the scene is cached; if none exists, null is
                // returned and the search repeats on the next call.
                var listeners = FindObjectsOfType(typeof(AkAudioListener)) as AkAudioListener[];
                if (listeners != null && listeners.Length > 0)
                    _listener = listeners[0];
            }

            return _listener;
        }

        protected override MelbetixAudioObject CreateAudioObjectInternal(string soundName = "", bool pooled = true)
        {
            var go = new GameObject(soundName);
            // New audio objects go on the Audio layer looked up in Awake.
            go.layer = _audioLayer;

            MelbetixAudioObject audioObject = go.AddComponent<MelbetixAudioObject>();
            AkGameObj akGameObj = go.AddComponent<AkGameObj>();
            akGameObj.Pooled = pooled;
            akGameObj.isEnvironmentAware = _audioDefaultsToEnvironmentAware;
            if (akGameObj.isEnvironmentAware)
            {
                // Unity raises trigger events only when one side has a Rigidbody; kinematic
                // without gravity keeps physics from moving the object, and the 0.25 trigger
                // sphere gives it a small volume to overlap with.
                Rigidbody rb = go.AddComponent<Rigidbody>();
                rb.isKinematic = true;
                rb.useGravity = false;
                SphereCollider sc = go.AddComponent<SphereCollider>();
                sc.radius = 0.25f;
                sc.isTrigger = true;
            }

            return audioObject;
        }

        public override void Initialize(MelbetixAudioObject pao)
        {
            if (pao == null)
                return;
            
            base.Initialize(pao);

            AkGameObj akGameObject = pao.gameObject.GetComponent<AkGameObj>();
            if (akGameObject != null)
            {
                // The flag is reapplied from the current setting before AkGameObj.Initialize, so a
                // reused pooled object follows the setting in force now.
                akGameObject.isEnvironmentAware = _audioDefaultsToEnvironmentAware;
                akGameObject.Initialize();
            }

            // Activated only after both initializations have run.
            pao.gameObject.SetActive(true);
        }

        protected override void ResetAudioObjectInternal(MelbetixAudioObject pao)
        {
            if (pao == null)
                return;

            AkGameObj akGameObject = pao.GetComponent<AkGameObj>();
            // The Wwise component is reset before the base reset runs.
            if (akGameObject != null)
                akGameObject.Reset();

            base.ResetAudioObjectInternal(pao);
        }

        #endregion

        protected override void Awake()
        {
            // The layer is found before anything else, because audio objects created later use
            // _audioLayer.
            _audioLayer = LayerMask.NameToLayer("Audio");
            gameObject.layer = _audioLayer;

            base.Awake();

            // A second engine destroys its own object and leaves the first as Instance.
            if (Instance != null)
            {
                DebugMelbetix.LogError("Tried to add an additional Melbetix Audio Engine.");
                Destroy(gameObject);
                return;
            }
            Instance = this;

            // DontDestroyOnLoad only applies to root objects, so a parented engine lives only as
            // long as its scene.
            if (transform.parent == null)
                DontDestroyOnLoad(gameObject);

            SetupExistingEvents();
            _isShuttingDown = false;

            StartCoroutine(SetupListeners());
        }

        private IEnumerator SetupListeners()
        {
            // Polls once per frame until the static readiness check passes.
            while (!MelbetixAudio.IsReady())
            {
                yield return null;
            }

            // Turns both pipeline flags off for listener indices 1 through 31; index 0, the one
            // Update scales, is left as it was.
            for (uint i = 1; i < 32; ++i)
            {
                AkSoundEngine.SetListenerPipeline(i, false, false);
            }

            MelbetixAudioObject dummy;
            // Posted on the engine's own transform; an empty event name makes PlayEventOn return
            // 0.
            PlayEventOn(_initializationEvent, transform, out dummy, null);

            // Subscribers hear of initialization only after the initialization event was posted.
            if (MelbetixAudio.OnAudioInit != null)
                MelbetixAudio.OnAudioInit();

            // Apply audio settings
            PersistentSettings.Instance.ApplyAudioSettings();
        }

        private void SetupExistingEvents()
        {
            _checkedEvents = new HashSet<uint>();
            _existingEvents = new HashSet<uint>();

            Type t = typeof(AK.EVENTS);
            FieldInfo[] fields = t.GetFields();
            foreach (FieldInfo fi in fields)
            {
                object value;
                // Const fields are read with GetRawConstantValue and static fields with GetValue;
                // only uint values are kept as event IDs.
                if (fi.IsLiteral && !fi.IsInitOnly)
                    value = fi.GetRawConstantValue();
                else
                    value = fi.GetValue(null);

                if (value.GetType() == typeof(uint))
                    _existingEvents.Add((uint)value);
            }
        }

        private void Update()
        {
            _ready = true;

            if (CameraMotor.Instance != null && CameraMotor.Instance.ReadyToGo)
            {
                // The scale source is taken in order: the active VR camera, the level's default VR
                // camera settings, the camera manager's default screen settings, else
                // AudioScaleAtOne.
                float scale = AudioScaleAtOne;
                if (GameConfiguration.InVrCameraMode())
                {
                    scale = CameraManager.Instance.GetVrCameraActiveSettings().IPDScale;
                }
                else if ((GameConfiguration.Instance.ActiveLevelSettings != null) && (GameConfiguration.Instance.ActiveLevelSettings.DefaultVrCameraSettings))
                {
                    scale = GameConfiguration.Instance.ActiveLevelSettings.DefaultVrCameraSettings.IPDScale;
                }
                else if (CameraManager.Instance.DefaultVrScreenCameraSettings != null)
                {
                    scale = CameraManager.Instance.DefaultVrScreenCameraSettings.IPDScale;
                }

                if (scale != _lastScale)
                {
                    _lastScale = scale;
                    // E.g. 28 gives 28 / 14 = 2, while 20 or 14 gives 1.
                    var audioScale = (scale > AudioScaleThreshold) ? scale / AudioScaleAtOne : 1f;

                    // Only listener 0 is scaled, and only when the chosen scale has changed.
                    AkSoundEngine.SetListenerScalingFactor(0, audioScale);
                }
            }
        }

        private uint PostEventCommon(string eventName, uint id, GameObject target, Action onFinish, bool isMusic)
        {
            // Once shutdown has begun nothing is posted and 0 is returned.
            if (_isShuttingDown)
                return 0;
            if (!_blockRecursiveReplacement)
            {
                _blockRecursiveReplacement = true;
                // Handlers may change Replacement, and the ID is rehashed from the result, so the
                // id argument is used only when replacement is blocked.
                _audioReplacementEvent.Initialize(eventName);
                GlobalEvents.Node.SendEvent(_audioReplacementEvent);
                _blockRecursiveReplacement = false;
                eventName = _audioReplacementEvent.Replacement;
                id = GetIDFromString(eventName);
            }
            // When an override plays the name, 0 is returned without posting.
            if (TryPlayOverride(eventName))
                return 0;

            AkCallbackManager.EventCallback callback = null;
            uint callbackFlags = 0;
            // When there is nothing to call back, no callback and no flags are registered.
            if (onFinish != null || isMusic)
            {
                callback = ((inCookie, inType, inInfo) =>
                {
                    // End of event runs onFinish; music posts also forward every callback to
                    // MusicCallback.
                    if (inType == AkCallbackType.AK_EndOfEvent && onFinish != null)
                        onFinish();

                    if (isMusic)
                        MusicCallback(inCookie, inType, inInfo);
                });

                if (onFinish != null)
                    callbackFlags |= (uint)AkCallbackType.AK_EndOfEvent;

                if (isMusic)
                    callbackFlags |= (uint)(AkCallbackType.AK_MusicSyncBeat | AkCallbackType.AK_MusicSyncBar | AkCallbackType.AK_MusicSyncEntry | AkCallbackType.AK_MusicSyncExit | AkCallbackType.AK_MusicSyncGrid | AkCallbackType.AK_MusicSyncPoint | AkCallbackType.AK_MusicSyncUserCue);
            }

            // Returns 0 when the engine rejects the post, the same value callers get for every
            // other failure here.
            return AkSoundEngine.PostEvent(id, target, callbackFlags, callback, null);
        }

        private void MusicCallback(System.Object in_cookie, AkCallbackType in_type, System.Object in_info)
        {
            AkCallbackManager.AkMusicSyncCallbackInfo info = in_info as AkCallbackManager.AkMusicSyncCallbackInfo;
            if (info != null)
            {
                // E.g. a beat duration of 0.5 s gives 1 / 0.5 * 60 = 120 BPM, and a 2 s bar gives
                // 2 / 0.5 = 4 beats per bar.
                _currentTempoBPM = 1.0f / info.segmentInfo.fBeatDuration * 60.0f;
                if (info.segmentInfo.fBeatDuration > 0.0f)
                    _currentBeatsPerBar = (int)(info.segmentInfo.fBarDuration / info.segmentInfo.fBeatDuration);

                // Each sync type is sent as a string event; user cues append their cue name after
                // a colon.
                if (in_type == AkCallbackType.AK_MusicSyncBeat)
                {
                    SendMusicEvent("ON_MUSIC_BEAT");
                }
                else if (in_type == AkCallbackType.AK_MusicSyncBar)
                {
                    SendMusicEvent("ON_MUSIC_BAR");
                }
                else if (in_type == AkCallbackType.AK_MusicSyncEntry)
                {
                    SendMusicEvent("ON_MUSIC_ENTRY");
                }
                else if (in_type == AkCallbackType.AK_MusicSyncExit)
                {
                    SendMusicEvent("ON_MUSIC_EXIT");
                }
                else if (in_type == AkCallbackType.AK_MusicSyncGrid)
                {
                    SendMusicEvent("ON_MUSIC_GRID");
                }
                else if (in_type == AkCallbackType.AK_MusicSyncUserCue)
                {
                    SendMusicEvent("ON_MUSIC_USER_CUE:" + info.pszUserCueName);
                }
                else if (in_type == AkCallbackType.AK_MusicSyncPoint)
                {
                    SendMusicEvent("ON_MUSIC_POINT");
                }
            }
        }

        private void SendMusicEvent(string eventName)
        {
            GlobalEvents.Node.SendStringEvent(eventName);
        }

        private uint GetIDFromString(string pszString)
        {
            return AkSoundEngine.GetIDFromString(pszString);
        }
    }
}
