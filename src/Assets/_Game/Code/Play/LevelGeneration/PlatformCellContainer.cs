/*
 * Turns a platform's child colliders into a grid of downward-raycast cells, each classed by its
 * surface normal and edge drops, then finds edges and rectangular spawn regions on that grid.
 * GenerateCells must run first: it sets the grid origin and rotation and fills rows (one per grid
 * Z step) of columns (one per grid X step), and every other query reads those stored cells.
 * FindEdges and GenerateSpawnList only read cell types, while ClaimOverlappedRegions and
 * SpawnRegion.Claim mark cells as taken. ClampBoundsToMesh, if called before GenerateCells, limits
 * which hit points may stay non-empty.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Melbetix.SuperLucky;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    using Physics = UnityEngine.Physics;
    /// <summary>
    /// Holds the serialized cell grid for one platform object and the queries built on it; cell
    /// centers and normals are kept in this transform's local space.
    /// </summary>
    public class PlatformCellContainer : MonoBehaviour
    {
        /// <summary>
        /// One grid sample: the local hit point, its local normal and the class chosen for it. Only
        /// type, center and normal are serialized.
        /// </summary>
        [Serializable]
        public class Cell
        {
            [SerializeField]
            private CellType _cellType = default(CellType);

            [SerializeField]
            private Vector3 _center = default(Vector3);

            [SerializeField]
            private Vector3 _normal = default(Vector3);

            public CellType Type { get { return _cellType; } }

            public Vector3 Center { get { return _center; } }

            public Vector3 Normal { get { return _normal; } }

            public bool IsEmpty { get { return _cellType == CellType.Empty; } }

            public bool IsGround { get { return _cellType == CellType.Ground; } }
            
            public bool IsEdge { get { return _cellType == CellType.GroundEdge; } }


            /// <summary>
            /// Not marked for serialization, so a claim lives only in memory; nothing shown here
            /// ever clears it once Claim sets it.
            /// </summary>
            private bool _isClaimed = false;

            public bool IsClaimed { get { return _isClaimed; } }

            public void Claim()
            {
                _isClaimed = true;
            }

            /// <summary>
            /// Used when rows are padded with filler columns; the default CellType is Empty, so
            /// such cells are skipped by every type-based query.
            /// </summary>
            public Cell()
            {
            }

            public Cell(Vector3 center, Vector3 normal, CellType cellType)
            {
                _center = center;
                _normal = normal;
                _cellType = cellType;
            }

        }

        /// <summary>
        /// Describes an edge of geometry.  Knows its own coordinate, position in the world, and can calculate which geometry it is an edge of.
        /// </summary>
        public class EdgeInfo
        {
            /// <summary>
            /// The edge ray starts this far outward from the cell center and travels exactly this
            /// far back, so it ends level with the center.
            /// </summary>
            private const float OutwardsTraceOffset = 100;
            /// <summary>
            /// Drops the ray slightly below the cell's hit point so it strikes the side of the
            /// geometry rather than skimming its top.
            /// </summary>
            private const float DownwardsTraceOffset = 0.25f;

            public EdgeInfo(int x, int y, Vector3 localPosition, Vector3 localDirection, Transform anchor, Cell cell = null)
            {
                X = x;
                Y = y;
                LocalPosition = localPosition;
                LocalDirection = localDirection;
                Anchor = anchor;
                Cell = cell;
            }

            /// <summary>
            /// X coordinate of edge cell
            /// </summary>
            public int X { get; private set; }
            /// <summary>
            /// Y of edge cell
            /// </summary>
            public int Y { get; private set; }
            /// <summary>
            /// Transform that edge position is defined relative to
            /// </summary>
            public Transform Anchor { get; private set; }
            /// <summary>
            /// Position of edge cell relative to the anchor
            /// </summary>
            public Vector3 LocalPosition { get; private set; }
            /// <summary>
            /// Position of the edge cell in the world
            /// </summary>
            public Vector3 WorldPosition { get { return Anchor.TransformPoint(LocalPosition); } }
            /// <summary>
            /// Direction of edge relative to Anchor
            /// </summary>
            public Vector3 LocalDirection { get; private set; }
            /// <summary>
            /// Direction of edge in the world
            /// </summary>
            public Vector3 WorldDirection { get { return Anchor.TransformDirection(LocalDirection); } }
            /// <summary>
            /// Cell for which we are the edge
            /// </summary>
            public Cell Cell { get; private set; }
            /// <summary>
            /// Find the actual geometry that this edge denotes.  Assumes a flat plane and perpendicular line from the edge cell center, and that the transform that the cell describes contains colliders that have their polygons oriented to face outwards.
            /// </summary>
            /// <param name="oppositeEdge">Raycast from the opposite edge rather than our own.</param>
            public bool FindGeometryEdge(out RaycastHit hit, bool oppositeEdge = false)
            {
                // With no anchor there is nothing to test ownership against, so this falls through
                // to the failed result.
                if (Anchor != null)
                {
                    // LocalDirection comes from unit axis vectors rotated by a quaternion, and
                    // TransformDirection ignores scale, so this is a 100-unit offset.
                    Vector3 direction = WorldDirection * OutwardsTraceOffset;
                    if (oppositeEdge)
                    {
                        direction = -direction;
                    }
                    // Returns the first hit, in the array's order, that belongs to the anchor's
                    // hierarchy; hits on other objects between the start and the cell are skipped.
                    foreach (RaycastHit raycastHit in Physics.RaycastAll(WorldPosition + direction + Vector3.down * DownwardsTraceOffset, -direction, OutwardsTraceOffset))
                    {
                        if (HelperFunctions.IsDeepChildOf(raycastHit.transform, Anchor))
                        {
                            hit = raycastHit;
                            return true;
                        }
                    }
                }
                hit = new RaycastHit();
                return false;
            }
        }

        /// <summary>
        /// Describes a region that we can spawn into.  Provides a rectangular collider and information about our rotation and position in the world.
        /// </summary>
        public class SpawnRegion
        {
            /// <summary>
            /// The bounds arrive with a world-space center but a size measured in grid cells times
            /// cell size, with Y fixed to one cell.
            /// </summary>
            public SpawnRegion(PlatformCellContainer container, Quaternion rotation, Bounds localBounds, int startX, int startY, int endX, int endY)
            {
                Container = container;
                Rotation = rotation;
                _startX = startX;
                _startY = startY;
                _endX = endX;
                _endY = endY;

                // Set our length-wise rotation (to account for it being easier to spawn a long rectangle on one
                // axis rather than a wide one on another), but only if we are long along our Z axis.
                if (localBounds.size.z >= localBounds.size.x)
                {
                    LengthwiseRotation = Rotation;
                }
                else
                {
                    LengthwiseRotation = Rotation * Quaternion.AngleAxis(90, Vector3.up);
                }
                LocalBounds = localBounds;
            }

            public Quaternion Rotation { get; private set; }
            /// <summary>
            /// Rotation, but with longest side along Z.
            /// </summary>
            public Quaternion LengthwiseRotation { get; private set; }

            public Bounds LocalBounds { get; private set; }

            public Vector3 Center { get { return LocalBounds.center; } }

            public PlatformCellContainer Container { get; private set; }

            private int _startX;
            public int StartX { get { return _startX; } }

            private int _startY;
            public int StartY { get { return _startY; } }

            private int _endX;
            public int EndX { get { return _endX; } }

            private int _endY;
            public int EndY { get { return _endY; } }

            /// <summary>
            /// Start values are inclusive and end values exclusive, matching the half-open range
            /// GenerateSpawnRegion builds; cells outside the grid come back null and are skipped.
            /// </summary>
            public void Claim()
            {
                for (var x = _startX; x < _endX; x++)
                {
                    for (var y = _startY; y < _endY; y++)
                    {
                        var cell = Container.GetCell(x, y);
                        if (cell != null)
                        {
                            cell.Claim();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Declared in rising order of how unfit a cell is to stand on, and GenerateCells relies on
        /// this order when a corner sample may replace the center's class with a higher value.
        /// </summary>
        public enum CellType
        {
            Empty = 0,
            Ground = 1,
            Slope = 2,
            Wall = 3,
            GroundEdge = 4
        }

        [Serializable]
        public class CellRow
        {
            /// <summary>
            /// Columns can be fewer in some rows than others, so every reader checks ColumnCount
            /// per row.
            /// </summary>
            [SerializeField]
            private List<Cell> _columns = new List<Cell>();

            public int ColumnCount { get { return _columns.Count; } }

            public void AppendColumn(Cell cell)
            {
                _columns.Add(cell);
            }

            public Cell GetColumn(int index)
            {
                // No bounds check: an index outside 0..ColumnCount-1 throws, so use GetCell on the
                // container when a miss is possible.
                return _columns[index];
            }

            /// <summary>
            /// Negative indexes are ignored. An index past the end pads the gap with Empty cells,
            /// e.g. setting index 3 on a two-column row adds one filler at 2 and then the cell at
            /// 3.
            /// </summary>
            public void SetColumn(int index, Cell cell)
            {
                if (index < 0)
                {
                    return;
                }
                if (index < _columns.Count)
                {
                    _columns[index] = cell;
                }
                else
                {
                    for (var i = _columns.Count; i < index; i++)
                    {
                        _columns.Add(new Cell());
                    }
                    _columns.Add(cell);
                }
            }
        }

        /// <summary>
        /// Normal Y thresholds are read top down in GetCellTypeForNormal: above 0.707 is Ground,
        /// above 0.1 Slope, above -0.1 Wall, otherwise Empty.
        /// </summary>
        public const float WallNormal = -0.1f;
        /// <summary>
        /// A corner sample whose hit height differs from the center hit by more than this marks the
        /// cell as GroundEdge.
        /// </summary>
        public const float EdgeFallDistance = 1;
        /// <summary>
        /// Height of the test box ClaimOverlappedRegions builds around each cell.
        /// </summary>
        public const float OverlapCellClaimYSize = 10;
        /// <summary>
        /// Added to the bounds height so the downward ray reaches a little below the lowest
        /// collider.
        /// </summary>
        private const float UpTraceGrace = 0.1f;
        private const float GroundNormal = 0.707f;
        private const float SlopeNormal = 0.1f;
        [SerializeField]
        private float _cellSize = 3;
        [SerializeField]
        private List<CellRow> _rows = new List<CellRow>();

        [SerializeField]
        private Vector3 _originOffset = default(Vector3);
        [SerializeField]
        [Tooltip("Offset in world space for calculating where we begin the bottom left corner of our first cell.")]
        private Vector3 _localOrigin = default(Vector3);
        public Vector3 LocalOrigin { get { return _localOrigin; } }
        public Vector3 WorldOrigin { get { return transform.TransformPoint(_localOrigin); } }

        [SerializeField]
        private Quaternion _localRotation;
        public Quaternion LocalRotation { get { return _localRotation; } }
        public Quaternion WorldRotation { get { return transform.rotation * _localRotation; } }

        [SerializeField]
        private bool _limitCellBounds = false;
        [SerializeField]
        private Vector3 _minCellBounds = default(Vector3);
        [SerializeField]
        private Vector3 _maxCellBounds = default(Vector3);

        [SerializeField]
        private Transform _startReference = null;

        [SerializeField]
        private Transform _endReference = null;

        private List<EdgeInfo> _edges = null;
        /// <summary>
        /// Built on the first read and reused for every later read.
        /// </summary>
        public List<EdgeInfo> Edges
        {
            get
            {
                if (_edges == null)
                {
                    _edges = FindEdges(this);
                }
                return _edges;
            }
        }
        public int RowCount { get { return _rows.Count; } }

        public float CellSize { get { return _cellSize; } }

        /// <summary>
        /// Adds an edge facing (xd, yd) from ground cell (x, y) when the next cell that way is
        /// missing, Empty or GroundEdge and the one after it is missing or Empty. For example, a
        /// Ground cell at (2,3) with a GroundEdge at (2,4) and nothing at (2,5) gets a forward
        /// edge; a Wall or Slope at (2,4) gives none.
        /// </summary>
        public static void TryEdge(int x, int y, int xd, int yd, Vector3 localDirection, PlatformCellContainer container, List<EdgeInfo> edges)
        {
            Cell forward = container.GetCell(x + xd, y + yd);
            if (forward == null || forward.IsEmpty || forward.IsEdge)
            {
                Cell forwardForward = container.GetCell(x + xd * 2, y + yd * 2);
                if (forwardForward == null || forwardForward.IsEmpty)
                {
                    Cell cell = container.GetCell(x, y);
                    Vector3 position = cell.Center;
                    // The cell center is in the container transform's local space, so the
                    // container transform is the anchor that turns it back into a world point.
                    edges.Add(new EdgeInfo(x, y, position, container.LocalRotation * localDirection, container.transform, cell));
                }
            }
        }

        /// <summary>
        /// Scans only Ground cells and tests all four grid directions, so one isolated cell can add
        /// up to four edges. Returns null for a null container and an empty list when no cell
        /// qualifies.
        /// </summary>
        public static List<EdgeInfo> FindEdges(PlatformCellContainer cellContainer)
        {
            if (cellContainer == null)
            {
                return null;
            }
            List<EdgeInfo> edges = new List<EdgeInfo>();
            for (var y = 0; y < cellContainer.RowCount; y++)
            {
                CellRow row = cellContainer.GetRow(y);
                if (row == null)
                {
                    continue;
                }
                for (var x = 0; x < row.ColumnCount; x++)
                {
                    Cell cell = row.GetColumn(x);
                    if (cell == null || !cell.IsGround)
                    {
                        continue;
                    }
                    TryEdge(x, y, 0, 1, Vector3.forward, cellContainer, edges);
                    TryEdge(x, y, 1, 0, Vector3.right, cellContainer, edges);
                    TryEdge(x, y, 0, -1, -Vector3.forward, cellContainer, edges);
                    TryEdge(x, y, -1, 0, -Vector3.right, cellContainer, edges);
                }
            }
            return edges;
        }

        /// <summary>
        /// Compares smaller with smaller and larger with larger, so a rectangle fits whichever way
        /// round it lies. For example current 6 by 12 against desired 9 by 6 passes (6 ≥ 6, 12 ≥
        /// 9); 3 by 12 against 6 by 9 fails on 3 &lt; 6.
        /// </summary>
        static bool IsSizeMet(float currentA, float currentB, float desiredA, float desiredB)
        {
            float min = Mathf.Min(currentA, currentB);
            float minDesired = Mathf.Min(desiredA, desiredB);
            if (min < minDesired)
            {
                return false;
            }
            float max = Mathf.Max(currentA, currentB);
            float maxDesired = Mathf.Max(desiredA, desiredB);
            if (max < maxDesired)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Default spawn filter. It accepts only Ground, so GroundEdge and Slope cells are
        /// excluded, and it does not look at IsClaimed.
        /// </summary>
        public static bool GroundCellFilter(Cell cell)
        {
            return cell.Type == CellType.Ground;
        }

        /// <summary>
        /// For example a flat floor with normal (0, 1, 0) gives Ground, normal Y 0.5 gives Slope, a
        /// vertical face with Y 0 gives Wall, and a downward face gives Empty.
        /// </summary>
        public static CellType GetCellTypeForNormal(Vector3 normal)
        {
            if (normal.y > GroundNormal)
            {
                return CellType.Ground;
            }
            else if (normal.y > SlopeNormal)
            {
                return CellType.Slope;
            }
            else if (normal.y > WallNormal)
            {
                return CellType.Wall;
            }
            else
            {
                return CellType.Empty;
            }
        }

        public CellRow GetRow(int index)
        {
            // Unchecked list index: a row index outside the range throws.
            return _rows[index];
        }

        /// <summary>
        /// Returns null for any coordinate off the grid, including a column past the end of a
        /// shorter row, which is what lets line scans and neighbour checks stop at the border.
        /// </summary>
        public Cell GetCell(int x, int y)
        {
            if (x < 0 || y < 0 || y >= RowCount)
            {
                return null;
            }
            CellRow row = _rows[y];
            if (x >= row.ColumnCount)
            {
                return null;
            }
            return row.GetColumn(x);
        }

        /// <summary>
        /// Grows the grid as needed. For example SetCell(2, 3) on an empty grid adds three empty
        /// rows, creates row 3, pads columns 0 and 1 with Empty cells and stores the value at
        /// column 2.
        /// </summary>
        public void SetCell(int x, int y, Cell value)
        {
            if (x < 0 || y < 0)
            {
                return;
            }
            CellRow row;
            if (y < _rows.Count)
            {
                row = _rows[y];
            }
            else
            {
                for (var i = _rows.Count; i < y; i++)
                {
                    _rows.Add(new CellRow());
                }
                row = new CellRow();
                _rows.Add(row);
            }
            row.SetColumn(x, value);
        }

        /// <summary>
        /// Cells already claimed or Empty are skipped; every other cell whose box
        /// PlatformBox.IsSafe rejects is claimed.
        /// </summary>
        public void ClaimOverlappedRegions()
        {
            for (var y = 0; y < RowCount; y++)
            {
                CellRow row = _rows[y];
                for (var x = 0; x < row.ColumnCount; x++)
                {
                    Cell cell = row.GetColumn(x);
                    if (cell == null || cell.IsEmpty || cell.IsClaimed)
                    {
                        continue;
                    }
                    Vector3 position = transform.TransformPoint(cell.Center);
                    // Box is one cell wide and deep and OverlapCellClaimYSize tall, centered on
                    // the cell's world hit point and turned by WorldRotation.
                    if (!PlatformBox.IsSafe(transform, position, new Vector3(CellSize, OverlapCellClaimYSize, CellSize), WorldRotation))
                    {
                        cell.Claim();
                    }
                }
            }
        }

        public void GenerateCells()
        {
            // Discards all earlier cells, claims included, before rebuilding the grid.
            _rows.Clear();
            Bounds bounds = new Bounds();
            // With no colliders the bounds stay a zero-size box at the world origin, giving a zero
            // cell count and an empty grid.
            Collider[] colliders = GetComponentsInChildren<Collider>();
            for (var i = 0; i < colliders.Length; i++)
            {
                Collider collider = colliders[i];
                if (i == 0)
                {
                    bounds = collider.bounds;
                }
                else
                {
                    bounds.Encapsulate(collider.bounds);
                }
            }
            // Puts the origin at the minimum X and Z corner but at the top of the bounds, so rays
            // cast from there downward cover the whole height.
            _localOrigin = transform.InverseTransformPoint(bounds.min + Vector3.up * (bounds.max.y - bounds.min.y) + _originOffset);
            // Stores the inverse of the current rotation, so WorldRotation equals identity until
            // the transform turns again, and the grid axes follow the world axes at generation
            // time.
            _localRotation = Quaternion.Inverse(transform.rotation);

            float height = bounds.size.y + UpTraceGrace;

            // Cell counts are rounded, so e.g. bounds 10 wide with cell size 3 give 3 columns and
            // the leftover strip is not sampled.
            int noCellsX = Mathf.RoundToInt(bounds.size.x / CellSize);
            int noCellsY = Mathf.RoundToInt(bounds.size.z / CellSize);

            Vector3 worldOrigin = WorldOrigin;
            Quaternion worldRotation = WorldRotation;

            Vector3 right = worldRotation * Vector3.right;
            Vector3 up = worldRotation * Vector3.up;
            Vector3 forward = worldRotation * Vector3.forward;

            const float grace = 0.1f;
            for (var localX = 0; localX < noCellsX; localX++)
            {
                for (var localY = 0; localY < noCellsY; localY++)
                {
                    // Offset by half the cell size in all directions to get the center
                    // of each cell.
                    // (we already have half offset for the Y, because of the height)
                    Vector3 cellPosition =
                        worldOrigin + right * ((localX + 0.5f) * CellSize)
                        + (WorldRotation * forward * ((localY + 0.5f) * CellSize)) + up * grace;

                    Vector3 worldPosition;
                    Vector3 worldNormal;
                    RaycastHit hit;

                    CellType cellType = CellType.Empty;
                    // Casts against all layers and ignores triggers; a miss leaves the cell Empty.
                    if (Physics.Raycast(cellPosition, Vector3.down, out hit, height, -1, QueryTriggerInteraction.Ignore))
                    {
                        worldPosition = hit.point;
                        worldNormal = hit.normal;
                        cellType = GetCellTypeForNormal(hit.normal);

                        bool onEdge = false;
                        // Samples the four cell corners, at half a cell either way on each axis. A
                        // miss or a height jump above EdgeFallDistance makes the cell GroundEdge;
                        // the break happens only after the inner loop ends, so one column of
                        // corners always runs in full.
                        for (var dx = 0; dx < 2; dx++)
                        {
                            for (var dy = 0; dy < 2; dy++)
                            {
                                Vector3 rayStart = cellPosition + right * ((dx - 0.5f) * CellSize) + forward * ((dy - 0.5f) * CellSize);

                                if (Physics.Raycast(rayStart, Vector3.down, out hit, height, -1, QueryTriggerInteraction.Ignore))
                                {
                                    if (Mathf.Abs(hit.point.y - worldPosition.y) > EdgeFallDistance)
                                    {
                                        onEdge = true;
                                        cellType = CellType.GroundEdge;
                                    }
                                    else
                                    {
                                        // While no edge has been found, a corner may raise the
                                        // class to a less walkable one, e.g. a Ground center with
                                        // one Slope corner becomes Slope.
                                        if (!onEdge)
                                        {
                                            CellType alternateCellType = GetCellTypeForNormal(hit.normal);
                                            if (alternateCellType > cellType)
                                            {
                                                cellType = alternateCellType;
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    onEdge = true;
                                    cellType = CellType.GroundEdge;
                                }
                            }
                            if (onEdge)
                            {
                                break;
                            }
                        }
                    }
                    else
                    {
                        // A miss still stores a cell at the ray start with an upward normal, so
                        // the grid keeps one entry per sampled position.
                        worldPosition = cellPosition;
                        worldNormal = up;
                    }

                    // The stored hit point and normal come from the center ray, not from the
                    // corner rays that overwrote hit.
                    Vector3 localPosition = transform.InverseTransformPoint(worldPosition);
                    Vector3 localNormal = transform.InverseTransformDirection(worldNormal);

                    // Check bounds
                    if (_limitCellBounds)
                    {
                        if (localPosition.x < _minCellBounds.x ||
                            localPosition.y < _minCellBounds.y ||
                            localPosition.z < _minCellBounds.z ||
                            localPosition.x > _maxCellBounds.x ||
                            localPosition.y > _maxCellBounds.y ||
                            localPosition.z > _maxCellBounds.z)
                        {
                            cellType = CellType.Empty;
                        }
                    }

                    // localX picks the column and localY the row, so rows run along the grid's Z
                    // axis.
                    SetCell(localX, localY, new Cell(localPosition, localNormal, cellType));
                }
            }
        }

        /// <summary>
        /// Counts consecutive cells from (x, y), stepping by the direction, until the grid ends or
        /// the filter rejects a cell; returns 0 if the starting cell itself fails.
        /// </summary>
        private int GetLineLength(int x, int y, int xDirection, int yDirection, Func<Cell, bool> filter)
        {
            var length = 0;
            while (true)
            {
                var cell = GetCell(x, y);
                if (cell == null || !filter(cell))
                {
                    return length;
                }
                x += xDirection;
                y += yDirection;
                length += 1;
            }
        }

        /// <summary>
        /// Returns null when the point's column or row lies outside the grid.
        /// </summary>
        public Cell GetNearestCell(Vector3 worldPosition)
        {
            int x;
            int y;
            GetCellCoordinates(worldPosition, out x, out y);
            return GetCell(x, y);
        }

        /// <summary>
        /// Reverses the grid placement and floors by cell size, ignoring height. For example with
        /// cell size 3, a grid-local offset of (7.5, y, 4) gives x 2 and y 1; points before the
        /// origin give negative values.
        /// </summary>
        public void GetCellCoordinates(Vector3 worldPosition, out int x, out int y)
        {
            Vector3 localPosition = transform.InverseTransformPoint(worldPosition);
            localPosition -= _localOrigin;
            localPosition = Quaternion.Inverse(_localRotation) * localPosition;
            x = Mathf.FloorToInt(localPosition.x / CellSize);
            y = Mathf.FloorToInt(localPosition.z / CellSize);
        }

        /// <summary>
        /// Gets the cell's position in the world based on origin and rotation
        /// </summary>
        public Vector3 GetCellWorldPosition(int x, int y)
        {
            // Places the point at the middle of the cell but at the origin's height, so it can
            // differ from the stored hit point in Center.
            Vector3 localPosition = _localOrigin + (_localRotation * (new Vector3(x + 0.5f, 0f, y + 0.5f) * CellSize));
            return transform.TransformPoint(localPosition);
        }

        /// <summary>
        /// Grows a rectangle from a cell the caller has already checked: first a run along (xfirst,
        /// yfirst), then for each cell of that run a run along (xsecond, ysecond), keeping the
        /// shortest. With cell size 3 and minimums 6 by 6, a run of 4 and counter runs 3, 2, 5, 3
        /// give a 4 by 2 cell region of 12 by 6 units.
        /// </summary>
        SpawnRegion GenerateSpawnRegion(int x, int y, int xfirst, int yfirst, int xsecond, int ysecond, float minA, float minB, Func<Cell, bool> filter)
        {
            // The 1 counts the start cell itself, which GetLineLength is not asked about.
            int firstLineLength = 1 + GetLineLength(x + xfirst, y + yfirst, xfirst, yfirst, filter);
            float minSize = Mathf.Min(minA, minB);
            // Not valid if length isn't at least the minimum size for either dimension.
            float lineLengthUnits = firstLineLength * CellSize;
            // A run shorter than the smaller minimum cannot satisfy either side, so this rejects
            // early before measuring the counter runs.
            if (lineLengthUnits < Mathf.Min(minA, minB))
            {
                return null;
            }
            int counterLength = -1;
            for (var i = 0; i < firstLineLength; i++)
            {
                var lineCounterLength = 1 + GetLineLength(
                    x + xfirst * i + xsecond,
                    y + yfirst * i + ysecond,
                    xsecond,
                    ysecond,
                    filter
                );
                // Only a new shortest counter run can shrink the rectangle, so the size test is
                // repeated only then.
                if (counterLength < 0 || lineCounterLength < counterLength)
                {
                    counterLength = lineCounterLength;
                    float counterLengthUnits = lineCounterLength * CellSize;
                    if (!IsSizeMet(lineLengthUnits, counterLengthUnits, minA, minB))
                    {
                        return null;
                    }
                }
            }
            Quaternion rotation = WorldRotation;
            Vector3 worldOrigin = WorldOrigin;
            // Start lies just past the first run and end just past the counter run; after the
            // swaps below each axis holds a half-open cell range, e.g. start X x and end X x + 4.
            int startX = x + firstLineLength * xfirst;
            int startY = y + firstLineLength * yfirst;
            int endX = x + counterLength * xsecond;
            int endY = y + counterLength * ysecond;
            // sort start and end into what is geometrically low and what is geometrically high
            if (startX > endX)
            {
                int swapX = startX;
                startX = endX;
                endX = swapX;
            }
            if (startY > endY)
            {
                int swapY = startY;
                startY = endY;
                endY = swapY;
            }
            // Cell indexes times cell size give cell corners, so the midpoint of min and max is
            // the rectangle's middle, e.g. columns 0 to 4 at size 3 span 0 to 12 with the middle
            // at 6.
            var localMin = new Vector3(startX, 0, startY) * CellSize;
            var localMax = new Vector3(endX, 0, endY) * CellSize;
            var localBoundSize = localMax - localMin;
            localBoundSize.x = Mathf.Abs(localBoundSize.x);
            localBoundSize.y = CellSize;
            localBoundSize.z = Mathf.Abs(localBoundSize.z);
            var worldMin = worldOrigin + rotation * localMin;
            var worldMax = worldOrigin + rotation * localMax;
            var worldPosition = worldMin + (worldMax - worldMin) * 0.5f;
            return new SpawnRegion(this, rotation, new Bounds(worldPosition, localBoundSize), startX, startY, endX, endY);
        }

        /// <summary>
        /// Every accepted cell tries a horizontal-first and a vertical-first rectangle and keeps
        /// both when found, so regions from neighbouring start cells overlap and one cell can add
        /// two. Claimed cells only stop a region if the given filter checks IsClaimed.
        /// </summary>
        public List<SpawnRegion> GenerateSpawnList(float minSizeA, float minSizeB, Func<Cell, bool> filter = null)
        {
            if (filter == null)
            {
                filter = GroundCellFilter;
            }
            float minSize = Mathf.Min(minSizeA, minSizeB);
            List<SpawnRegion> regions = new List<SpawnRegion>();
            for (var y = 0; y < RowCount; y++)
            {
                var row = _rows[y];
                for (var x = 0; x < row.ColumnCount; x++)
                {
                    var cell = row.GetColumn(x);
                    if (cell == null || !filter(cell))
                    {
                        continue;
                    }
                    SpawnRegion hResult = GenerateSpawnRegion(x, y, 1, 0, 0, 1, minSizeA, minSizeB, filter);
                    if (hResult != null)
                    {
                        regions.Add(hResult);
                    }
                    SpawnRegion vResult = GenerateSpawnRegion(x, y, 0, 1, 1, 0, minSizeA, minSizeB, filter);
                    if (vResult != null)
                    {
                        regions.Add(vResult);
                    }
                }
            }
            return regions;
        }

        /// <summary>
        /// Union of all child MeshRenderer bounds in world space; with no renderers it returns a
        /// zero-size box at the world origin.
        /// </summary>
        public Bounds CalculateWorldBounds()
        {
            var renderers = GetComponentsInChildren<MeshRenderer>();
            Bounds result = new Bounds();
            for (var i = 0; i < renderers.Length; i++)
            {
                var renderer = renderers[i];
                if (i > 0)
                {
                    result.Encapsulate(renderer.bounds);
                }
                else
                {
                    result = renderer.bounds;
                }
            }
            return result;
        }

        /// <summary>
        /// Yields the eight corners of an axis-aligned box, with X changing fastest, then Y, then
        /// Z.
        /// </summary>
        IEnumerable<Vector3> EachCorner(Bounds bounds)
        {
            yield return bounds.min;
            yield return new Vector3(bounds.max.x, bounds.min.y, bounds.min.z);
            yield return new Vector3(bounds.min.x, bounds.max.y, bounds.min.z);
            yield return new Vector3(bounds.max.x, bounds.max.y, bounds.min.z);
            yield return new Vector3(bounds.min.x, bounds.min.y, bounds.max.z);
            yield return new Vector3(bounds.max.x, bounds.min.y, bounds.max.z);
            yield return new Vector3(bounds.min.x, bounds.max.y, bounds.max.z);
            yield return bounds.max;
        }

        /// <summary>
        /// Converts the renderers' world box into this transform's local space by taking the min
        /// and max of all eight corners, so a rotated object still gets a local box enclosing it.
        /// Turns on the limit that GenerateCells applies to later builds.
        /// </summary>
        public void ClampBoundsToMesh()
        {
            Bounds worldBounds = CalculateWorldBounds();
            _limitCellBounds = true;
            var hasFirstCorner = false;
            foreach (var corner in EachCorner(worldBounds))
            {
                var cornerVertex = transform.InverseTransformPoint(corner);
                if (hasFirstCorner)
                {
                    _minCellBounds = Vector3.Min(_minCellBounds, cornerVertex);
                    _maxCellBounds = Vector3.Max(_maxCellBounds, cornerVertex);
                }
                else
                {
                    hasFirstCorner = true;
                    // The first corner seeds both extremes, so stale bounds from an earlier call
                    // never leak into the result.
                    _minCellBounds = _maxCellBounds = cornerVertex;
                }
            }
        }

        void OnDrawGizmos()
        {
            if (_rows.Count == 0)
            {
                return;
            }

            var worldOrigin = WorldOrigin;
            var worldRotation = WorldRotation;
            Matrix4x4 matrix = Matrix4x4.identity;
            // Draws in grid space: the matrix undoes the origin and rotation applied below,
            // putting each cube back at its cell's hit point.
            matrix.SetTRS(worldOrigin, worldRotation, transform.lossyScale);

            Gizmos.matrix = matrix;
            for (var y = 0; y < RowCount; y++)
            {
                CellRow row = _rows[y];
                for (var x = 0; x < row.ColumnCount; x++)
                {
                    Cell cell = row.GetColumn(x);
                    if (cell.IsEmpty)
                    {
                        continue;
                    }
                    Color color;
                    // Claimed cells are drawn white whatever their type; otherwise green is
                    // Ground, yellow GroundEdge, cyan Slope and red any other non-empty type.
                    if (cell.IsClaimed)
                    {
                        color = Color.white;
                    }
                    else
                    {
                        switch (cell.Type)
                        {
                            case CellType.Ground:
                                color = new Color(0, 1, 0, 0.75f);
                                break;
                            case CellType.GroundEdge:
                                color = new Color(1, 1, 0, 0.75f);
                                break;
                            case CellType.Slope:
                                color = new Color(0, 1, 1, 0.75f);
                                break;
                            default:
                                color = new Color(1, 0, 0, 0.75f);
                                break;
                        }
                    }
                    Gizmos.color = color;
                    // Converts the stored transform-local center into grid-local space by removing
                    // the origin and undoing the stored rotation.
                    Vector3 position = Quaternion.Inverse(_localRotation) * (cell.Center - _localOrigin);
                    Gizmos.DrawCube(position, new Vector3(CellSize, 0.25f, CellSize));
                }
            }

            if (_limitCellBounds)
            {
                // The limit box is kept in transform-local space, so it is drawn with the
                // transform's own matrix rather than the grid matrix.
                Gizmos.matrix = transform.localToWorldMatrix;
                Gizmos.color = Color.yellow;
                Gizmos.DrawWireCube(_minCellBounds + (_maxCellBounds - _minCellBounds) * 0.5f, _maxCellBounds - _minCellBounds);
            }
        }
    }
}
