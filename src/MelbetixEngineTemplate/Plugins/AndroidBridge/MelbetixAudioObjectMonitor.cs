/*
 * Limits duplicate audio per GameObject by recording which audio object instances are playing each
 * event name. TrackMelbetixAudioObject adds an instance under its event name and
 * UntrackMelbetixAudioObject removes it. CanPlayEvent compares that count with
 * MaxDuplicateEventsPerObject. MelbetixAudioObject untracks itself from a monitor on its parent
 * during cleanup.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.Unity.Audio
{
    public class MelbetixAudioObjectMonitor : MonoBehaviour
    {
        public const int MaxDuplicateEventsPerObject = 3;

        /// <summary>
        /// Maps event name to instance IDs. Lists stay in the map after they are emptied, and
        /// CanPlayEvent counts such a list as zero.
        /// </summary>
        private Dictionary<string, List<int>> _currentlyPlaying = new Dictionary<string, List<int>>();

        void OnDestroy()
        {
            _currentlyPlaying.Clear();
        }

        public bool CanPlayEvent(string eventName)
        {
            List<int> instanceIDs = null;
            
            if (!_currentlyPlaying.TryGetValue(eventName, out instanceIDs))
            {
                return true;
            }

            // For example, after three Track calls with different objects the count is 3, so this
            // returns false until one is untracked.
            if (instanceIDs.Count < MaxDuplicateEventsPerObject)
            {
                return true;
            }
            
            return false;
        }

        public void TrackMelbetixAudioObject(string eventName, MelbetixAudioObject audioObj)
        {
            List<int> instanceIDs = null;
            
            if (!_currentlyPlaying.TryGetValue(eventName, out instanceIDs))
            {
                instanceIDs = new List<int>();
                _currentlyPlaying.Add(eventName, instanceIDs);
            }

            var instanceID = audioObj.gameObject.GetAudioInstanceID();
            
            if (!instanceIDs.Contains(instanceID))
            {
                instanceIDs.Add(instanceID);
            }
        }

        public void UntrackMelbetixAudioObject(string eventName, MelbetixAudioObject audioObj)
        {
            List<int> instanceIDs = null;
            
            if (!_currentlyPlaying.TryGetValue(eventName, out instanceIDs))
            {
                return;
            }

            var instanceID = audioObj.gameObject.GetAudioInstanceID();
            
            instanceIDs.Remove(instanceID);
        }
    }
}
