/*
 * Spawns a log prefab at the launch anchor every SpawnInterval seconds and gives each instance
 * this spawner's anchors and roll node list, so every log follows the same path. In the editor it
 * draws that path as gizmos.
 */
using UnityEngine;
using System.Collections.Generic;

public class BouncingLogSpawner : MonoBehaviour
{
	public GameObject LogPrefab;

	[Tooltip("Starts at LaunchAnchor")]
	public Transform LaunchAnchor;
	[Tooltip("Lands at LaunchAnchor")]
	public Transform LandAnchor;
	[Tooltip("Disappears at fall anchor.")]
	public Transform FallAnchor;

	[Tooltip("Points that the log should roll through")]
	public List<Transform> RollNodes = new List<Transform>();

	public float				SpawnInterval = 3f;
	/// <summary>
	/// Countdown to the next spawn; it is reset to SpawnInterval before every spawn attempt.
	/// </summary>
	private float				_spawnIntervalRemaining;

	#region Private Methods

	private void SpawnSingle()
	{
		// A missing reference skips the spawn silently, and the countdown has already restarted.
		if (LogPrefab == null)
		{
			return;
		}

		if (LaunchAnchor == null)
		{
			return;
		}

		if (LandAnchor == null)
		{
			return;
		}

		if (FallAnchor == null)
		{
			return;
		}

		var instance = Instantiate(LogPrefab, LaunchAnchor.transform.position, LaunchAnchor.transform.rotation);
		var log = HelperFunctions.EnsureComponent<BouncingLogController>(instance);
		log.LaunchAnchor = LaunchAnchor;
		log.LandAnchor = LandAnchor;
		// The list is passed by reference, so later edits here also change the path of logs
		// already spawned.
		log.RollNodes = RollNodes;
		log.FallAnchor = FallAnchor;

	}

	private void Start()
	{
		_spawnIntervalRemaining = SpawnInterval;
	}

	private void Update()
	{
		// A SpawnInterval of zero or less never starts the countdown, so no logs spawn. Otherwise
		// the first log appears after one full interval.
		if (_spawnIntervalRemaining > 0f)
		{
			_spawnIntervalRemaining -= Time.deltaTime;
			if (_spawnIntervalRemaining <= 0f)
			{
				_spawnIntervalRemaining = SpawnInterval;
				SpawnSingle();
			}
		}
	}

	private void OnDrawGizmos()
	{
		if (LaunchAnchor == null) return;
		if (LandAnchor == null) return;

		Gizmos.color = Color.cyan;
		Gizmos.DrawLine(LaunchAnchor.position, LandAnchor.position);

		if (RollNodes.Count == 0)
			return;

		Gizmos.color = Color.red;

		// Colors: cyan from launch to land, red through the nodes, green to the fall anchor. A
		// null node ends the drawing.
		Vector3 lastPosition = LandAnchor.position;
		for (int i = 0; i < RollNodes.Count; i++)
		{
			var item = RollNodes[i];
			if (item == null)
				return;

			Gizmos.DrawLine(lastPosition, item.position);
			lastPosition = item.position;
		} 

		if (FallAnchor == null) return;

		Gizmos.color = Color.green;
		Gizmos.DrawLine(lastPosition, FallAnchor.position);
	}

	#endregion
}
