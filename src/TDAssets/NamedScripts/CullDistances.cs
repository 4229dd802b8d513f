/*
 * Sets per-layer camera culling distances from a serialized list of layer names. Every listed
 * layer stays at 10000 units until a "level_start" event arrives, or from the start when
 * WaitsForLevelStart is off, and then gets its configured distance. ApplySettings rebuilds the
 * distance array, and UpdateCameras copies it onto the cameras found in the scene once a
 * CameraMotor exists. _hasReceivedLevelStart both picks which distance a layer gets and marks a
 * pending push, which Update retries each frame and clears on success. Nothing is set up when the
 * "enableVisibilityChecks" config flag is set.
 */
using Melbetix.SuperLucky.Camera;
using Melbetix.Unity.Config;
using Melbetix.Unity.Events;
using System;
using UnityEngine;

public class CullDistances : MonoBehaviour
{
	[Serializable]
	public class LayerDistance
	{
		public string LayerName;
		public float Distance;
	}

	public LayerDistance[] DistanceList;

	/// <summary>
	/// Indexed by layer number; layers missing from DistanceList stay 0, which Unity treats as "use
	/// the camera's far clip plane".
	/// </summary>
	private float[] _distances;

	private bool _hasReceivedLevelStart;

	public bool WaitsForLevelStart = true;

	public void ApplySettings()
	{
		if (base.gameObject != null)
		{
			// 32 entries, one per Unity layer; a fresh array each call drops values from layers
			// removed from the list.
			_distances = new float[32];
			foreach (LayerDistance layerDistance in DistanceList)
			{
				int layer = LayerMask.NameToLayer(layerDistance.LayerName);
				// NameToLayer returns -1 for an unknown name, so misspelled entries are skipped
				// rather than throwing.
				if (layer >= 0 && layer < _distances.Length)
				{
					// Example: an entry with Distance 50 yields 10000 before level start and 50
					// after it.
					_distances[layer] = (_hasReceivedLevelStart ? layerDistance.Distance : 10000f);
				}
			}
		}
	}

	private void OnAllScenesLoaded()
	{
		if (!CanRun())
		{
			return;
		}
		// Resets to the far 10000 distances and pushes them at once, so a newly loaded level
		// starts uncapped until its level_start handler applies the real values.
		if (WaitsForLevelStart)
		{
			_hasReceivedLevelStart = false;
			base.enabled = true;
			ApplySettings();
			UpdateCameras();
		}
		else
		{
			// Setting the flag makes Update push the configured distances on the next frame.
			_hasReceivedLevelStart = true;
			ApplySettings();
		}
	}

	private bool CanRun()
	{
		return !ConfigUtility.IsBoolSet("enableVisibilityChecks");
	}

	private void Awake()
	{
		Melbetix.SuperLucky.Global.GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
	}

	private void OnDestroy()
	{
		Melbetix.SuperLucky.Global.GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
	}

	private void Start()
	{
		if (!CanRun())
		{
			return;
		}
		if (WaitsForLevelStart)
		{
			GlobalEvents.Node.RegisterEventHandler("level_start", OnLevelStartEvent);
		}
		else
		{
			_hasReceivedLevelStart = true;
		}
		ApplySettings();
	}

	private void OnLevelStartEvent()
	{
		_hasReceivedLevelStart = true;
		ApplySettings();
	}

	private void Update()
	{
		// The flag doubles as "push pending": it is cleared only once UpdateCameras has reached at
		// least one camera, so the push is retried every frame until then.
		if (_hasReceivedLevelStart && UpdateCameras())
		{
			_hasReceivedLevelStart = false;
		}
	}

	private bool UpdateCameras()
	{
		if (CameraMotor.Instance == null)
		{
			return false;
		}
		Camera[] cameras = UnityEngine.Object.FindObjectsOfType<Camera>();
		if (cameras.Length > 0)
		{
			for (int i = 0; i < cameras.Length; i++)
			{
				// Spherical culling measures each layer's distance from the camera position rather
				// than from its view plane.
				cameras[i].layerCullSpherical = true;
				cameras[i].layerCullDistances = _distances;
			}
			return true;
		}
		return false;
	}
}
