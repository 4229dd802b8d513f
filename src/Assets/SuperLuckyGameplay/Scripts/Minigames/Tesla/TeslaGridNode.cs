/*
 * Represents one node of an editable grid: four neighbor links, a list of obstructions, and a goal
 * flag with matching materials. NeighborDir is shared selector state. NextNeighborInDirection
 * reads or writes whichever link it names, so every linking and traversal method sets it first, on
 * this node or on the nodes it visits. ChangeNeighborInDirection keeps links two-sided, so A's
 * north is B exactly when B's south is A. AddNewNodeAsNeighbor and RemoveMeFromGrid build on it to
 * grow or shrink the grid while keeping MyGrid's node and goal lists in step.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Minigames.Tesla
{
    public class TeslaGridNode : MonoBehaviour
    {
        public TeslaGrid MyGrid;
        [SerializeField]
        [UnityEngine.Serialization.FormerlySerializedAs("NodePrefab")]
        GameObject _nodePrefab;

        public TeslaGridNode NorthNeighbor;
        public TeslaGridNode SouthNeighbor;
        public TeslaGridNode EastNeighbor;
        public TeslaGridNode WestNeighbor;

        public Spline NorthSouthSpline;
        public Spline EastWestSpline;

        /// <summary>
        /// Selects which of the four links NextNeighborInDirection reads and writes. Traversal
        /// methods overwrite it on nodes they pass through, so its value after any call reflects
        /// the last direction used there.
        /// </summary>
        public TeslaGrid.CompassDirection NeighborDir;

        [SerializeField]
        List<TeslaObstruction> _nodeObstructors = new List<TeslaObstruction>();

        /// <summary>
        /// True while at least one obstruction is registered. Because AddNodeObstructor skips
        /// duplicates, a single RemoveNodeObstructor call fully clears an obstruction.
        /// </summary>
        public bool Obstructed
        {
            get
            {
                if (_nodeObstructors.Count == 0)
                {
                    return false;
                }

                return true;
            }
        }

        public void AddNodeObstructor(TeslaObstruction obstructor)
        {
            if (!_nodeObstructors.Contains(obstructor))
            {
                _nodeObstructors.Add(obstructor);
            }
        }

        public void RemoveNodeObstructor(TeslaObstruction obstructor)
        {
            _nodeObstructors.Remove(obstructor);
        }

        /// <summary>
        /// Spacing between consecutive nodes, multiplied by the grid's direction vectors when
        /// placing new nodes.
        /// </summary>
        public float _neighborDistance = 5f;

        [SerializeField]
        Material _normalNodeMaterial;
        [SerializeField]
        Material _goalNodeMaterial;
        [SerializeField]
        Material _satisfiedGoalNodeMaterial;

        [HideInInspector]
        public bool IsGoalNode;
        [HideInInspector]
        public bool IsSatisfied;

        /// <summary>
        /// Flips the goal flag only when the child renderer currently has a shared material, and
        /// swaps in the goal or normal material. MyGrid.Goals is then added to or removed from
        /// according to the resulting flag.
        /// </summary>
        public void ToggleGoalNode()
        {
            Material goalNodeMaterial = HelperFunctions.FindComponentInChildren<MeshRenderer>(this).sharedMaterial;
            if (goalNodeMaterial != null)
            {
                IsGoalNode = !IsGoalNode;
                goalNodeMaterial = IsGoalNode ? _goalNodeMaterial : _normalNodeMaterial;
                HelperFunctions.FindComponentInChildren<MeshRenderer>(this).sharedMaterial = goalNodeMaterial;
            }

            if (IsGoalNode)
            {
                MyGrid.Goals.Add(this);
            }
            else
            {
                MyGrid.Goals.Remove(this);
            }
        }

        /// <summary>
        /// Non-goal nodes keep their current material; goal nodes show the satisfied or unsatisfied
        /// goal material.
        /// </summary>
        public void UpdateGoalNodeMaterial()
        {
            if (IsGoalNode)
            {
                HelperFunctions.FindComponentInChildren<MeshRenderer>(this).sharedMaterial = IsSatisfied ? _satisfiedGoalNodeMaterial : _goalNodeMaterial;
            }
        }

        /// <summary>
        /// Maps an even enum value to the next one and an odd value to the previous one, such as
        /// 0↔1 and 2↔3. It therefore relies on each direction sitting beside its opposite in the
        /// enum.
        /// </summary>
        TeslaGrid.CompassDirection FlipDirection(TeslaGrid.CompassDirection dir)
        {
            if ((int)dir % 2 == 0)
            {
                dir = dir + 1;
            }
            else
            {
                dir = dir - 1;
            }
            return dir;
        }

        public TeslaGridNode NextNeighborInDirection
        {
            get
            {
                if (NeighborDir == TeslaGrid.CompassDirection.North)
                {
                    return NorthNeighbor;
                }
                else if (NeighborDir == TeslaGrid.CompassDirection.South)
                {
                    return SouthNeighbor;
                }
                else if (NeighborDir == TeslaGrid.CompassDirection.East)
                {
                    return EastNeighbor;
                }
                else if (NeighborDir == TeslaGrid.CompassDirection.West)
                {
                    return WestNeighbor;
                }
                // Reached only when NeighborDir holds none of the four compass values.
                return null;
            }
            set
            {
                if (NeighborDir == TeslaGrid.CompassDirection.North)
                {
                    NorthNeighbor = value;
                }
                else if (NeighborDir == TeslaGrid.CompassDirection.South)
                {
                    SouthNeighbor = value;
                }
                else if (NeighborDir == TeslaGrid.CompassDirection.East)
                {
                    EastNeighbor = value;
                }
                else if (NeighborDir == TeslaGrid.CompassDirection.West)
                {
                    WestNeighbor = value;
                }
            }
        }

        /// <summary>
        /// Clears the link in dir on both ends. The neighbor's NeighborDir is pointed back at this
        /// node before its link is nulled, then this node's own link is cleared.
        /// </summary>
        void BreakEdgeInDirection(TeslaGrid.CompassDirection dir)
        {
            NeighborDir = dir;
            TeslaGrid.CompassDirection oppositeDir = FlipDirection(dir);
            if (NextNeighborInDirection != null)
            {
                NextNeighborInDirection.NeighborDir = oppositeDir;
                NextNeighborInDirection.NextNeighborInDirection = null;
                NextNeighborInDirection = null;
            }
        }

        /// <summary>
        /// Example: A.ChangeNeighborInDirection(B, North). B drops its old south link, A drops its
        /// old north link, then B.South = A and A.North = B. Passing null just unlinks dir. The
        /// order matters: both old edges must be broken before the new pair is written, or a former
        /// neighbor would keep a one-sided link.
        /// </summary>
        public void ChangeNeighborInDirection(TeslaGridNode newNeighbor, TeslaGrid.CompassDirection dir)
        {
            NeighborDir = dir;
            TeslaGrid.CompassDirection oppositeDir = FlipDirection(dir);
            if (newNeighbor != null)
            {
                newNeighbor.BreakEdgeInDirection(oppositeDir);
            }
            BreakEdgeInDirection(dir);
            if (newNeighbor != null)
            {
                newNeighbor.NextNeighborInDirection = this;
            }
            NextNeighborInDirection = newNeighbor;
        }

        /// <summary>
        /// Passing null for every direction clears each neighbor's back-link too, so no other node
        /// still points here.
        /// </summary>
        void RemoveLinks()
        {
            ChangeNeighborInDirection(null, TeslaGrid.CompassDirection.North);
            ChangeNeighborInDirection(null, TeslaGrid.CompassDirection.South);
            ChangeNeighborInDirection(null, TeslaGrid.CompassDirection.East);
            ChangeNeighborInDirection(null, TeslaGrid.CompassDirection.West);
        }

        /// <summary>
        /// Counts the nodes beyond curr in dir, not counting curr. For a chain A→B→C going north
        /// from A, it returns 2. Each visited node's NeighborDir is left set to dir.
        /// </summary>
        int GetNumberOfNodesInDirection(TeslaGridNode curr, TeslaGrid.CompassDirection dir)
        {
            curr.NeighborDir = dir;
            TeslaGridNode nextNodeInDir = curr.NextNeighborInDirection;
            if (nextNodeInDir != null)
            {
                return 1 + GetNumberOfNodesInDirection(nextNodeInDir, dir);
            }
            else
            {
                return 0;
            }
        }

        /// <summary>
        /// Links are removed before DestroyImmediate, so that no remaining node keeps a reference
        /// to the destroyed object.
        /// </summary>
        public void RemoveMeFromGrid()
        {
            MyGrid.AllNodes.Remove(this);
            MyGrid.Goals.Remove(this);
            RemoveLinks();
            DestroyImmediate(gameObject);
        }

        /// <summary>
        /// Follows each node's current NeighborDir to the end of the chain. AddNewNodeAsNeighbor
        /// calls it only after GetNumberOfNodesInDirection has set NeighborDir to dir on every node
        /// in the chain.
        /// </summary>
        TeslaGridNode GetLastNodeInDirection(TeslaGridNode curr, TeslaGrid.CompassDirection dir)
        {
            NeighborDir = dir;
            TeslaGridNode nextNodeInDir = curr.NextNeighborInDirection;
            if (nextNodeInDir != null)
            {
                return GetLastNodeInDirection(nextNodeInDir, dir);
            }
            else
            {
                return curr;
            }
        }

        /// <summary>
        /// Appends a new node at the far end of the chain in dir, rather than directly beside this
        /// node. Any value other than North, South or East is treated as West.
        /// </summary>
        public void AddNewNodeAsNeighbor(TeslaGrid.CompassDirection dir)
        {
            Vector3 directionalOffset;

            GameObject newNode = Instantiate(_nodePrefab, transform.parent);
            TeslaGridNode newNodeScript = newNode.GetComponent<TeslaGridNode>();

            if (dir == TeslaGrid.CompassDirection.North)
            {
                directionalOffset = MyGrid.North;
            }
            else if (dir == TeslaGrid.CompassDirection.South)
            {
                directionalOffset = MyGrid.South;
            }
            else if (dir == TeslaGrid.CompassDirection.East)
            {
                directionalOffset = MyGrid.East;
            }
            else
            {
                directionalOffset = MyGrid.West;
            }

            // Example: with two nodes already beyond this one and _neighborDistance 5, the new
            // node lands 3 × 5 = 15 steps of the direction vector away.
            Vector3 newPosition = transform.position + directionalOffset * _neighborDistance * (GetNumberOfNodesInDirection(this, dir) + 1);
            newNode.transform.position = newPosition;

            newNodeScript.MyGrid = MyGrid;
            newNodeScript._nodePrefab = _nodePrefab;

            MyGrid.AllNodes.Add(newNodeScript);

            TeslaGridNode lastNode = GetLastNodeInDirection(this, dir);
            lastNode.ChangeNeighborInDirection(newNodeScript, dir);
            // The name uses the count after the new node has been added.
            newNodeScript.name = "TeslaGridNode" + MyGrid.AllNodes.Count;
        }

        /// <summary>
        /// Draws each existing link as a blue line lifted 0.2 units above the nodes. Because links
        /// are two-sided, each edge is drawn once from each end.
        /// </summary>
        void OnDrawGizmos()
        {
            Vector3 center = transform.position;
            Vector3 offset = new Vector3(0, .2f, 0);

            Gizmos.color = Color.blue;
            if (NorthNeighbor != null)
            {
                Gizmos.DrawLine(center + offset, NorthNeighbor.transform.position + offset);
            }
            if (SouthNeighbor != null)
            {
                Gizmos.DrawLine(center + offset, SouthNeighbor.transform.position + offset);
            }
            if (EastNeighbor != null)
            {
                Gizmos.DrawLine(center + offset, EastNeighbor.transform.position + offset);
            }
            if (WestNeighbor != null)
            {
                Gizmos.DrawLine(center + offset, WestNeighbor.transform.position + offset);
            }
        }
    }
}
