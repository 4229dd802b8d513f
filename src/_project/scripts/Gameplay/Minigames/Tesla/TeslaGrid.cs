/*
 * Builds and queries a grid of nodes for a swipe-driven minigame. On start it walks each node's
 * neighbor chains along both axes and creates one spline per straight line of nodes, tagging each
 * node on the line with that spline. It then derives the compass vectors from the grid's local
 * axes. A swipe is snapped to the nearest compass direction, and the pawn slides until the next
 * node is missing or obstructed. The completion trigger fires once all goal nodes are satisfied.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;
using UnityEngine;
using UnityEngine.Serialization;

namespace Melbetix.SuperLucky.Gameplay.Minigames.Tesla
{
	using Debug = UnityEngine.Debug;
	public class TeslaGrid : MonoBehaviour
	{
		[HideInInspector]
		public List<TeslaGridNode> Goals = new List<TeslaGridNode>();

		[SerializeField, FormerlySerializedAs("SplinePrefab")]
		private GameObject _splinePrefab;

		public List<TeslaGridNode> AllNodes;
		
		public Vector3 North;
		public Vector3 South;
		public Vector3 East;
		public Vector3 West;
		private bool _hasCompletedGoal = false;
		[SerializeField]
		private string _completionTrigger;
		
		public enum CompassDirection
		{
			North,
			South,
			East,
			West
		}

		public void Start()
		{
			GenerateSplinesForGrid();

			// North is local -X, South +X, East +Z and West -Z, so the directions rotate with the
			// grid.
			North = transform.right * -1;
			South = transform.right;
			East = transform.forward;
			West = transform.forward * -1;
		}

		/// <summary>
		/// Null entries and nodes not flagged as goals are skipped, so an empty list counts as
		/// complete. The trigger is sent only on the first success, and later calls still return
		/// true.
		/// </summary>
		public bool CheckComplete()
		{
			for (int i = 0; i < Goals.Count; ++i)
			{
				if (Goals[i] != null && Goals[i].IsGoalNode && !Goals[i].IsSatisfied)
				{
					return false;
				}
			}
			if(!_hasCompletedGoal)
				SharedTrigger.Send(this, _completionTrigger, gameObject, ClockworkTriggerType.Manual);
			_hasCompletedGoal = true;
			return true;
		}

		//Here we look at the list of all the nodes in the grid and find lines
		private void GenerateSplinesForGrid()
		{
			Debug.Log(gameObject.name);
			for (int i = 0; i < AllNodes.Count; ++i)
			{
				TeslaGridNode node = AllNodes[i];
				CreateDirectionalSplineFromNode(node, true);
				CreateDirectionalSplineFromNode(node, false);
			}
		}

		/// <summary>
		/// Assumes we start from the proper end (north/west). Recursively visits the directional nodes and adds them as control nodes
		/// </summary>
		private void CreateDirectionalSplineFromNode(TeslaGridNode node, bool isNorthSouth)
		{
			// Nodes tagged while walking an earlier node's line return early, so each line gets
			// exactly one spline. A node with no neighbor on this axis gets none.
			Spline spline = (isNorthSouth) ? node.NorthSouthSpline : node.EastWestSpline;
			TeslaGridNode south = (isNorthSouth) ? node.SouthNeighbor : node.WestNeighbor;
			TeslaGridNode north = (isNorthSouth) ? node.NorthNeighbor : node.EastNeighbor;
			if (south != null || north != null)
			{
				if (spline == null)
				{
					spline = Instantiate(_splinePrefab, transform).GetComponent<Spline>();
					spline.GetComponent<SplineMesh>().spline = spline;
					if (isNorthSouth)
					{
						node.NorthSouthSpline = spline;
					}
					else
					{
						node.EastWestSpline = spline;
					}
				}
				else
				{//else we've already created the spline from this node, so no need to proceed
					return;
				}
				
				//go south
				CompassDirection dir = (isNorthSouth) ? CompassDirection.South : CompassDirection.West;
				// Adding the south/west chain, then this node, then the north/east chain orders
				// the control nodes from one end to the other. Example: W2, W1, node, E1 are added
				// in that order.
				RecursiveAddToSpline(south, spline, dir);
				spline.AddSplineNode(node.gameObject);
				
				//and north
				CompassDirection secondDir = (isNorthSouth) ? CompassDirection.North : CompassDirection.East;
				RecursiveAddToSpline(north, spline, secondDir);
				
				spline.UpdateSpline();
			}
		}

		private void RecursiveAddToSpline(TeslaGridNode curr, Spline spline, CompassDirection dir)
		{
            if (curr != null)
			{
			    if (dir == CompassDirection.North || dir == CompassDirection.South)
				{
					curr.NorthSouthSpline = spline;
				}
				else
				{
					curr.EastWestSpline = spline;
				}
				// Toward south/west the recursion runs before curr is added, so the farthest node
				// lands first. Toward north/east curr is added first, giving nearest-first order.
				if (dir == CompassDirection.South || dir == CompassDirection.West)
				{
					// NeighborDir is set before NextNeighborInDirection is read, and it stays at
					// the last direction used.
					curr.NeighborDir = dir;
					TeslaGridNode next = curr.NextNeighborInDirection;
					if (next != null)
					{
						RecursiveAddToSpline(next, spline, dir);
					}
					spline.AddSplineNode(curr.gameObject);
				}
				else
				{
					spline.AddSplineNode(curr.gameObject);
					curr.NeighborDir = dir;
					TeslaGridNode next = curr.NextNeighborInDirection;
					if (next != null)
					{
						RecursiveAddToSpline(next, spline, dir);
					}
				}
			}
			
		}

		public TeslaGridNode FindDestinationOfSwipe(SwipeInteractionEvent swipe, TeslaGridNode pawnNode)
		{
			CompassDirection dir = FindClosestDirection(swipe.Direction);
			TeslaGridNode destination = FindDestinationNodeInDirection(pawnNode, dir);
			return destination;
		}

		private TeslaGridNode FindDestinationNodeInDirection(TeslaGridNode curr, CompassDirection dir)
		{
			// The pawn slides while the next node exists and is unobstructed. If the first
			// neighbor is blocked, the pawn's own node is returned.
			curr.NeighborDir = dir;
			TeslaGridNode next = curr.NextNeighborInDirection;
			if (next != null && !next.Obstructed)
			{
				return FindDestinationNodeInDirection(next, dir);
			}

			return curr;
		}

		//This method looks at a vector and determines if it's closer to North South East or West
		//Useful for determining the cardinal direction of a swipe.
		public CompassDirection FindClosestDirection(Vector3 dir)
		{
			// Comparisons are strict and start from zero, so a zero vector yields North and ties
			// go to the earlier direction. Example with no rotation: (0.2,0,0.9) gives dot
			// products of -0.2, 0.2, 0.9 and -0.9, so East wins.
			CompassDirection maxDir = CompassDirection.North;
			float maxDot = 0;
			float tempDot = Vector3.Dot(dir, North);
			if (tempDot > maxDot)
			{
				maxDir = CompassDirection.North;
				maxDot = tempDot;
			}
			tempDot = Vector3.Dot(dir, South);
			if (tempDot > maxDot)
			{
				maxDir = CompassDirection.South;
				maxDot = tempDot;
			}
			tempDot = Vector3.Dot(dir, East);
			if (tempDot > maxDot)
			{
				maxDir = CompassDirection.East;
				maxDot = tempDot;
			}
			tempDot = Vector3.Dot(dir, West);
			if (tempDot > maxDot)
			{
				maxDir = CompassDirection.West;
				maxDot = tempDot;
			}
			return maxDir;
		}

		void OnDrawGizmos()
		{	
			// These lines use world axes, so they match North, South, East and West only when the
			// grid has no rotation.
			var scale = 15f;
			var originPos = transform.position; 
			
			Gizmos.color = Color.red;
			Gizmos.DrawLine(originPos, originPos + new Vector3(-1 * scale, 0, 0));
		
			Gizmos.color = Color.blue;
			Gizmos.DrawLine(originPos, originPos + new Vector3(1 * scale , 0, 0));
		
			Gizmos.color = Color.magenta;
			Gizmos.DrawLine(originPos, originPos + new Vector3(0, 0, 1 * scale));
	
			Gizmos.color = Color.green;
			Gizmos.DrawLine(originPos, originPos + new Vector3(0, 0, -1 * scale));
		}
	}
}
