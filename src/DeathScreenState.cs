// What the death screen shows: nothing, the lives left, a life being lost, the defeat, or the reload after it.
public enum DeathScreenState
{
    Hidden,
    ShowingLives,
    ShowingLivesLost,
    ShowingDefeat,
    ShowingReload
}
