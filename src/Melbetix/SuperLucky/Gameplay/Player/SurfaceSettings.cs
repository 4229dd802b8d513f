/*
 * Holds how the player treats one surface. Clone makes a memberwise copy, so a caller can change
 * the copy's fields while the original keeps its values.
 */
using System;
using Melbetix.Unity.Audio;

namespace Melbetix.SuperLucky.Gameplay.Player
{
    public enum SurfaceType
    {
        Normal,
        WalkingWall,
        Slippery
    }

    // How the player treats a surface it stands on.
    [Serializable]
    public class SurfaceSettings
    {
        public bool IsWalkingWall;
        public float Friction = 1f;
        public SurfaceMaterialType MaterialType = SurfaceMaterialType.Default;

        public SurfaceSettings Clone()
        {
            return (SurfaceSettings)MemberwiseClone();
        }
    }
}
