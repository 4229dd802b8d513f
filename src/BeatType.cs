// The beats a ClockworkTimeController ticks on; BeatTypeHelpers.GetScale gives each one's share of the tick interval.
public enum BeatType
{
    Full,
    Half
}
