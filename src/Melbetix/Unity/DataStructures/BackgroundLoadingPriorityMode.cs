// How eagerly assets load in the background: normally, or all out while the next level loads.
namespace Melbetix.Unity.DataStructures
{
    public enum BackgroundLoadingPriorityMode
    {
        Default,
        LoadNextLevel
    }
}
