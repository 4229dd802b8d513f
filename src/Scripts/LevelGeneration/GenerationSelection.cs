/*
 * Holds the choices for one generated level: one socket per key and, per slot, data objects keyed
 * by their runtime type. The selector UI fills in the sockets, randomizers fill in the slot data,
 * and placed objects later read that data back by slot and type.
 */
using System;
using System.Collections.Generic;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class GenerationSelection
    {
        Dictionary<string, GenerationSocket> _pickedSockets = new Dictionary<string, GenerationSocket>();
        /// <summary>
        /// Each slot keeps at most one object per type. Setting a second TurretProjectileData on a
        /// slot replaces the first, while data of another type sits beside it.
        /// </summary>
        Dictionary<string, Dictionary<Type, object>> _socketData = new Dictionary<string, Dictionary<Type, object>>();

        public GenerationSelection()
        {

        }

        public GenerationSelection(bool wasFromCrafting)
        {
            WasFromCrafting = wasFromCrafting;
        }

        public int PickedSocketCount { get { return _pickedSockets.Count; } }

        public bool WasFromCrafting { get; private set; }

        public void SetSocket(string key, GenerationSocket value)
        {
            if(string.IsNullOrEmpty(key))
                return;

            _pickedSockets[key] = value;
        }

        public void SetSlotData(string slot, object slotData)
        {
            // A null value is dropped, so a draw that yields null leaves the slot without data and
            // readers get false.
            if(slotData == null)
                return;

            Dictionary<Type, object> slotDictionary;
            _socketData.TryGetValue(slot, out slotDictionary);

            if(slotDictionary == null)
            {
                slotDictionary = new Dictionary<Type, object>();
                _socketData[slot] = slotDictionary;
            }

            // Stored under the exact runtime type, not under a base type or interface.
            slotDictionary[slotData.GetType()] = slotData;
        }

        public bool TryGetSlotData<T>(string slot, out T slotData)
        {
            Dictionary<Type, object> slotDictionary;
            _socketData.TryGetValue(slot, out slotDictionary);

            if(slotDictionary == null)
            {
                slotData = default(T);
                return false;
            }

            object obj;
            // The lookup uses typeof(T) exactly, so an object stored as a subclass is not found
            // when asked for by its base type.
            if(slotDictionary.TryGetValue(typeof(T), out obj) && obj is T)
            {
                slotData = (T)obj;
                return true;
            }

            slotData = default(T);
            return false;
        }

        public GenerationSocket GetSocket(string key)
        {
            if(string.IsNullOrEmpty(key))
                return null;

            GenerationSocket socket;
            _pickedSockets.TryGetValue(key, out socket);
            return socket;
        }
    }
}
