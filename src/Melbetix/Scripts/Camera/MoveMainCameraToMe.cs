/*
 * Waits until a CameraMotor instance exists, then snaps that rig to this object, starts a fade-in
 * and pins the rig here in every LateUpdate.
 */
using System.Collections;
using UnityEngine;

namespace Melbetix.SuperLucky.Camera
{
	public class MoveMainCameraToMe : MonoBehaviour
	{
		[SerializeField]
		private bool _fadeCameraIn = true;
		/// <summary>
		/// Stays false until Start has finished waiting, so LateUpdate never reads
		/// CameraMotor.Instance before it appears.
		/// </summary>
		private bool _active;

		private IEnumerator Start()
		{
			while (CameraMotor.Instance == null)
				yield return null;

			yield return null;

			_active = true;

			CameraMotor.Instance.transform.position = transform.position;

			CameraMotor.Instance.FadeIn(0.75f, 0, true);
		}

		private void LateUpdate()
		{
			if (_active)
			{
				CameraMotor.Instance.transform.position = transform.position;
			}
		}
	}
}
