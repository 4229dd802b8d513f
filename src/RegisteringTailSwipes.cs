/*
 * Treats each swipe event as a step of a totem position that cycles 0, 1, 2, records whether it
 * now equals correctTotemPosition, and then asks the first TotemLogic found to recheck completion.
 */
using UnityEngine;
using Melbetix.SuperLucky.Interactions;

public class RegisteringTailSwipes : Element
{
    public int correctTotemPosition;

    public int currentTotemPosition;

    public bool totemPosition;

    void Start ()
    {
        Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
    }

    void OnSwipeInteraction(SwipeInteractionEvent e)
    {
        currentTotemPosition++;

        // Example: from 2, a swipe gives 3, which wraps to 0.
        if (currentTotemPosition > 2)
        {
            currentTotemPosition = 0;
        }

        if (currentTotemPosition == correctTotemPosition)
        {
            totemPosition = true;
        }
        else
        {
            totemPosition = false;
        }

        FindObjectOfType<TotemLogic>().TotemCompleteCheck();

    }

    
}
