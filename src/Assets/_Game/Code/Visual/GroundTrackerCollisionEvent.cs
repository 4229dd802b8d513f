/// <summary>
/// Event payload holding a GroundCollisionTracker reference, set at construction and read-only
/// outside the class.
/// </summary>
public class GroundTrackerCollisionEvent
{
    public GroundTrackerCollisionEvent(GroundCollisionTracker tracker)
    {
        Tracker = tracker;
    }

    public GroundCollisionTracker Tracker { get; private set; }
}
