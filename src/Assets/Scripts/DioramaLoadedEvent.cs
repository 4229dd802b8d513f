/// <summary>
/// Holds one name string, set in the constructor and not publicly settable afterward.
/// </summary>
public class DioramaLoadedEvent
{
    public string DioramaName { get; private set; }
    public DioramaLoadedEvent(string dioramaName)
    {
        DioramaName = dioramaName;
    }
}
