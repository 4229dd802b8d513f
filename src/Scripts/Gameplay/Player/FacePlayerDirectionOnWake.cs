/*
 * On its first frame, turns this object to face the same way the player faces.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Player
{
	public class FacePlayerDirectionOnWake : MonoBehaviour
	{
		private void Start()
		{
			base.transform.forward = PlayerController.Instance.transform.forward;
		}
	}
}
