// Which contacts an InteractionSource answers: none, all, only trigger overlaps or only collisions.
namespace Melbetix.Unity.EditorHelpers
{
    public enum InteractionResponseTrigger
    {
        None,
        All,
        Trigger,
        Collision
    }
}
