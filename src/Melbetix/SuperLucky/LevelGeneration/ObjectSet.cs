/*
 * Draws a prefab by weighted lottery over the Items list. The lottery is built lazily on the first
 * GetPrefab, so later edits to Items are not seen by that instance.
 */
using Melbetix.Unity.Debug;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class ObjectSet : MonoBehaviour
    {
        public List<TicketInfo> Items = new List<TicketInfo>();

        private Lottery<GameObject> _lottery;
        private bool _initialized;

        public static void Prepare(ref ObjectSet set)
        {
            if (set == null)
            {
                return;
            }

            // A set that is not active in the hierarchy, such as a prefab asset, is replaced by a
            // fresh instance. The ref parameter is rebound to it, so the caller's lottery state
            // lives on the copy.
            if (!set.gameObject.activeInHierarchy)
            {
                set = Instantiate(set.gameObject).GetComponent<ObjectSet>();
            }
        }

        private void Initialize()
        {
            if (_initialized)
            {
                return;
            }

            // The flag is set before the lottery is filled, so later calls reuse it even if Items
            // was empty.
            _initialized = true;
            _lottery = new Lottery<GameObject>();

            for (var i = 0; i < Items.Count; i++)
            {
                var ticket = Items[i];
                _lottery.Add(ticket.Prefab, ticket.Tickets);
            }
        }

        public GameObject GetPrefab()
        {
            Initialize();

            return _lottery.Draw();
        }

        [Serializable]
        public class TicketInfo
        {
            public GameObject Prefab;
            public int Tickets;
        }
    }
}
