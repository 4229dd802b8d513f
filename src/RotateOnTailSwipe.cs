using UnityEngine;
using Melbetix.SuperLucky.Interactions;

public class RotateOnTailSwipe : Element
{
    public float DegreesToRotate = 90f;

	// Use this for initialization
	void Start ()
    {
        Events.RegisterEventHandler<SwipeInteractionEvent>(OnSwipeInteraction);
	}
	
	// Update is called once per frame
	void Update ()
    {		
	}

    void OnSwipeInteraction (SwipeInteractionEvent e)
    {
        Debug.Log("Rotated");
        // Each swipe adds DegreesToRotate about local Y; with 90, four swipes return to start.
        transform.Rotate(new Vector3(0, DegreesToRotate, 0));
    }
}
