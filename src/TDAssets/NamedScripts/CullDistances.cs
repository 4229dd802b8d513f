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

	private float[] _distances;

	private bool _hasReceivedLevelStart;

	public bool WaitsForLevelStart = true;

	public void ApplySettings()
	{
		if (base.gameObject != null)
		{
			_distances = new float[32];
			foreach (LayerDistance layerDistance in DistanceList)
			{
				int num = LayerMask.NameToLayer(layerDistance.LayerName);
				if (num >= 0 && num < _distances.Length)
				{
					_distances[num] = (_hasReceivedLevelStart ? layerDistance.Distance : 10000f);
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
		if (WaitsForLevelStart)
		{
			_hasReceivedLevelStart = false;
			base.enabled = true;
			ApplySettings();
			UpdateCameras();
		}
		else
		{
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
		Camera[] array = UnityEngine.Object.FindObjectsOfType<Camera>();
		if (array.Length > 0)
		{
			for (int i = 0; i < array.Length; i++)
			{
				array[i].layerCullSpherical = true;
				array[i].layerCullDistances = _distances;
			}
			return true;
		}
		return false;
	}
}
