/*
 * Publishes the most recently started instance and its Camera component through properties. Both
 * read null until Start has run.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Camera
{
	public class UICamera : MonoBehaviour
	{
		private static UICamera _uiCamera;
		
		public static UICamera Instance
		{
			get { return _uiCamera; }
		}

		private UnityEngine.Camera _camera;
		
		public UnityEngine.Camera Camera
		{
			get { return _camera; }
		}

		private void Start()
		{
			_uiCamera = this;
			_camera = GetComponent<UnityEngine.Camera>();
		}
	}
}
