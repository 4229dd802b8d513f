/*
 * Exposes static noclip on and off entry points and stores serialized movement speeds, a turn rate
 * and object references for a noclip camera.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Camera
{
	public class NoclipCamera : MonoBehaviour
	{
		public static void EnableNoclip()
		{
		}

		public static void DisableNoclip()
		{
		}

		[SerializeField]
		private Behaviour _cameraMotorToDisable;

		[SerializeField]
		private Transform[] _offsetAnchors;

		[SerializeField]
		private GameObject _devPrefab;

		[SerializeField]
		private float _noclipSpeed = 10f;

		[SerializeField]
		private float _noclipSprintSpeed = 20f;

		[SerializeField]
		private float _lookTurnSpeed = 360f;
	}
}
