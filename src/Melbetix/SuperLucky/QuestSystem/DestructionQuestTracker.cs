using Melbetix.SuperLucky.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.QuestSystem
{
    // A quest to destroy things: the tracker items below it report each destruction, and once all are gone
    // the quest is marked satisfied.
    public class DestructionQuestTracker : MonoBehaviour
    {
        [SerializeField] private Quest _quest;

        private DestructionQuestTrackerItem[] _items;

        private void Start()
        {
            _items = GetComponentsInChildren<DestructionQuestTrackerItem>(true);
            foreach (DestructionQuestTrackerItem item in _items)
            {
                item.SetTracker(this);
            }
        }

        public void CheckProgress()
        {
            foreach (DestructionQuestTrackerItem item in _items)
            {
                if (item != null && !item.WasDestroyed)
                {
                    return;
                }
            }
            QuestManager.Instance.SendEvent(new QuestEvent(_quest.name, QuestInfo.QuestProgressInfo.Satisfied));
        }
    }
}
