/*
 * On Awake, switches VR off unless GameConfiguration says the game should run in VR. It then
 * applies the serialized field of view to a Camera on the same object, if one exists.
 */
using Melbetix.SuperLucky.Global;
using UnityEngine;
using UnityEngine.VR;

public class StaticCamera : MonoBehaviour
{
	[SerializeField]
	private float _fov = 60f;

	private void Awake()
	{
		if (!GameConfiguration.CalculateShouldBeInVR())
		{
			VRSettings.enabled = false;
		}

		var camera = GetComponent<Camera>();
		if (camera != null)
		{
			camera.fieldOfView = _fov;
		}
	}
}
