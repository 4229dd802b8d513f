/*
 * Holds a score amount with level and region ids under the Score root key.
 */
namespace Melbetix.SuperLucky.StatTracking
{
    public class ScoreStatEvent : BaseGameStat
    {
        public float Score { get; private set; }

        public ScoreStatEvent(float score, string levelId, string regionId) : base(levelId, regionId)
        {
            Score = score;
        }

        public override string RootStatKey
        {
            get { return "Score"; }
        }

        public override void MergeWith(IStatEvent statEventToMergeWith)
        {
            ScoreStatEvent statToMergeWith = statEventToMergeWith as ScoreStatEvent;
            if (statToMergeWith == null) return;
            // Merging adds this score into the argument, so events of 5 and 7 combine into one
            // event carrying 12.
            statToMergeWith.Score += Score;
        }

        public override void DebugLog()
        {
        }
    }
}
