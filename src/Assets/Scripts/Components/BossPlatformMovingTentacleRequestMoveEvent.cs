/*
 * Read-only payload carrying the chance that a tentacle moves and the distance it pushes the
 * platform.
 */
using UnityEngine;

public class BossPlatformMovingTentacleRequestMoveEvent {
	public BossPlatformMovingTentacleRequestMoveEvent(float moveChance, float moveAmount)
	{
		MoveChance = moveChance;
		MoveAmount = moveAmount;
	}

	public float MoveChance { get; private set; }
	public float MoveAmount { get; private set; }
}
