// Stand-in for Steamworks.NET (Steam client API) and its SteamManager: a local signed-in user, remote storage kept in a folder, no DLC installed, call results and callbacks run by RunCallbacks.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using UnityEngine;

[assembly: InternalsVisibleTo("Assembly-CSharp.Tests")]

// Made on first use, kept across scenes; runs the Steam callbacks every frame.
public class SteamManager : MonoBehaviour
{
    private static SteamManager _instance;
    private bool _initialized;

    public static bool Initialized
    {
        get
        {
            if (_instance == null)
            {
                var go = new GameObject("SteamManager");
                DontDestroyOnLoad(go);
                _instance = go.AddComponent<SteamManager>();
                _instance._initialized = Steamworks.SteamAPI.Init();
            }
            return _instance._initialized;
        }
    }

    private void Update()
    {
        Steamworks.SteamAPI.RunCallbacks();
    }
}

namespace Steamworks
{
    public enum EResult
    {
        k_EResultOK = 1,
        k_EResultFail = 2,
        k_EResultFileNotFound = 9
    }

    public enum EOverlayToStoreFlag
    {
        k_EOverlayToStoreFlag_None = 0
    }

    public struct AppId_t
    {
        public uint m_AppId;

        public AppId_t(uint value)
        {
            m_AppId = value;
        }

        public override string ToString()
        {
            return m_AppId.ToString();
        }
    }

    public struct CSteamID
    {
        public ulong m_SteamID;

        public CSteamID(ulong id)
        {
            m_SteamID = id;
        }

        public override string ToString()
        {
            return m_SteamID.ToString();
        }
    }

    public struct SteamAPICall_t : IEquatable<SteamAPICall_t>
    {
        public static readonly SteamAPICall_t Invalid = new SteamAPICall_t(0);
        public ulong m_SteamAPICall;

        public SteamAPICall_t(ulong value)
        {
            m_SteamAPICall = value;
        }

        public bool Equals(SteamAPICall_t other)
        {
            return m_SteamAPICall == other.m_SteamAPICall;
        }

        public override bool Equals(object other)
        {
            return other is SteamAPICall_t call && Equals(call);
        }

        public override int GetHashCode()
        {
            return m_SteamAPICall.GetHashCode();
        }

        public static bool operator ==(SteamAPICall_t x, SteamAPICall_t y)
        {
            return x.Equals(y);
        }

        public static bool operator !=(SteamAPICall_t x, SteamAPICall_t y)
        {
            return !x.Equals(y);
        }
    }

    public struct DlcInstalled_t
    {
        public AppId_t m_nAppID;
    }

    public struct RemoteStorageFileWriteAsyncComplete_t
    {
        public EResult m_eResult;
    }

    public struct RemoteStorageFileReadAsyncComplete_t
    {
        public SteamAPICall_t m_hFileReadAsync;
        public EResult m_eResult;
        public uint m_nOffset;
        public uint m_cubRead;
    }

    // Keeps the finished asynchronous calls and the posted callbacks until RunCallbacks hands them out (thread-safe: calls may come from worker threads).
    public static class SteamAPI
    {
        private static readonly object _lock = new object();
        private static readonly Dictionary<ulong, object> _results = new Dictionary<ulong, object>();
        private static readonly Dictionary<ulong, Action<object>> _waiting = new Dictionary<ulong, Action<object>>();
        private static readonly List<object> _posted = new List<object>();
        private static readonly List<KeyValuePair<Type, Action<object>>> _listeners = new List<KeyValuePair<Type, Action<object>>>();
        private static ulong _lastCall;

        public static bool Init()
        {
            // This always succeeds, even with no Steam client. The real SteamAPI.Init returns
            // false when Steam is not running, so the Steam-unavailable path is never taken here.
            return true;
        }

        public static void RunCallbacks()
        {
            var ready = new List<KeyValuePair<Action<object>, object>>();
            lock (_lock)
            {
                foreach (var posted in _posted)
                    foreach (var listener in _listeners)
                        if (listener.Key == posted.GetType())
                            ready.Add(new KeyValuePair<Action<object>, object>(listener.Value, posted));
                _posted.Clear();
                foreach (var call in new List<ulong>(_results.Keys))
                {
                    Action<object> handler;
                    if (_waiting.TryGetValue(call, out handler))
                    {
                        ready.Add(new KeyValuePair<Action<object>, object>(handler, _results[call]));
                        _results.Remove(call);
                        _waiting.Remove(call);
                    }
                }
            }
            foreach (var item in ready)
                item.Key(item.Value);
        }

        internal static SteamAPICall_t Finish(Func<SteamAPICall_t, object> result)
        {
            lock (_lock)
            {
                var call = new SteamAPICall_t(++_lastCall);
                _results[call.m_SteamAPICall] = result(call);
                return call;
            }
        }

        internal static void Wait(SteamAPICall_t call, SteamAPICall_t previous, Action<object> handler)
        {
            lock (_lock)
            {
                _waiting.Remove(previous.m_SteamAPICall);
                _waiting[call.m_SteamAPICall] = handler;
            }
        }

        internal static void Post(object callback)
        {
            lock (_lock)
                _posted.Add(callback);
        }

        internal static void Listen(Type type, Action<object> handler)
        {
            lock (_lock)
                _listeners.Add(new KeyValuePair<Type, Action<object>>(type, handler));
        }
    }

    public class CallResult<T>
    {
        public delegate void APIDispatchDelegate(T param, bool bIOFailure);

        private APIDispatchDelegate _func;
        private SteamAPICall_t _call;

        public static CallResult<T> Create(APIDispatchDelegate func = null)
        {
            return new CallResult<T> { _func = func };
        }

        public void Set(SteamAPICall_t hAPICall, APIDispatchDelegate func = null)
        {
            if (func != null)
                _func = func;
            // The IO-failure flag is always false here. Steam sets it when the call's result could
            // not be obtained and the result is not valid.
            SteamAPI.Wait(hAPICall, _call, result => _func((T)result, false));
            _call = hAPICall;
        }
    }

    public class Callback<T>
    {
        public delegate void DispatchDelegate(T param);

        public static Callback<T> Create(DispatchDelegate func)
        {
            SteamAPI.Listen(typeof(T), result => func((T)result));
            return new Callback<T>();
        }
    }

    public static class SteamUser
    {
        public static CSteamID GetSteamID()
        {
            // This is a fixed ID, the same on every machine, not the signed-in account's ID.
            return new CSteamID(76561197960265729UL);
        }
    }

    public static class SteamFriends
    {
        private static readonly List<AppId_t> _storeRequests = new List<AppId_t>();

        // The store pages the overlay was asked to show, in order.
        public static IList<AppId_t> StoreOverlayRequests
        {
            get { return _storeRequests.AsReadOnly(); }
        }

        public static string GetPersonaName()
        {
            // This returns the operating-system account name rather than the user's Steam display
            // name.
            return Environment.UserName;
        }

        public static void ActivateGameOverlayToStore(AppId_t nAppID, EOverlayToStoreFlag eFlag)
        {
            Debug.Log("[Steam] Store overlay for app " + nAppID);
            _storeRequests.Add(nAppID);
        }
    }

    public static class SteamUtils
    {
        public static bool IsOverlayEnabled()
        {
            // This is fixed at true. Steam reports false when the overlay is disabled or not
            // running for the game.
            return true;
        }
    }

    // The local user's achievements, kept in memory for the run.
    public static class SteamUserStats
    {
        private static readonly Dictionary<string, bool> _achieved = new Dictionary<string, bool>();

        public static bool SetAchievement(string pchName)
        {
            Debug.Log("[Steam] SetAchievement " + pchName);
            // This always succeeds and keeps the unlock only in memory for the run. Steam returns
            // false until the current stats have been received, and it needs StoreStats to upload
            // the unlock.
            _achieved[pchName] = true;
            return true;
        }

        public static bool GetAchievement(string pchName, out bool pbAchieved)
        {
            // Steam knows every achievement defined for the app. This gives false for any name
            // that was never set or given progress in this run.
            return _achieved.TryGetValue(pchName, out pbAchieved);
        }

        public static bool IndicateAchievementProgress(string pchName, uint nCurProgress, uint nMaxProgress)
        {
            // This only records the name as not yet achieved. No progress notification is shown,
            // as Steam would show one.
            if (!_achieved.ContainsKey(pchName))
                _achieved[pchName] = false;
            return true;
        }

        public static bool StoreStats()
        {
            // This returns true without uploading anything. It posts no UserStatsStored_t, which
            // Steam sends when storing finishes.
            return true;
        }
    }

    // The app's DLCs: none unless a test marks one, which also posts DlcInstalled_t as Steam does.
    public static class SteamApps
    {
        private static readonly List<AppId_t> _dlcs = new List<AppId_t>();
        private static readonly HashSet<uint> _installed = new HashSet<uint>();

        internal static void SetDlcInstalled(AppId_t appId, bool installed)
        {
            if (!_dlcs.Exists(d => d.m_AppId == appId.m_AppId))
                _dlcs.Add(appId);
            if (installed && _installed.Add(appId.m_AppId))
                SteamAPI.Post(new DlcInstalled_t { m_nAppID = appId });
            else if (!installed)
                _installed.Remove(appId.m_AppId);
        }

        public static int GetDLCCount()
        {
            return _dlcs.Count;
        }

        public static bool BGetDLCDataByIndex(int iDLC, out AppId_t pAppID, out bool pbAvailable, out string pchName, int cchNameBufferSize)
        {
            var valid = iDLC >= 0 && iDLC < _dlcs.Count;
            pAppID = valid ? _dlcs[iDLC] : new AppId_t(0);
            pbAvailable = valid && _installed.Contains(pAppID.m_AppId);
            // The name is made up from the app ID, and the buffer size is ignored. Steam gives the
            // DLC's real name, cut to that size.
            pchName = valid ? "DLC " + pAppID : string.Empty;
            return valid;
        }

        public static bool BIsDlcInstalled(AppId_t appID)
        {
            return _installed.Contains(appID.m_AppId);
        }
    }

    // Files in <persistentDataPath>/SteamRemoteStorage; the asynchronous calls do their work at once and report through their call result on the next RunCallbacks.
    public static class SteamRemoteStorage
    {
        private static readonly Dictionary<ulong, byte[]> _reads = new Dictionary<ulong, byte[]>();

        private static string PathOf(string file)
        {
            var folder = Path.Combine(Application.persistentDataPath, "SteamRemoteStorage");
            Directory.CreateDirectory(folder);
            return Path.Combine(folder, file);
        }

        public static bool FileDelete(string pchFile)
        {
            var path = PathOf(pchFile);
            if (!File.Exists(path))
                return false;
            File.Delete(path);
            return true;
        }

        public static int GetFileSize(string pchFile)
        {
            var path = PathOf(pchFile);
            return File.Exists(path) ? (int)new FileInfo(path).Length : 0;
        }

        public static SteamAPICall_t FileWriteAsync(string pchFile, byte[] pvData, uint cubData)
        {
            var data = new byte[cubData];
            Array.Copy(pvData, data, cubData);
            File.WriteAllBytes(PathOf(pchFile), data);
            return SteamAPI.Finish(call => new RemoteStorageFileWriteAsyncComplete_t { m_eResult = EResult.k_EResultOK });
        }

        public static SteamAPICall_t FileReadAsync(string pchFile, uint nOffset, uint cubToRead)
        {
            var path = PathOf(pchFile);
            if (!File.Exists(path))
                return SteamAPICall_t.Invalid;
            var bytes = File.ReadAllBytes(path);
            var count = (uint)Math.Max(0, Math.Min((long)cubToRead, bytes.Length - (long)nOffset));
            var data = new byte[count];
            Array.Copy(bytes, nOffset, data, 0, count);
            return SteamAPI.Finish(call =>
            {
                lock (_reads)
                    _reads[call.m_SteamAPICall] = data;
                return new RemoteStorageFileReadAsyncComplete_t { m_hFileReadAsync = call, m_eResult = EResult.k_EResultOK, m_nOffset = nOffset, m_cubRead = count };
            });
        }

        // Copies a finished read's data into the buffer, once.
        public static bool FileReadAsyncComplete(SteamAPICall_t hReadCall, byte[] pvBuffer, uint cubToRead)
        {
            byte[] data;
            lock (_reads)
            {
                if (!_reads.TryGetValue(hReadCall.m_SteamAPICall, out data) || cubToRead > data.Length)
                    return false;
                _reads.Remove(hReadCall.m_SteamAPICall);
            }
            Array.Copy(data, pvBuffer, cubToRead);
            return true;
        }
    }
}
