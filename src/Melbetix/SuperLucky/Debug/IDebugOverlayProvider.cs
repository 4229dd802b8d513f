namespace Melbetix.SuperLucky.Debug
{
    // Something that shows lines on the debug overlay while registered with DebugOverlay.
    public interface IDebugOverlayProvider
    {
    }
}
