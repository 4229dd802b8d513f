/*
 * On each bonk event, accepts the event and sends the configured shared trigger manually from this
 * object; in the editor, gizmos draw that trigger's visual link.
 */
using Melbetix.Unity.EditorHelpers;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.Interactions;

namespace Melbetix.SuperLucky.Gameplay.Interactions
{
	public class SendTriggerOnBonk : InteractionReceiver<BonkInteractionEvent>
	{
		[Melbetix.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger, true)]
		[UnityEngine.SerializeField]
		private string _trigger;

		public override void OnInteractionEvent(BonkInteractionEvent e)
		{
			e.Accept();

			SharedTrigger.Send(this, _trigger, gameObject, ClockworkTriggerType.Manual);
		}

		private void OnDrawGizmos()
		{
			VisualLinkManager.DrawOutput(_trigger, this, VisualLinkType.Trigger);
		}
	}
}
