using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class EdgeSubObjectPlacer : SubObjectPlacer
    {
        [SerializeField] float _minEdgeOffset;
        [SerializeField] float _maxEdgeOffset;
        [SerializeField] Transform _centerAnchor;
        [SerializeField] Vector3 _desiredEdge = Vector3.forward;
        [SerializeField] float _minimumEdgeDot = 0.1f;

        public override bool TryPlacement(GameObject platform)
        {
            var container = platform.GetComponent<PlatformCellContainer>();

            // If it fails, try the fallback!
            if (container == null || container.Edges.Count == 0)
                return TryFallbackPlacer(platform);

            var viableEdgeInfos = new List<PlatformCellContainer.EdgeInfo>();

            for (var i = 0; i < container.Edges.Count; i++)
            {
                var edgeInfo = container.Edges[i];

                // 1. Verify the plat cell we’re expecting is there and not claimed...
                if (edgeInfo.Cell == null || edgeInfo.Cell.IsClaimed) continue;

                // 2. Verify that the edge is the correct edge, e.g upward
                if (Vector3.Dot(edgeInfo.WorldDirection, _desiredEdge) < _minimumEdgeDot) continue;

                // We know then that it's viable!
                viableEdgeInfos.Add(edgeInfo);
            }

            // If there's no viable edges, we try the fallback
            if (viableEdgeInfos.Count == 0)
                return TryFallbackPlacer(platform);

            var edgeInfoSpawnPoint = HelperFunctions.RandomSample(viableEdgeInfos);

            var spawnPosition = edgeInfoSpawnPoint.WorldPosition;

            RaycastHit hit;
            if (edgeInfoSpawnPoint.FindGeometryEdge(out hit, false))
                spawnPosition = hit.point + edgeInfoSpawnPoint.WorldDirection * Random.Range(_minEdgeOffset, _maxEdgeOffset);

            var spawnRotation = Quaternion.LookRotation(-edgeInfoSpawnPoint.WorldDirection);

            // Actually move the object... Either directly or by grabbing alignment anchors!
            if (_centerAnchor != null)
                SnapEdge.Snap(transform, spawnPosition, spawnRotation, _centerAnchor.position, _centerAnchor.rotation);
            else
            {
                transform.position = spawnPosition;
                transform.rotation = spawnRotation;
            }

            edgeInfoSpawnPoint.Cell.Claim();

            // Make sure that it is a safe placement!
            return PlatformBox.IsSafe(gameObject, platform, 0f, null);
        }
    }
}
