/*
 * A serializable stat event that counts defeats of one named enemy, scoped by level and region
 * through the base class. Two events merge only when both are this type, share the enemy name and
 * pass the base check.
 */
using System;

namespace Melbetix.SuperLucky.StatTracking
{
    [Serializable]
    public class EnemyDefeatedStatEvent : BaseGameStat
    {
        public string EnemyName;
        public int Count;

        public EnemyDefeatedStatEvent(string name, string levelId, string regionId, int count) : base(levelId, regionId)
        {
            EnemyName = name;
            Count = count;
        }

        public override string RootStatKey
        {
            get { return "EnemyDefeated"; }
        }

        public override bool CanMergeWith(IStatEvent statEventToMergeWith)
        {
            var enemyDefeatedStat = statEventToMergeWith as EnemyDefeatedStatEvent;
            if (enemyDefeatedStat == null)
            {
                return false;
            }

            return enemyDefeatedStat.EnemyName == EnemyName && base.CanMergeWith(statEventToMergeWith);
        }

        public override void MergeWith(IStatEvent statEventToMergeWith)
        {
            EnemyDefeatedStatEvent enemyDefeatedEvent = statEventToMergeWith as EnemyDefeatedStatEvent;

            if (enemyDefeatedEvent == null)
            {
                return;
            }

            // The count is added onto the other event, and this one is left unchanged: if this
            // holds 2 and the other holds 3, the other ends at 5.
            enemyDefeatedEvent.Count += this.Count;
        }

        public override void DebugLog()
        {
        }
    }
}
