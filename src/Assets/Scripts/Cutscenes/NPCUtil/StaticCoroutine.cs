/*
 * Lets code without its own MonoBehaviour run coroutines on one hidden host object. The host is
 * created on first use and kept across scene loads. Do starts an enumerator, the delay overloads
 * wrap an action in a waiting coroutine, and Cancel stops a returned handle on the same host.
 */
using System;
using System.Collections;
using UnityEngine;

public class StaticCoroutine : MonoBehaviour
{
    private static StaticCoroutine _instance;

    private static void EnsureInstance()
    {
        // Unity treats a destroyed component as null, so a replacement host is created if the old
        // one is gone.
        if (_instance == null)
        {
            GameObject singleton = new GameObject("_StaticCoroutine");
            _instance = singleton.AddComponent<StaticCoroutine>();

            HelperFunctions.EnsureComponent<DestroyOutsideOfPlayMode>(_instance);

            DontDestroyOnLoad(_instance.gameObject);
        }
    }

    public static Coroutine Do(IEnumerator action)
    {
        if (action != null)
        {
            EnsureInstance();
            return _instance.StartCoroutine(action);
        }

        // A null enumerator returns null without creating the host.
        return null;
    }

    private static IEnumerator Delay(Action action, float delay)
    {
        yield return new WaitForSeconds(delay);
        action();
    }

    private static IEnumerator RealtimeDelay(Action action, float delay)
    {
        float startTime = Time.realtimeSinceStartup;
        float endTime = startTime + delay;

        // This loop uses realtimeSinceStartup, so the delay ignores Time.timeScale, unlike the
        // WaitForSeconds used by Delay.
        while (Time.realtimeSinceStartup < endTime)
        {
            yield return null;
        }

        action();
    }

    public static Coroutine Do(Action action, float delay)
    {
        return Do(Delay(action, delay));
    }

    public static void DoInRealtime(Action action, float realTimeDelay)
    {
        // No handle is returned, so this delay cannot be passed to Cancel.
        Do(RealtimeDelay(action, realTimeDelay));
    }
    
    public static void Cancel(Coroutine routine)
    {
        if (routine == null)
        {
            return;
        }

        // Without a host, nothing can be running.
        if (_instance == null)
        {
            return;
        }

        _instance.StopCoroutine(routine);
    }
}
