/*
 * Holds the point nodes of a camera path and answers nearest-point queries against the segments
 * between each node and the nodes in its Connected list. Each path is in the static registry from
 * Start until OnDestroy, and the static GetNearestPoint searches every registered path. An
 * optional test can reject candidate points.
 */
using System.Collections.Generic;
using UnityEngine;
 
public class CameraPath : MonoBehaviour {
	public delegate bool Vector3TestFunction(Vector3 input);
 
	[SerializeField]
	private List<CameraPathNode> _nodes = new List<CameraPathNode>();
 
	/// <summary>
	/// Only paths whose Start has run are searched, and each one stays listed until it is
	/// destroyed.
	/// </summary>
	private static List<CameraPath> _allPaths = new List<CameraPath>();
 
	#region Properties
	public IEnumerable<CameraPathNode> Nodes { get { return _nodes; } }
 
	public int NumNodes { get { return _nodes.Count; } }
	#endregion
 
	public static Vector3 GetNearestPoint(Vector3 target, Vector3 nearBias = default(Vector3), CameraPath.Vector3TestFunction valid = null) {
		var nearestDist = -1f;
		var nearestPos = target;
 
		for (var i = 0; i < _allPaths.Count; ++i) {
			// Paths with fewer than two nodes are skipped.
			if (_allPaths[i].NumNodes > 1) {
				bool found;
				// The bias shifts the query point, and the distance is measured from that shifted
				// point as well; if no candidate passes, the unshifted target is returned.
				var cand = _allPaths[i].GetNearestPointOnPath(target + nearBias, valid, out found);
				var dist = (cand - target - nearBias).sqrMagnitude;
				if (found && (nearestDist < 0 || dist < nearestDist)) {
					nearestDist = dist;
					nearestPos = cand;
				}
			}
		}
 
		return nearestPos;
	}
 
	public Vector3 GetNearestPointOnPath(Vector3 target, CameraPath.Vector3TestFunction valid = null) {
		bool found;
		return GetNearestPointOnPath(target, valid, out found);
	}

	private Vector3 GetNearestPointOnPath(Vector3 target, CameraPath.Vector3TestFunction valid, out bool found) {
		found = false;
		var nearestDist = -1f;
		var nearestPos = target;
 
		for (var i = 0; i < _nodes.Count; ++i) {
			for (var j = 0; j < _nodes[i].Connected.Count; ++j) {
				var candPos = Melbetix.Unity.Utility.MathUtility.GetNearestPoint(_nodes[i].Position, _nodes[i].Connected[j].Position, target);
				var candDist = (candPos - target).sqrMagnitude;
				// The test is called only for a candidate closer than the current best, so a
				// rejected nearer point lets a farther valid one win.
				if (nearestDist < 0 || candDist < nearestDist) {
 
					// do a check to see if the node is valid in case there's a callback attached that returns false.
					var isValid = valid == null || valid(candPos);
					if (isValid) {
						nearestDist = candDist;
						nearestPos = candPos;
						found = true;
					}
				}
			}
		}
 
		return nearestPos;
	}
 
 
 
	public bool ContainsNode(CameraPathNode node) {
		return _nodes.Contains(node);
	}
 
	public void AddNode(CameraPathNode existing) {
		if (existing != null && !ContainsNode(existing)) {
			_nodes.Add(existing);
		}
	}
 
	public void RemoveNode(CameraPathNode existing) {
		if (existing != null && _nodes.Remove(existing)) {
			// Orphan runs only when the node was actually in this path's list.
			existing.Orphan();
		}
	}
 
	private void Start() {
		_allPaths.Add(this);
	}
 
	private void OnDestroy() {
		_allPaths.Remove(this);
	}
 
	/// <summary>
	/// The new node is made a child of the path, and its Owner is set here, which the overload that
	/// adds an existing node does not do.
	/// </summary>
	public CameraPathNode AddNode(Vector3 position) {
		var gameObj = new GameObject("Path Node");
		var node = gameObj.AddComponent<CameraPathNode>();
		_nodes.Add(node);
		node.Owner = this;
		node.Position = position;
		gameObj.transform.parent = transform;
		return node;
	}
}
