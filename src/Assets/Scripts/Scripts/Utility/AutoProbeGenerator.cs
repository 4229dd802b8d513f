/*
 * Scatters light probes through the open space around this object's position and, optionally,
 * every light in the scene, then stores them in a new LightProbeGroup. GenerateProbes first
 * deletes this generator's previous group, resets the work queue and the two point sets, and fixes
 * the bounds before any seeding. DoWork then drains one shared queue: random rays from each point
 * either hit a collider, which adds a seed just off the surface, or miss, which may add a probe at
 * the ray's end. Probes must stay near a seed and apart from other probes, and accepted probes are
 * queued too, so the fill spreads until the queue empties or MaxProbes is passed.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
 
public class AutoProbeGenerator : MonoBehaviour {
	#region Editor Content
 
	[Tooltip("Use lights in the scene as possible seed points.")]
	public bool AutoSelectLights = true;
 
	[Tooltip("Use this object as a possible seed point.")]
	public bool UseMe = true;
 
	[Tooltip("Min Distance a probe can be from anotehr probe.")]
	public float MinDistanceBetweenProbes = 8.0f;
 
	[Tooltip("Max Distance a probe can be from another probe.")]
	public float MaxDistanceBetweenProbes = 12.0f;
 
	[Tooltip("Distance to extend rays looking for colliders, extend to prevent probes from being put on walls.")]
	public float RayExtend = 0.5f;
 
	[Tooltip("Max distance a probe can be from a found collider.")]
	public float MaxDistanceFromCollider = 16.0f;
 
	[Tooltip("Number of rays per seed point to test.")]
	public int SamplesPerSeed = 8;
 
	[Tooltip("Used to limit generation.  Some options can run indefinitly, and this is a safeguard.")]
	public int MaxProbes = 15000;
 
	public Vector3 BoundsOffset = Vector3.zero;
	public bool UseBounds = false;
 
	#endregion
 
	private readonly string AUTOPROBE_GAMEOBJECT_NAME = "_AutoProbeGroup";
 
	private Queue<Vector3> _seeds;
	private PointCollection _seedPoints;
	private PointCollection _probePoints;
	private Bounds _bounds;
 
	private string GetGroupName() {
 
		// The instance ID makes the name unique per generator, for example "_AutoProbeGroup[42]",
		// so regeneration finds and replaces only this component's group.
		return string.Format("{0}[{1}]", AUTOPROBE_GAMEOBJECT_NAME, GetInstanceID());
	}
 
	public void GenerateProbes() {
		UpdateProgress("Cleaning old points.");
 
		var autoGroup = GameObject.Find(GetGroupName());
		if (autoGroup != null) {
			DestroyImmediate(autoGroup);
		}
 
		_seeds = new Queue<Vector3>();
		_seedPoints = new PointCollection();
		_probePoints = new PointCollection();
 
		_bounds = GetBounds();
 
		UpdateProgress("Add Initial Points");
		AddInitialSeeds();
 
		UpdateProgress("Calculating positions...");
		DoWork();
 
		UpdateProgress("Generating Light Probes.");
		autoGroup = new GameObject();
		// The group sits at the origin with default rotation and scale, so the world-space points
		// collected below can be used as its probe positions unchanged.
		autoGroup.transform.position = Vector3.zero;
		autoGroup.name = GetGroupName();
 
		var probeGroup = autoGroup.AddComponent<LightProbeGroup>();
 
		probeGroup.probePositions = _probePoints.GetAllPoints().ToArray();
		UpdateProgress(null);
	}
 
 
	private void UpdateProgress(string format, params object[] args) {
	}
 
	private void AddInitialSeeds() {
		TryAndAddSeed(transform.position);
 
		if (AutoSelectLights) {
			Light[] allLights = UnityEngine.Object.FindObjectsOfType<Light>();
			for (var i = 0; i < allLights.Length; ++i) {
				TryAndAddSeed(allLights[i].transform.position);
			}
		}
	}
 
	private void DoWork() {
 
		var nextTime = Time.realtimeSinceStartup;
 
		while (_seeds.Count > 0) {
			// The cap is checked only before each dequeue, and one pass can add up to
			// SamplesPerSeed + 1 probes, so the final count can pass MaxProbes; zero or a negative
			// value removes the cap.
			if (MaxProbes > 0 && _probePoints.Count > MaxProbes) {
				break;
			}
 
			// Progress is reported at most once every half second of real time, not on every loop.
			if (Time.realtimeSinceStartup >= nextTime) {
				UpdateProgress("Calculating[ {0} working points, {1} seeds, {2} probes ]", _seeds.Count, _seedPoints.Count, _probePoints.Count);
				nextTime = Time.realtimeSinceStartup + 0.5f;
			}
 
			var seed = _seeds.Dequeue();
 
			TryAndAddProbePoint(seed);
			for (var i = 0; i < SamplesPerSeed; ++i) {
				// Each sample uses a random direction and a length between the two spacing limits,
				// for example 8 to 12 units with the defaults.
				var ray = UnityEngine.Random.Range(MinDistanceBetweenProbes, MaxDistanceBetweenProbes) * UnityEngine.Random.onUnitSphere;
				TryAndAddFromSeed(seed, ray);
			}
		}
	}
 
	private bool TryAndAddFromSeed(Vector3 origin, Vector3 ray) {
		var length = ray.magnitude;
 
		var normal = ray / length;
		var probeRay = new Ray(origin, normal);
 
		RaycastHit info;
		// The cast reaches RayExtend past the sample length, so a surface just beyond the sample's
		// end still counts as a hit instead of getting a probe placed against it.
		if (Physics.Raycast(probeRay, out info, length + RayExtend)) {
			// The hit point is pulled back toward the origin by the smaller of the ray length and
			// RayExtend (0.5 units by default), so the new seed sits off the surface. A hit
			// returns false even when this adds a seed.
			var offset = info.point - (normal * Mathf.Min(length, RayExtend));
			TryAndAddSeed(offset);
			return false;
		}
		else {
			return TryAndAddProbePoint(origin + ray);
		}
	}
 
	private bool TryAndAddProbePoint(Vector3 point) {
		if (UseBounds && !_bounds.Contains(point))
			return false;
 
		// This keeps probes at least MinDistanceBetweenProbes apart.
		if (_probePoints.HasPointsInSphere(point, MinDistanceBetweenProbes)) {
			return false;
		}
 
		// A probe is accepted only within MaxDistanceFromCollider of some seed, meaning the start
		// position, a light, or a point found near a surface, so the fill cannot drift into empty
		// space.
		if (_seedPoints.HasPointsInSphere(point, MaxDistanceFromCollider)) {
			_probePoints.AddPoint(point);
			_seeds.Enqueue(point);
			return true;
		}
		else {
			return false;
		}
	}
 
	private bool TryAndAddSeed(Vector3 point) {
		if (UseBounds && !_bounds.Contains(point))
			return false;
 
		// Seeds are spaced by the same minimum distance, which also keeps repeated hits on one
		// surface from queueing near-duplicate seeds.
		if (_seedPoints.HasPointsInSphere(point, MinDistanceBetweenProbes)) {
			return false;
		}
 
		_seedPoints.AddPoint(point);
		_seeds.Enqueue(point);
		return true;
	}
	public Bounds GetBounds() {
		// The box is centred on the position plus BoundsOffset and sized by the local scale, with
		// no rotation applied.
		return new Bounds(transform.position + BoundsOffset, transform.localScale);
	}
 
	private void OnDrawGizmos() {
		if (UseBounds) {
			Gizmos.color = Color.white;
			Gizmos.DrawWireCube(transform.position + BoundsOffset, transform.localScale);
		}
	}
}
