// Which way SpawnConstraints turns a piece placed in a region.
namespace Melbetix.SuperLucky.LevelGeneration
{
    public enum SpawnFaceType
    {
        Unmodified,
        Back,
        Forward,
        PlatformRotation,
        RegionLengthwise,
        RegionCrosswise
    }
}
