using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    /// <summary>A steady push on the foliage (something standing or moving in it), sent to the foliage shaders.</summary>
    public class FoliagePushConstant
    {
        public Vector3 Position;
        public float Size;
        public float Intensity;
        public Vector3 Velocity;
        /// <summary>Distance to the player: the nearest pushes win the shader's few slots.</summary>
        public float Distance;
    }
}
