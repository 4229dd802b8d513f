/*
 * Places the object carrying this component on a free cell region of a platform. The platform must
 * have both a SpawnedObjectMeta and a PlatformCellContainer. Candidate regions come from the
 * container, filtered by the SpawnConstraints minimum footprint and cell filter, and one region is
 * picked at random. Any failed step hands the platform to TryFallbackPlacer instead of returning
 * false directly.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class GenericObjectPlacer : SubObjectPlacer
    {
        public override bool TryPlacement(GameObject platform)
        {
            var meta = platform.GetComponent<SpawnedObjectMeta>();

            if (meta == null)
            {
                return TryFallbackPlacer(platform);
            }

            var cellContainer = platform.GetComponent<PlatformCellContainer>();

            if (cellContainer == null)
            {
                return TryFallbackPlacer(platform);
            }

            var constraints = GetComponent<SpawnConstraints>();
            var gatherList = cellContainer.GenerateSpawnList(constraints.MinimumSpawnSize.x, constraints.MinimumSpawnSize.z, constraints.FilterCell);

            if (gatherList.Count == 0)
            {
                return TryFallbackPlacer(platform);
            }

            var region = HelperFunctions.RandomSample(gatherList);

            if (region == null)
            {
                return TryFallbackPlacer(platform);
            }

            // The region and its cells are claimed only after PlaceInRegion succeeds, so a
            // rejected attempt leaves them free for the fallback.
            if (constraints.PlaceInRegion(region))
            {
                region.Claim();
                CellClaimer.ClaimObject(constraints.gameObject, cellContainer);

                return true;
            }

            return TryFallbackPlacer(platform);
        }
    }
}
