/*
 * Handles enemy-defeated events by adding their Count to four summed stats: per level, per region
 * and overall, each suffixed with the enemy name, plus the bare root key covering all enemies.
 * Other event types are ignored.
 */
using static Melbetix.SuperLucky.Records.RecordStatManager;

namespace Melbetix.SuperLucky.StatTracking
{
    public class EnemyDefeatedGameStatEventProcessor : BaseGameStatEventProcessor
    {
        public EnemyDefeatedGameStatEventProcessor(StatTracker statTracker) : base(statTracker)
        {
        }

        public override void Process(IStatEvent statEvent, string id = "")
        {
            var enemyDefeatedEvent = statEvent as EnemyDefeatedStatEvent;
            if (enemyDefeatedEvent == null)
            {
                return;
            }

            // With root "R", LevelId "L", RegionId "G", enemy "N" and Count 2, the keys R.L.N,
            // R.G.N, R.N and R each grow by 2.
            string suffix = "." + enemyDefeatedEvent.EnemyName;
            Tracker.UpdateStat(GetLevelKey(enemyDefeatedEvent) + suffix, enemyDefeatedEvent.Count, StatStorage.UpdateType.Sum, false);
            Tracker.UpdateStat(GetRegionKey(enemyDefeatedEvent) + suffix, enemyDefeatedEvent.Count, StatStorage.UpdateType.Sum, false);
            Tracker.UpdateStat(GetGlobalKey(enemyDefeatedEvent) + suffix, enemyDefeatedEvent.Count, StatStorage.UpdateType.Sum, false);
            Tracker.UpdateStat(enemyDefeatedEvent.RootStatKey, enemyDefeatedEvent.Count, StatStorage.UpdateType.Sum, false);
        }
    }
}
