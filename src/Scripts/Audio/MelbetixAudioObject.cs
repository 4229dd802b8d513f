/*
 * Plays one audio event on its own transform and keeps the play ID, where 0 means idle.
 * PlayAndDestroy chains cleanup onto the finish callback. When the event ends, the object is
 * untracked from any MelbetixAudioObjectMonitor on its parent and returned to the engine pool.
 * Destroying the component stops any sound still playing.
 */
using System;
using UnityEngine;

namespace Melbetix.Unity.Audio
{
    public class MelbetixAudioObject : MonoBehaviour
    {
        public Action OnFinish;

        private uint _playID;

        private string _eventName;

        /// <summary>
        /// Gives a pooled object no finish callback and makes it read as inactive before reuse.
        /// </summary>
        public void Reset()
        {
            OnFinish = null;
            _playID = 0;
        }

        public uint PlayAndDestroy(string eventName)
        {
            // need to add our destroy call to the end of the stack here
            if (OnFinish != null)
            {
                // The existing callback is captured in a local so the wrapper calls it and then
                // cleans up. Reading OnFinish inside the lambda would call the wrapper itself.
                var callback = OnFinish;
                OnFinish = () =>
                {
                    callback();

                    DestroyMe();
                };
            }
            else
            {
                OnFinish = () =>
                {
                    DestroyMe();
                };
            }
            
            _eventName = eventName;
            PostEventOn(eventName);

            // A zero ID means nothing started, so cleanup runs here instead of waiting for a
            // finish callback.
            if (_playID == 0)
            {
                DestroyMe();
            }
            
            return _playID;
        }

        public void StopAndDestroy(float duration = 0.0f)
        {
            Stop(duration);
            DestroyMe();
        }

        public void Stop(float fadeDuration)
        {
            if (_playID != 0)
            {
                MelbetixAudio.Stop(_playID, (int)(1000.0f * fadeDuration));
                _playID = 0;
            }
        }

        public void StopAll()
        {
            if (_playID != 0)
            {
                MelbetixAudio.StopAll(gameObject);
                _playID = 0;
            }
        }

        public bool IsActive()
        {
            return _playID != 0;
        }

        private uint PostEventOn(string eventName)
        {
            _playID = MelbetixAudio.MelbetixAudioObjectCall(eventName, transform, OnFinish);
            return _playID;
        }

        private void DestroyMe()
        {
            // Unity's overloaded null check also catches a component or GameObject that has
            // already been destroyed.
            if (this == null || gameObject == null)
            {
                return;
            }
            
            var parent = transform.parent;
            
            if (parent != null && parent.GetComponent<MelbetixAudioObjectMonitor>() != null)
            {
                parent.GetComponent<MelbetixAudioObjectMonitor>().UntrackMelbetixAudioObject(_eventName, this);
            }

            if (MelbetixAudioEngine.Instance != null)
            {
                MelbetixAudioEngine.Instance.ReturnToPool(this);
            }
        }

        private void OnDestroy()
        {
            Stop(0.0f);
        }
        
        public void Initialize()
        {
            if (MelbetixAudioEngine.Instance != null)
            {
                MelbetixAudioEngine.Instance.Initialize(this);
            }
        }
    }
}
