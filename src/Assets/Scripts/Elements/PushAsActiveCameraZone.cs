/*
 * Each frame, calls CameraMotor.AddZone with the CameraZone on this object whenever the motor's
 * active zone is a different one.
 */
using UnityEngine;
using Melbetix.SuperLucky.Camera;

public class PushAsActiveCameraZone : MonoBehaviour
{
	CameraZone _zone;

	void Update()
	{
		if (_zone == null)
		{
			_zone = GetComponent<CameraZone>();
		}

		if (_zone != null && CameraMotor.Instance != null && CameraMotor.Instance.ActiveZone != _zone)
		{
			CameraMotor.AddZone(_zone);
		}
	}
}
