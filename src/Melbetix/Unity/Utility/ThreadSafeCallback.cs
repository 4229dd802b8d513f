using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.Unity.Utility
{
    // Runs actions handed over from any thread on the main thread, in the next Update of a hidden kept object.
    public class ThreadSafeCallback : MonoBehaviour
    {
        private static readonly Queue<Action> Pending = new Queue<Action>();
        private static ThreadSafeCallback _runner;

        public static void RunOnMainThread(Action action)
        {
            lock (Pending)
            {
                Pending.Enqueue(action);
                if (_runner == null)
                {
                    var go = new GameObject("ThreadSafeCallback");
                    DontDestroyOnLoad(go);
                    _runner = go.AddComponent<ThreadSafeCallback>();
                }
            }
        }

        private void Update()
        {
            while (true)
            {
                Action next;
                lock (Pending)
                {
                    if (Pending.Count == 0)
                    {
                        return;
                    }
                    next = Pending.Dequeue();
                }
                next();
            }
        }
    }
}
