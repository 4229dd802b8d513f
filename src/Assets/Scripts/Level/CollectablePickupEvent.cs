using Melbetix.SuperLucky.WorldMap;

/// <summary>
/// Triggered when the player picks up a collectable.
/// </summary>
public class CollectablePickupEvent
{
  public CollectablePickupEvent(string collectableID)
  {
    CollectableID = collectableID;
  }

  public string CollectableID { get; private set; }
}
