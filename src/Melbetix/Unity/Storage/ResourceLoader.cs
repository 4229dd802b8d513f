// Loads the game's assets from Resources and finds level scenes. There are no asset bundles here: every scene of the build
// is its own bundle, and assets load at once, so nothing is left loading in the background.
using Melbetix.Unity.DataStructures;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melbetix.Unity.Storage
{
    public static class ResourceLoader
    {
        public static BackgroundLoadingPriorityMode BackgroundLoadingPriority { get; private set; }

        public static bool IsStillLoadingAllAssets
        {
            get { return false; }
        }

        public static Object Load(string path)
        {
            return Resources.Load(path);
        }

        public static T Load<T>(string path) where T : Object
        {
            return Resources.Load<T>(path);
        }

        public static T[] LoadAll<T>(string path) where T : Object
        {
            return Resources.LoadAll<T>(path);
        }

        public static void SetBackgroundLoadingPriority(BackgroundLoadingPriorityMode mode)
        {
            BackgroundLoadingPriority = mode;
        }

        // The name of the scene to load for this level, or null when the build has no such scene.
        public static string LoadSceneBundle(string sceneName)
        {
            return !string.IsNullOrEmpty(sceneName) && SceneUtility.GetBuildIndexByScenePath(sceneName) >= 0 ? sceneName : null;
        }

        public static bool IsSceneAlreadyLoaded(string sceneName)
        {
            return SceneManager.GetSceneByName(sceneName).isLoaded;
        }

        public static void CleanUpPreviousSceneBundle()
        {
        }
    }
}
