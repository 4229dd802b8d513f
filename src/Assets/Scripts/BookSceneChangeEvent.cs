/// <summary>
/// An empty class with no members, so only its type can carry meaning.
/// </summary>
public class BookSceneChangeEvent
{
}
