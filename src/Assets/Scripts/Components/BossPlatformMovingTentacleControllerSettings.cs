/*
 * Serializable holder for a single move chance, which defaults to one half.
 */
using UnityEngine;
using System;

[Serializable]
public class BossPlatformMovingTentacleControllerSettings
{
	public float MoveChance = .5f;
}
