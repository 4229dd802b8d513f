// The length of each BeatType as a share of a full clockwork tick.
namespace Melbetix.Unity.Events
{
    public static class BeatTypeHelpers
    {
        public static float GetScale(BeatType beat)
        {
            return beat == BeatType.Half ? 0.5f : 1f;
        }
    }
}
