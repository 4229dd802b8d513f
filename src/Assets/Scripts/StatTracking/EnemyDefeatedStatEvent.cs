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
            EnemyDefeatedStatEvent EnemyDefeatedEvent = statEventToMergeWith as EnemyDefeatedStatEvent;

            if (EnemyDefeatedEvent == null)
            {
                return;
            }

            EnemyDefeatedEvent.Count += this.Count;
        }

        public override void DebugLog()
        {
        }
    }
}
