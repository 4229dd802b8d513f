/*
 * Scene element that posts a stat event, newly built by its configured asset, whenever its chosen
 * trigger fires. Start subscribes exactly one handler based on the serialized trigger type: NPC
 * state changes, fairy pickup collections, or a named shared trigger.
 */
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.EditorHelpers;
using static Melbetix.SuperLucky.Gameplay.Pickups.FairyCollectable;
using Melbetix.Unity.Config;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.StatTracking
{
    public class TriggerStatEvent : Element
    {
        public enum TriggerType
        {
            NPCDeath,
            CollectableCollected,
            SharedTrigger
        }
    
        [SerializeField]
        private TriggerType _triggerType;

        [SerializeField]
        private StatEventScriptableObject _statEventScriptableObject;

        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, false)]
        private string _triggerListener;

        private void Start()
        {
            if (_triggerType == TriggerType.NPCDeath)
            {
                Events.RegisterEventHandler<NPCStateChangedEvent>(OnNpcStateChangedEvent);
            }
            else if (_triggerType == TriggerType.CollectableCollected)
            {
                Events.RegisterEventHandler<FairyPickupCollectedEvent>(OnFairyPickupCollectedEvent);
            }
            else if (_triggerType == TriggerType.SharedTrigger)
            {
                SharedTrigger.Listen(this, OnSharedTrigger, _triggerListener);
            }
        }

        void OnNpcStateChangedEvent(NPCStateChangedEvent e)
        {
            // No check ties the event to a particular NPC, so any NPC entering the Dying state
            // posts a stat.
            if (e.NPC.State == NPCState.Dying)
            {
                TriggerEvent();
            }
        }

        void OnFairyPickupCollectedEvent(FairyPickupCollectedEvent e)
        {
            // Every fairy pickup collection posts a stat, whichever pickup it was.
            TriggerEvent();
        }

        void OnSharedTrigger()
        {
            TriggerEvent();
        }

        void TriggerEvent()
        {
            // The tracker is resolved on each post instead of being cached at Start.
            IStatTracker statTracker = TypeRegistry.Resolve<IStatTracker>();
            statTracker.PostStatEvent(_statEventScriptableObject.GetCopyOfStatEvent());
        }
    }
}
