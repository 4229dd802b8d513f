// Stand-in for the Wwise Unity integration (Audiokinetic): no audio; takes events, RTPCs, states, banks and language, logs posted events, and runs music-sync callbacks at 120 bpm, 4/4.
using System;
using System.Collections.Generic;
using UnityEngine;

public enum AKRESULT
{
    AK_Success = 1,
    AK_Fail = 2
}

[Flags]
public enum AkCallbackType
{
    AK_EndOfEvent = 0x0001,
    AK_MusicSyncBeat = 0x0100,
    AK_MusicSyncBar = 0x0200,
    AK_MusicSyncEntry = 0x0400,
    AK_MusicSyncExit = 0x0800,
    AK_MusicSyncGrid = 0x1000,
    AK_MusicSyncUserCue = 0x2000,
    AK_MusicSyncPoint = 0x4000
}

public enum AkActionOnEventType
{
    AkActionOnEventType_Pause = 1,
    AkActionOnEventType_Resume = 2
}

public enum AkCurveInterpolation
{
    AkCurveInterpolation_Exp1 = 6,
    AkCurveInterpolation_Constant = 9
}

public struct AkSegmentInfo
{
    public float fBeatDuration;
    public float fBarDuration;
}

public static class AkCallbackManager
{
    public delegate void EventCallback(object in_cookie, AkCallbackType in_type, object in_info);

    public class AkMusicSyncCallbackInfo
    {
        public uint playingID;
        public AkSegmentInfo segmentInfo;
        public string pszUserCueName = string.Empty;
    }
}

public static class AkSoundEngine
{
    public const float BeatsPerMinute = 120f;
    public const int BeatsPerBar = 4;
    private const AkCallbackType MusicSync = AkCallbackType.AK_MusicSyncBeat | AkCallbackType.AK_MusicSyncBar | AkCallbackType.AK_MusicSyncEntry;

    private class Playing
    {
        public uint playingId;
        public uint eventId;
        public GameObject gameObject;
        public AkCallbackType flags;
        public AkCallbackManager.EventCallback callback;
        public object cookie;
        public int frame;
        public float time = -1f;
        public int beats;
        public bool paused;
    }

    private static readonly List<Playing> _playing = new List<Playing>();
    private static readonly Dictionary<uint, string> _names = new Dictionary<uint, string>();
    private static readonly Dictionary<string, float> _rtpcs = new Dictionary<string, float>();
    private static readonly Dictionary<string, string> _states = new Dictionary<string, string>();
    private static string _language = "English(US)";
    private static uint _nextPlayingId;
    private static bool _suspended;
    private static AkSoundEngineRunner _runner;

    public static bool IsInitialized()
    {
        return true;
    }

    public static AKRESULT RenderAudio()
    {
        return AKRESULT.AK_Success;
    }

    public static AKRESULT Suspend(bool in_bRenderAnyway = false)
    {
        // The render flag is ignored. Suspending only makes Update return early, so no event ends
        // and no callback fires until WakeupFromSuspend.
        _suspended = true;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT WakeupFromSuspend()
    {
        _suspended = false;
        return AKRESULT.AK_Success;
    }

    // Wwise's ID of a name: the 32-bit FNV-1 hash of its lower-case form.
    public static uint GetIDFromString(string in_pszString)
    {
        var hash = 2166136261u;
        foreach (var c in in_pszString.ToLowerInvariant())
            hash = (hash * 16777619u) ^ (byte)c;
        _names[hash] = in_pszString;
        return hash;
    }

    // A sound event has no length here and ends on the next frame; an event asking for music-sync callbacks plays until stopped.
    public static uint PostEvent(uint in_eventID, GameObject in_gameObjectID, uint in_uFlags, AkCallbackManager.EventCallback in_pfnCallback, object in_pCookie)
    {
        string name;
        Debug.Log("[Wwise] PostEvent " + (_names.TryGetValue(in_eventID, out name) ? name : in_eventID.ToString()) + " on " + (in_gameObjectID != null ? in_gameObjectID.name : "null"));
        if (_runner == null)
        {
            var go = new GameObject("AkSoundEngine");
            UnityEngine.Object.DontDestroyOnLoad(go);
            _runner = go.AddComponent<AkSoundEngineRunner>();
        }
        var playing = new Playing { playingId = ++_nextPlayingId, eventId = in_eventID, gameObject = in_gameObjectID, flags = (AkCallbackType)in_uFlags, callback = in_pfnCallback, cookie = in_pCookie, frame = Time.frameCount };
        _playing.Add(playing);
        return playing.playingId;
    }

    internal static void Update(float deltaTime)
    {
        if (_suspended)
            return;
        var beat = 60f / BeatsPerMinute;
        foreach (var playing in _playing.ToArray())
        {
            var music = (playing.flags & MusicSync) != 0;
            if (!ReferenceEquals(playing.gameObject, null) && playing.gameObject == null || !music && Time.frameCount > playing.frame)
            {
                Stop(playing);
                continue;
            }
            if (!music || playing.paused)
                continue;
            if (playing.time < 0f)
            {
                playing.time = 0f;
                Send(playing, AkCallbackType.AK_MusicSyncEntry);
            }
            else
                playing.time += deltaTime;
            for (; playing.beats * beat <= playing.time && _playing.Contains(playing); playing.beats++)
            {
                if (playing.beats % BeatsPerBar == 0)
                    Send(playing, AkCallbackType.AK_MusicSyncBar);
                Send(playing, AkCallbackType.AK_MusicSyncBeat);
            }
        }
    }

    private static void Send(Playing playing, AkCallbackType type)
    {
        if ((playing.flags & type) == 0 || playing.callback == null)
            return;
        var info = new AkCallbackManager.AkMusicSyncCallbackInfo { playingID = playing.playingId };
        info.segmentInfo.fBeatDuration = 60f / BeatsPerMinute;
        info.segmentInfo.fBarDuration = info.segmentInfo.fBeatDuration * BeatsPerBar;
        // AK_EndOfEvent gets null info here, while Wwise passes an AkEventCallbackInfo. Only
        // entry, bar, beat and end-of-event are ever sent, so exit, grid, user-cue and sync-point
        // callbacks never arrive.
        playing.callback(playing.cookie, type, type == AkCallbackType.AK_EndOfEvent ? null : info);
    }

    private static void Stop(Playing playing)
    {
        if (_playing.Remove(playing))
            Send(playing, AkCallbackType.AK_EndOfEvent);
    }

    private static void StopWhere(Predicate<Playing> match)
    {
        foreach (var playing in _playing.FindAll(match))
            Stop(playing);
    }

    public static void StopPlayingID(uint in_playingID, int in_uTransitionDuration = 0)
    {
        // The transition duration is ignored: the event stops and reports its end at once instead
        // of fading out.
        StopWhere(p => p.playingId == in_playingID);
    }

    public static void StopAll()
    {
        StopWhere(p => true);
    }

    public static void StopAll(GameObject in_gameObjectID)
    {
        StopWhere(p => p.gameObject == in_gameObjectID);
    }

    public static AKRESULT ExecuteActionOnEvent(uint in_eventID, AkActionOnEventType in_ActionType, GameObject in_gameObjectID, int in_uTransitionDuration, AkCurveInterpolation in_eFadeCurve)
    {
        // The transition duration and fade curve are ignored, so pause and resume take effect at
        // once, with no fade.
        foreach (var playing in _playing.FindAll(p => p.eventId == in_eventID && p.gameObject == in_gameObjectID))
            playing.paused = in_ActionType == AkActionOnEventType.AkActionOnEventType_Pause;
        return AKRESULT.AK_Success;
    }

    public static AKRESULT RegisterGameObj(GameObject in_gameObjectID)
    {
        return AKRESULT.AK_Success;
    }

    public static AKRESULT UnregisterGameObj(GameObject in_gameObjectID)
    {
        StopAll(in_gameObjectID);
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetRTPCValue(string in_pszRtpcName, float in_value, GameObject in_gameObjectID = null)
    {
        _rtpcs[in_pszRtpcName + "@" + (in_gameObjectID != null ? in_gameObjectID.GetInstanceID() : 0)] = in_value;
        return AKRESULT.AK_Success;
    }

    // The value last set for the object, else the global one, else 0.
    public static float GetRTPCValue(string in_pszRtpcName, GameObject in_gameObjectID = null)
    {
        float value;
        if (in_gameObjectID != null && _rtpcs.TryGetValue(in_pszRtpcName + "@" + in_gameObjectID.GetInstanceID(), out value))
            return value;
        return _rtpcs.TryGetValue(in_pszRtpcName + "@0", out value) ? value : 0f;
    }

    public static AKRESULT SetState(string in_pszStateGroup, string in_pszState)
    {
        _states[in_pszStateGroup] = in_pszState;
        return AKRESULT.AK_Success;
    }

    public static string GetState(string in_pszStateGroup)
    {
        string state;
        return _states.TryGetValue(in_pszStateGroup, out state) ? state : null;
    }

    public static AKRESULT SetCurrentLanguage(string in_pszLanguageName)
    {
        _language = in_pszLanguageName;
        return AKRESULT.AK_Success;
    }

    public static string GetCurrentLanguage()
    {
        return _language;
    }

    public static AKRESULT SetListenerPipeline(uint in_uListenerID, bool in_bAudio, bool in_bMotion)
    {
        return AKRESULT.AK_Success;
    }

    public static AKRESULT SetListenerScalingFactor(uint in_uListenerID, float in_fListenerScalingFactor)
    {
        return AKRESULT.AK_Success;
    }
}

internal class AkSoundEngineRunner : MonoBehaviour
{
    private void Update()
    {
        AkSoundEngine.Update(Time.unscaledDeltaTime);
    }
}

public static class AkBankManager
{
    private static readonly HashSet<string> _loaded = new HashSet<string>();

    public static void LoadBank(string name, bool decodeBank, bool saveDecodedBank)
    {
        // The decode flags are ignored. A bank is held once however often it is loaded, so a
        // single UnloadBank frees it, unlike AkBankManager, which counts loads.
        _loaded.Add(name);
    }

    // True if the bank was loaded.
    public static bool UnloadBank(string name)
    {
        return _loaded.Remove(name);
    }

    public static bool IsLoaded(string name)
    {
        return _loaded.Contains(name);
    }
}

public class AkInitializer : MonoBehaviour
{
    private static string _language = "English(US)";

    public static string GetCurrentLanguage()
    {
        return _language;
    }

    public static void SetCurrentLanguage(string language)
    {
        _language = language;
        AkSoundEngine.SetCurrentLanguage(language);
    }
}

public class AkGameObj : MonoBehaviour
{
    public bool isEnvironmentAware = true;
    public bool Pooled;

    public void Initialize()
    {
        AkSoundEngine.RegisterGameObj(gameObject);
    }

    // Returns a pooled object to rest: its events stop.
    public void Reset()
    {
        AkSoundEngine.UnregisterGameObj(gameObject);
    }

    private void OnDestroy()
    {
        AkSoundEngine.UnregisterGameObj(gameObject);
    }
}

public class AkAudioListener : MonoBehaviour
{
}

public abstract class AkTriggerBase : MonoBehaviour
{
    public delegate void Trigger(GameObject in_gameObject);

    public Trigger triggerDelegate;
}

public class AkTriggerEnter : AkTriggerBase
{
}

public class AkTriggerExit : AkTriggerBase
{
}
