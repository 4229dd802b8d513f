/*
 * Holds a settable static instance, a static scene index starting at 0 and a serialized debug
 * audio source.
 */
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melbetix.SuperLucky.Debug
{
	public class DevModeController : MonoBehaviour
	{
		static int _sceneIndex = 0;

		[SerializeField]
		private AudioSource _debugAudioSource;

		public static DevModeController Instance { get; set; }
	}
}
