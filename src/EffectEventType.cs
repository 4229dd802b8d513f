/// <summary>The game events that play an effect; an <see cref="EffectOverride"/> swaps the effect of an event per object.</summary>
public enum EffectEventType
{
    /// <summary>
    /// Unity serializes enum fields by number, so append new values only at the end.
    /// </summary>
    Step,
    RunStep,
    HandStep,
    Land,
    Hit,
    Death,
    SplashEnter,
    SplashExit
}
