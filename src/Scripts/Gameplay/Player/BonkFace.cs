/*
 * Answers non-player bonk events by consuming them and sending back a bounce along the main
 * camera's forward direction, carrying the normal and strong distances.
 */
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Player
{
	using Camera = UnityEngine.Camera;
	public class BonkFace : InteractionReceiver<BonkInteractionEvent>
	{
		public float BounceDistance = 6f;

		public float StrongBounceDistance = 12f;

		public override void OnInteractionEvent(BonkInteractionEvent e)
		{
			if (e.IsPlayerInteraction)
			{
				return;
			}
			// Without a main camera there is no bounce direction, so the event is left unconsumed
			// and nothing is sent back.
			if (Camera.main == null)
			{
				return;
			}
			e.Consume();
			e.SendBack(new BounceInteractionEvent(this, Camera.main.transform.forward, this.BounceDistance, this.StrongBounceDistance, true, PlayerJumpType.PlatformBounce, 0f));
		}
	}
}
