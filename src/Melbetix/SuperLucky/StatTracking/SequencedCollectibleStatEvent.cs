/*
 * Serializable event for a collectible that belongs to a numbered sequence, carrying its kind,
 * sequence index and count along with level and region ids. Pending events combine only when kind
 * and index match and the base merge check also passes; combining adds the counts.
 */
namespace Melbetix.SuperLucky.StatTracking
{
    [System.Serializable]
    public class SequencedCollectibleStatEvent : BaseGameStat
    {
        public enum SequencedType
        {
            Lucky,
            Shamrock
        }

        public SequencedType Type;
        public int Count;
        public int SequenceIdx;
        
        public SequencedCollectibleStatEvent(SequencedType type, int sequenceIdx, int count, string levelId, string regionId) : base(levelId, regionId)
        {
            Type = type;
            Count = count;
            SequenceIdx = sequenceIdx;
        }

        public override string RootStatKey
        {
            get { return "SequencedCollectible"; }
        }

        public override bool CanMergeWith(IStatEvent statEventToMergeWith)
        {
            SequencedCollectibleStatEvent statToMergeWith = statEventToMergeWith as SequencedCollectibleStatEvent;
            if (statToMergeWith == null) return false;
            
            // Comparing Type and SequenceIdx first keeps, for example, Lucky index 1 and Lucky
            // index 2 from being folded together, which would merge counts that the processor
            // stores under separate keys.
            return Type == statToMergeWith.Type && SequenceIdx == statToMergeWith.SequenceIdx && base.CanMergeWith(statEventToMergeWith);
        }

        public override void MergeWith(IStatEvent statEventToMergeWith)
        {
            SequencedCollectibleStatEvent statToMergeWith = statEventToMergeWith as SequencedCollectibleStatEvent;
            if (statToMergeWith == null) return;
            statToMergeWith.Count += Count;
        }

        public override void DebugLog()
        {
        }

        /// <summary>
        /// Returns true for every instance, whatever its fields.
        /// </summary>
        public override bool PersistsAfterDeath()
        {
            return true;
        }
    }
}
