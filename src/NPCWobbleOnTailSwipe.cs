/*
 * Accepts every swipe interaction event sent to this object's events and plays the NPC's wobble.
 */
using UnityEngine;
using Melbetix.SuperLucky.Interactions;

public class NPCWobbleOnTailSwipe : NPCModifier
{
    void OnTailSwipe(SwipeInteractionEvent e)
    {
        e.Accept();
        NPC.Visual.TriggerWobble();
    }

	void Start () 
	{
        Events.RegisterEventHandler<SwipeInteractionEvent>(OnTailSwipe);
	}
}
