/*
 * Calls enqueue under a lock on one shared static queue; a single component, created on the first
 * call, empties the queue in order each Update.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.Unity.Utility
{
    // Runs work handed over from any thread on the main thread, at the next frame's Update.
    public class ThreadSafeCallback : MonoBehaviour
    {
        private static readonly Queue<Action> _pending = new Queue<Action>();
        private static ThreadSafeCallback _instance;

        public static void RunOnMainThread(Action action)
        {
            lock (_pending)
            {
                _pending.Enqueue(action);
                if (_instance == null)
                {
                    _instance = new GameObject("_ThreadSafeCallback").AddComponent<ThreadSafeCallback>();
                    // Kept across scene loads so queued work is not left waiting.
                    DontDestroyOnLoad(_instance.gameObject);
                }
            }
        }

        private void Update()
        {
            while (true)
            {
                Action action;
                // Only the dequeue is locked; the action runs outside the lock, so enqueuing
                // threads are not held up, and work the action enqueues runs in this same loop.
                lock (_pending)
                {
                    if (_pending.Count == 0)
                    {
                        return;
                    }
                    action = _pending.Dequeue();
                }
                action();
            }
        }
    }
}
