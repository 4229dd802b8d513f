/*
 * Builds a chain of platforms outward from an entrance snap edge. Each new prefab instance is
 * attached to the previously placed one by matching an edge on the old platform that faces a
 * running heading with an edge on the new one that faces back. The new platform is then raised or
 * lowered by a random offset, and is sometimes joined through a vertical connector prefab. The
 * heading, _currentAngle, is seeded in TryPlacement from the entrance and advanced in
 * DoSinglePlacement, so the chain curls gradually within the angle limits. Each successful attach
 * is stored as a Link, which TryPlacement uses to move the exit and OnDrawGizmos uses for drawing.
 */
using Melbetix.Unity.Debug;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    using Debug = UnityEngine.Debug;
    public class PlatformBlobbyPlacer : SubPlatformPlacer
    {
        /// <summary>
        /// When the start edge's direction dotted with _upForward falls below this value, the new
        /// platform is lowered instead of raised and no vertical connector is tried.
        /// </summary>
        [SerializeField]
        private float _upDot = 0;

        [SerializeField]
        private float _minPlacementOffset = 1f;

        [SerializeField]
        private float _maxPlacementOffset = 3f;

        [SerializeField]
        private float _chanceForExtraBlob = 0.5f;

        [SerializeField]
        private int _placeCount = 10;

        [SerializeField]
        private Vector3 _upForward = Vector3.forward;

        [SerializeField]
        private float _minPlaceAngle = -90f;

        [SerializeField]
        private float _maxPlaceAngle = 90f;

        [SerializeField]
        private float _minAngleChangePerPlatform = 5f;

        [SerializeField]
        private float _maxAngleChangePerPlatform = 15f;

        /// <summary>
        /// Cosine cutoff for edge directions: with 0.25, an edge counts only when it is within
        /// about 75 degrees of the wanted direction.
        /// </summary>
        [SerializeField]
        private float _placeDotThreshold = 0.25f;

        [SerializeField]
        private ObjectSet _platforms = null;

        [SerializeField]
        private ObjectSet _verticalConnectors = null;

        [SerializeField]
        private float _verticalConnectorChance = 0.25f;

        private float _currentAngle = 0;

        /// <summary>
        /// Attaches newPlatform to attachPlatform. Returns false, leaving newPlatform for the
        /// caller to destroy, when the attach platform has no BlobbyMeta, the new one has no edges,
        /// or none of its edges face back.
        /// </summary>
        private bool DoSinglePlacement(GameObject attachPlatform, GameObject newPlatform)
        {
            var attachMeta = attachPlatform.GetComponent<BlobbyMeta>();

            if (attachMeta == null)
            {
                DebugMelbetix.LogErrorFormat("Attach platform {0} does not have a BlobbyMeta component added!", attachPlatform.name);
                return false;
            }

            var otherMeta = HelperFunctions.EnsureComponent<BlobbyMeta>(newPlatform);

            // Edges are copied from the PlatformCellContainer only when the meta has none yet, so
            // edges already on the meta are kept.
            if (otherMeta.Edges == null || otherMeta.Edges.Count == 0)
            {
                var cellContainer = newPlatform.GetComponent<PlatformCellContainer>();

                if (cellContainer != null)
                {
                    otherMeta.Edges = cellContainer.Edges;
                }
            }

            if (otherMeta.Edges == null || otherMeta.Edges.Count == 0)
            {
                DebugMelbetix.LogErrorFormat("Failed to find edges on {0}", newPlatform.name);
                return false;
            }

            var wonkifier = newPlatform.GetComponent<Wonkifier>();

            if (wonkifier != null)
            {
                wonkifier.Wonkify(Wonkifier.WonkPhase.PrePlacement);
            }

            // The heading moves by a random step and is then clamped. With the defaults, a heading
            // of 0 plus a step of 10 becomes 10, and after enough steps it stays at 90.
            var angleCriteria = Random.Range(_minAngleChangePerPlatform, _maxAngleChangePerPlatform);

            _currentAngle = Mathf.Clamp(_currentAngle + angleCriteria, _minPlaceAngle, _maxPlaceAngle);

            var directionCriteria = Quaternion.AngleAxis(_currentAngle, Vector3.up) * Vector3.forward;

            var validStartingPoints = new List<PlatformCellContainer.EdgeInfo>();

            for (var i = 0; i < attachMeta.Edges.Count; i++)
            {
                var edge = attachMeta.Edges[i];

                if (Vector3.Dot(edge.WorldDirection, directionCriteria) > _placeDotThreshold)
                {
                    validStartingPoints.Add(edge);
                }
            }

            // When no edge faces the heading, a random edge is used and its own direction becomes
            // the criterion, so the end-edge search below follows that edge.
            if (validStartingPoints.Count == 0)
            {
                var edge = HelperFunctions.RandomSample(attachMeta.Edges);

                directionCriteria = edge.WorldDirection;
                validStartingPoints.Add(edge);
            }

            // Flipped so that the new platform's chosen edge faces back toward the attach
            // platform.
            directionCriteria = -directionCriteria;

            var validEndPoints = new List<PlatformCellContainer.EdgeInfo>();

            for (var i = 0; i < otherMeta.Edges.Count; i++)
            {
                var edge = otherMeta.Edges[i];

                if (Vector3.Dot(edge.WorldDirection, directionCriteria) > _placeDotThreshold)
                {
                    validEndPoints.Add(edge);
                }
            }

            if (validEndPoints.Count == 0)
            {
                DebugMelbetix.LogErrorFormat("Unable to find valid in edges on {0}!", newPlatform.name);
                return false;
            }

            var edgeStart = HelperFunctions.RandomSample(validStartingPoints);
            var edgeEnd = HelperFunctions.RandomSample(validEndPoints);

            // Shifts the whole platform by the gap between the two edge points, bringing the
            // chosen in-edge onto the out-edge.
            newPlatform.transform.position += edgeStart.WorldPosition - edgeEnd.WorldPosition;

            var offset = Random.Range(_minPlacementOffset, _maxPlacementOffset);

            var doTest = true;
            // Example with _upForward set to forward and _upDot at 0: an edge facing back gives a
            // dot of -1, so the platform drops by the offset and the connector step is skipped.
            if (Vector3.Dot(edgeStart.WorldDirection, _upForward) < _upDot)
            {
                doTest = false;
                offset = -offset;
            }

            newPlatform.transform.position += Vector3.up * offset;

            if (doTest && _verticalConnectors != null && Random.value < _verticalConnectorChance)
            {
                var connector = _verticalConnectors.GetPrefab();

                if (connector != null)
                {
                    var instance = Instantiate(connector);
                    var snapEdges = instance.GetComponentsInChildren<SnapEdge>();
                    var entranceList = new List<SnapEdge>();
                    var exitList = new List<SnapEdge>();
                    var didPlace = false;

                    if (snapEdges.Length > 0)
                    {
                        for (var i = 0; i < snapEdges.Length; i++)
                        {
                            var edge = snapEdges[i];

                            if (edge.CanBeEntrance)
                            {
                                entranceList.Add(edge);
                            }

                            if (edge.CanBeExit)
                            {
                                exitList.Add(edge);
                            }
                        }
                    }

                    if (entranceList.Count > 0 && exitList.Count > 0)
                    {
                        var entrance = HelperFunctions.RandomSample(entranceList);
                        // An edge can be both an entrance and an exit. Removing the chosen
                        // entrance from the exits stops the connector from entering and leaving
                        // through the same edge.
                        exitList.Remove(entrance);
                        if (exitList.Count > 0)
                        {
                            RaycastHit hit;
                            Vector3 useEntrancePos = edgeStart.WorldPosition;

                            // When FindGeometryEdge reports a hit, its point replaces the edge
                            // position as the anchor.
                            if (edgeStart.FindGeometryEdge(out hit, false))
                            {
                                useEntrancePos = hit.point;
                            }

                            didPlace = true;
                            // Snap receives the anchor, a rotation facing opposite the start edge
                            // (its look rotation turned 180 degrees about up), and the entrance's
                            // current pose.
                            SnapEdge.Snap(
                                instance.transform,
                                useEntrancePos,
                                Quaternion.LookRotation(edgeStart.WorldDirection) * Quaternion.AngleAxis(180, Vector3.up),
                                entrance.transform.position,
                                entrance.transform.rotation);

                            var exit = HelperFunctions.RandomSample(exitList);
                            Vector3 useExitPos = edgeEnd.WorldPosition;

                            if (edgeEnd.FindGeometryEdge(out hit, false))
                            {
                                useExitPos = hit.point;
                            }

                            // The platform, already offset above, is shifted again so its in-edge
                            // point lands on the connector's chosen exit.
                            newPlatform.transform.position += exit.transform.position - useExitPos;
                        }
                        else
                        {
                            DebugMelbetix.LogError("No exits!");
                        }
                    }
                    else
                    {
                        Debug.LogErrorFormat("No entrances {0} or no exists {1}!", entranceList.Count, exitList.Count);
                    }

                    // A connector that could not be snapped is destroyed; the platform placement
                    // itself still counts as a success.
                    if (!didPlace)
                    {
                        DebugMelbetix.LogErrorFormat("Failed to place {0}", instance.name);
                        Destroy(instance);
                    }
                }
            }

            if (wonkifier != null)
            {
                wonkifier.Wonkify(Wonkifier.WonkPhase.PostPlacement);
            }

            if (_links == null)
            {
                _links = new List<Link>();
            }

            _links.Add(new Link
            {
                StartEdge = edgeStart,
                EndEdge = edgeEnd
            });

            return true;
        }

        public override bool TryPlacement(PlatformSnapPlacer placer, SnapEdge entrance, SnapEdge exit)
        {
            // Prepare takes the fields by reference and may replace them, so the null check on
            // _platforms has to come after it.
            ObjectSet.Prepare(ref _platforms);
            ObjectSet.Prepare(ref _verticalConnectors);

            if (_platforms == null)
            {
                DebugMelbetix.LogError("No platform set!");
                return false;
            }

            var currentPlatform = entrance.gameObject;

            // A synthetic edge, built from a zero position, a back direction and the entrance
            // transform, is added to the entrance's BlobbyMeta so the first DoSinglePlacement has
            // an edge to attach to.
            var startingEdge = new PlatformCellContainer.EdgeInfo(0, 0, Vector3.zero, Vector3.back, entrance.transform);

            HelperFunctions.EnsureComponent<BlobbyMeta>(currentPlatform).Edges.Add(startingEdge);

            // DeltaAngle maps the yaw into the range -180..180 so the clamp in DoSinglePlacement
            // works on signed angles; a yaw of 270 becomes -90.
            _currentAngle = Mathf.DeltaAngle(0f, Quaternion.LookRotation(startingEdge.WorldDirection).eulerAngles.y);

            // Each iteration is one attempt. A null prefab or a failed placement still uses up an
            // attempt, and after a failure the chain continues from the last platform placed.
            for (var i = 0; i < _placeCount; i++)
            {
                var prefab = _platforms.GetPrefab();

                if (prefab == null)
                {
                    continue;
                }

                var instance = Instantiate(prefab);

                if (DoSinglePlacement(currentPlatform, instance))
                {
                    currentPlatform = instance;

                    if (placer != null)
                    {
                        // The snap placer is told of each platform added, once per success.
                        placer.AddPlatformToCurrentRegion(currentPlatform);
                        placer.ConsumeSinglePlacement();
                    }
                }
                else
                {
                    DebugMelbetix.LogErrorFormat("Failed to place {0}", instance.name);
                    Destroy(instance);
                }
            }

            // The exit is moved to the newest link's end edge, preferring a geometry hit, and
            // turned to face along that link's start edge. With no links, the exit is left
            // untouched.
            if (_links != null && _links.Count > 0)
            {
                var last = _links[_links.Count - 1];

                Vector3 lastExitPos = last.EndEdge.WorldPosition;
                RaycastHit hit;

                if (last.EndEdge.FindGeometryEdge(out hit, true))
                {
                    lastExitPos = hit.point;
                }

                exit.transform.position = lastExitPos;

                exit.transform.rotation = Quaternion.LookRotation(last.StartEdge.WorldDirection);
            }

            return true;
        }

        /// <summary>
        /// Per-platform edge list used for matching; EnsureComponent puts one on the entrance and
        /// on each new platform.
        /// </summary>
        private class BlobbyMeta : MonoBehaviour
        {
            public bool HasEntrance;
            public Vector3 EntranceDirection;
            public List<PlatformCellContainer.EdgeInfo> Edges = new List<PlatformCellContainer.EdgeInfo>();
        }

        private class Link
        {
            public PlatformCellContainer.EdgeInfo StartEdge;
            public PlatformCellContainer.EdgeInfo EndEdge;
        }

        public PlatformCellContainer _testObject;
        public bool _doTest;
        private List<PlatformCellContainer.EdgeInfo> _foundEdges;

        private List<Link> _links;

        /// <summary>
        /// Editor debug drawing. Setting _doTest with a test object computes that object's edges
        /// once and resets the flag. Those edges and all links are then drawn on every gizmo pass,
        /// the links as cyan start rays, red connecting lines and yellow end rays.
        /// </summary>
        private void OnDrawGizmos()
        {
            if (_doTest && _testObject != null)
            {
                _doTest = false;
                _foundEdges = PlatformCellContainer.FindEdges(_testObject);
            }

            if (_foundEdges != null)
            {
                foreach (var edge in _foundEdges)
                {
                    Gizmos.DrawRay(edge.WorldPosition, edge.WorldDirection);
                    Gizmos.DrawWireCube(edge.WorldPosition, Vector3.one * 0.1f);
                }
            }

            if (_links != null)
            {
                foreach (var link in _links)
                {
                    Gizmos.color = Color.cyan;
                    Gizmos.DrawRay(link.StartEdge.WorldPosition, link.StartEdge.WorldDirection);
                    Gizmos.DrawSphere(link.StartEdge.WorldPosition, 0.1f);

                    Gizmos.color = Color.red;
                    Gizmos.DrawLine(link.StartEdge.WorldPosition, link.EndEdge.WorldPosition);

                    Gizmos.color = Color.yellow;
                    Gizmos.DrawRay(link.EndEdge.WorldPosition, link.EndEdge.WorldDirection);
                    Gizmos.DrawSphere(link.EndEdge.WorldPosition, 0.1f);
                }
            }
        }
    }
}
