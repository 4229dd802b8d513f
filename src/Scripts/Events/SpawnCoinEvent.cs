/*
 * Interaction event asking for Count rewards of one type at a world position, built either from a
 * component or from a bare position with no source component.
 */
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Events
{
    public class SpawnCoinEvent : InteractionEvent
    {
        public int Count { get; private set; }

        public SpawnCoinReceiver.RewardType Reward { get; private set; }

        public Vector3 SourcePosition { get; private set; }

        public SpawnCoinEvent(Component sourceComponent, SpawnCoinReceiver.RewardType rewardType, int count = 1) : base(sourceComponent)
        {
            Reward = rewardType;
            // Captured now, so if the source moves afterwards the rewards still appear at its old
            // position.
            SourcePosition = sourceComponent.transform.position;
            Count = count;
        }

        public SpawnCoinEvent(Vector3 sourcePosition, SpawnCoinReceiver.RewardType rewardType, int count = 1) : base(null)
        {
            Reward = rewardType;
            SourcePosition = sourcePosition;
            Count = count;
        }
    }
}
