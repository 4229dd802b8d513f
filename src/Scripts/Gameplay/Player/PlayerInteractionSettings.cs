/*
 * Holds inspector-set tail-swipe values: a knockback multiplier and two behaviour flags.
 */
using UnityEngine;

public class PlayerInteractionSettings : MonoBehaviour
{
	[Tooltip("Knocking back this NPC relative to the default distance.")]
	public float TailSwipeKnockbackDistanceMultiplier = 1f;
	public bool KnocksBackPlayerOnTailSwipe = true;
	public bool ImmuneToSwipe = true;
}
