/*
 * Collects once, then notifies. TriggerCollect sets the flag, serializes it to the record element
 * if one was registered, fires OnCollectCallback, and deactivates the object unless HideOnCollect
 * is off. Registration happens in Start when a RecordRootComponent sits above it. When the records
 * later read back a collected state, the trinket deactivates itself.
 */
using System;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Records;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Trinkets
{
    // A collectible: collected once when the player touches it (or TriggerCollect is called); remembered in the level's records unless IgnorePermanence.
    public class Trinket : TriggerOnPlayerTrigger, ISerializeToObjectTable
    {
        public bool IgnorePermanence;
        // Off when something beside it (FlourishOnTrinketCollect) plays out the collection and removes it.
        public bool HideOnCollect = true;

        public event Action OnCollectCallback;

        public bool Collected { get { return _collected; } }

        private bool _collected;
        private RecordElement _element;

        private void Start()
        {
            RecordRootComponent root = GetComponentInParent<RecordRootComponent>();
            if (!IgnorePermanence && root != null)
            {
                // Registered with level permanence for both arguments. Without a parent
                // RecordRootComponent, or with IgnorePermanence set, _element stays null and
                // nothing is written.
                _element = root.RegisterElement(this, RecordPermanence.Level, RecordPermanence.Level);
            }
        }

        protected override void OnPlayerEnter(PlayerController player)
        {
            TriggerCollect();
        }

        public void TriggerCollect()
        {
            // This guard makes repeated touches or TriggerCollect calls do nothing after the
            // first.
            if (_collected)
            {
                return;
            }
            _collected = true;
            if (_element != null)
            {
                // Serialized before the callback runs and before the object is deactivated.
                _element.SerializeToTable();
            }
            if (OnCollectCallback != null)
            {
                OnCollectCallback();
            }
            if (HideOnCollect)
            {
                gameObject.SetActive(false);
            }
        }

        public void SerializeToObjectTable(ObjectTable.AccessStream stream)
        {
            stream.Serialize(ref _collected);
            // Only a read value of true acts. A false value, or any write, leaves the object's
            // active state alone.
            if (_collected && !stream.IsWriting)
            {
                gameObject.SetActive(false);
            }
        }
    }
}
