/*
 * Adds camera zones to CameraMotor while the player's trigger overlaps them, and removes them
 * after a delay once the player leaves. Each exit is queued with a removal time. Update pops
 * expired entries only while the player is grounded or there is no controller, and re-entering a
 * zone cancels its pending removal. A camera warp event clears all pending zones unless the warp
 * asks to keep them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Events;
using Melbetix.Unity.Debug;

public class PlayerZoneTrigger : MonoBehaviour
{
	private struct ZonePopInfo
	{
		public CameraZone Zone;
		public float Time;
	}

	private PlayerController _player;

	[SerializeField]
	private float _delayBeforePoppingZone = 0.5f;

	private List<ZonePopInfo> _toRemove = new List<ZonePopInfo>();

	private void OnTriggerEnter(Collider other)
	{
		InCameraZone(other, true);
	}

	private void OnTriggerStay(Collider other)
	{
		InCameraZone(other);
	}

	private void InCameraZone(Collider other, bool firstEntrance = false)
	{
		if (other.isTrigger)
		{
			var zone = other.GetComponent<CameraZone>();
			if (zone != null)
			{
				// Re-entry cancels a pending removal. AddZone is also called on every stay frame.
				_toRemove.RemoveAll(info => info.Zone == zone);
				CameraMotor.AddZone(zone);
			}
		}
	}

	private void OnReset()
	{
		_toRemove.Clear();
		CameraMotor.Instance.ClearZoneList();
		CameraMotor.WarpToTrack();
	}

	private void OnCameraWarp(CameraMotor.CameraWarpEvent e)
	{
		if (!e.DoNotResetZones)
			RemoveAllPendingZones();
	}

	private void RemoveAllPendingZones()
	{
		for (int i = 0; i < _toRemove.Count; ++i)
		{
			CameraMotor.RemoveZone(_toRemove[i].Zone);
		}
		CameraMotor.Instance.ClearZoneList();
		_toRemove.Clear();
	}

	private void Start()
	{
		_player = GetComponentInChildren<PlayerController>();
		GlobalEvents.Node.RegisterEventHandler<CameraMotor.CameraWarpEvent>(OnCameraWarp);
	}

	private void Update()
	{
		if (_toRemove.Count > 0)
		{
			if (null == _player || _player.TouchingGround)
			{
				int i = 0;
				while (i < _toRemove.Count)
				{
					// The index moves forward only when nothing was removed, because RemoveAt
					// shifts the next entry into slot i.
					if (Time.time > _toRemove[i].Time)
					{
						CameraMotor.RemoveZone(_toRemove[i].Zone);
						_toRemove.RemoveAt(i);
					}
					else
					{
						++i;
					}
				}
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (other.isTrigger)
		{
			var zone = other.GetComponentInChildren<CameraZone>();
			if (zone != null)
			{
				for (int i = 0; i < _toRemove.Count; ++i)
				{
					var removeInfo = _toRemove[i];
					if (removeInfo.Zone == zone)
					{
						// A zone that is already pending keeps its original removal time.
						return;
					}
				}
				var info = new ZonePopInfo();
				// Example: an exit at t=10 with the default 0.5 removes the zone at the first
				// grounded Update after t=10.5.
				info.Time = Time.time + _delayBeforePoppingZone;
				info.Zone = zone;
				_toRemove.Add(info);
			}
		}
	}
}
