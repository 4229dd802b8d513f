using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    /// <summary>
    /// A line of prayer flags hung between two anchors. It sags in the middle and dips further under
    /// the weight standing on it (LuckyStand) at the point walked along it (Traversal, 0..1).
    /// </summary>
    public class PrayerFlagController : MonoBehaviour
    {
        public Transform StartAnchor;
        public Transform EndAnchor;
        public float Sag = 0.5f;
        public float StandDip = 0.3f;

        public float Traversal { get; private set; }
        public float LuckyStand { get; private set; }

        public void SetVariables(float traversal, float luckyStand)
        {
            Traversal = Mathf.Clamp01(traversal);
            LuckyStand = luckyStand;
        }

        public Vector3 FindPos(float traversal)
        {
            traversal = Mathf.Clamp01(traversal);
            Vector3 start = StartAnchor != null ? StartAnchor.position : transform.position;
            Vector3 end = EndAnchor != null ? EndAnchor.position : transform.position;
            float sag = Sag * 4f * traversal * (1f - traversal);
            float dip = StandDip * LuckyStand * Mathf.Max(0f, 1f - Mathf.Abs(traversal - Traversal) * 4f);
            return Vector3.Lerp(start, end, traversal) + Vector3.down * (sag + dip);
        }
    }
}
