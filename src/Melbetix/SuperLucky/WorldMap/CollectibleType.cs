// What WorldMapManager counts over the levels' metadata: presents or modes.
namespace Melbetix.SuperLucky.WorldMap
{
    public enum CollectibleType
    {
        /// <summary>
        /// Counted across the levels' metadata by WorldMapManager.
        /// </summary>
        Present,
        Mode
    }
}
