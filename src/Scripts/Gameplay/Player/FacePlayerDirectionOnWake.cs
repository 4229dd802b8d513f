using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Player
{
	public class FacePlayerDirectionOnWake : MonoBehaviour
	{
		private void Start()
		{
			PlayerController instance = PlayerController.Instance;
			base.transform.forward = instance.transform.forward;
		}
	}
}
