// The phases of a PulsingExpanding hazard, in the order it sends them in its PulseExpandEvents.
public enum PulseExpandState
{
    Shrunk,
    Warning,
    Expanding,
    Shrinking
}
