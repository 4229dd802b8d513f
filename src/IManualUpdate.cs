// A behaviour updated by a ManualUpdate component instead of its own Update.
public interface IManualUpdate
{
    /// <summary>
    /// Unity never calls this by name; only an explicit caller runs it.
    /// </summary>
    void ManualUpdate();
}
