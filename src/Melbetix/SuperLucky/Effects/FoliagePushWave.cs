using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    /// <summary>A ring wave spreading through the foliage from a point (a landing, a blast), sent to the foliage shaders.</summary>
    public class FoliagePushWave
    {
        public Vector3 Position;
        public float Size;
        public float Intensity;
        public float Speed;
        public float Frequency;
        public float StartTime;
        public float Distance;
    }
}
