using UnityEngine;

// Marks a body that bounces the player; BouncesOnSwipe says whether a tail swipe on it counts as a bounce too.
public class BounceInteractionReceiver : MonoBehaviour
{
    public bool BouncesOnSwipe;
}
