namespace Melbetix.Unity.Diagnostics
{
    // A sink for the game's diagnostic log lines; Game names it and calls nothing on it.
    public interface ILogger
    {
    }
}
