/*
 * Broadcasts a global move request for the boss platforms, carrying the current settings' move
 * chance and the serialized move amount, then finishes the action after a delay.
 */
using UnityEngine;
using Melbetix.Unity.Events;

public class BossPlatformMovingTentacleEventController : BossPhaseAction<BossPlatformMovingTentacleControllerSettings> {
    [SerializeField] private float _moveAmount = 2;
    [SerializeField] private float _completionDelay = 1;

	protected override void DoBossAction()
	{
		// With no settings, the request still goes out with a move chance of zero.
		float moveChance = 0;
		BossPlatformMovingTentacleControllerSettings settings = CurrentSettings;
		if(settings != null)
		{
			moveChance = settings.MoveChance;
		}

		GlobalEvents.Node.SendEvent(new BossPlatformMovingTentacleRequestMoveEvent(moveChance, _moveAmount));

        HelperFunctions.DelayAction(this, FinishAction, _completionDelay);
	}
}
