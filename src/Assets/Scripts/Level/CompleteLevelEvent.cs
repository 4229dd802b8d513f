using Melbetix.SuperLucky.Gameplay.Player;

/// <summary>
/// Triggered when the player completes a level.
/// </summary>
public class CompleteLevelEvent
{
  public CompleteLevelEvent() {}
}
