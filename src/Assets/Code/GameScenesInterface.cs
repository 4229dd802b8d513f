using System.IO;
using UnityEngine;
using Melbetix.Unity.Debug;
using System.Collections.Generic;
using Debug = Melbetix.Unity.Debug.DebugMelbetix;
#if !UNITY_EDITOR && UNITY_WEBGL
#endif

namespace Melbetix.SuperLucky.Global
{
	using Debug = Melbetix.Unity.Debug.DebugMelbetix;
	public static class GameScenesInterface
	{
		// JSON key for the list of scene paths
		public const string jsonKeyForScenesList = "gameScenes";

		// JSON key for the list of release tags
		public const string jsonKeyForReleaseTags = "gameReleaseTags";

		// Expected first entry of the release tags list
		public const string firstReleaseTag = "RTX";

		private static List<string> _scenePathsList = new List<string>();

		public static List<string> ReleaseTags = new List<string>();

		//------------------------------------------------------------------------------------------------------------------------------------------------------------
		// PUBLIC PROPERTIES
		//------------------------------------------------------------------------------------------------------------------------------------------------------------

		public static bool IsUsingAssetBundles
		{
			get;
			private set;
		}

		//------------------------------------------------------------------------------------------------------------------------------------------------------------
		// PUBLIC METHODS
		//------------------------------------------------------------------------------------------------------------------------------------------------------------
		public static string GetGameSceneFilesPath()
		{
			return Application.streamingAssetsPath;
		}


		public static System.Collections.Generic.IEnumerable<string> GetGameSceneFilesEnumeration()
		{
			yield return GetGameSceneFilePath();

		}

		public static string GetGameSceneFilePath(string dlcName = null)
		{
			string suffix = jsonKeyForScenesList;
			if (!string.IsNullOrEmpty(dlcName))
			{
				suffix += '.' + dlcName;
			}
			suffix += ".json";

			return Path.Combine(GetGameSceneFilesPath(), suffix).Replace('\\', '/');
		}


		public static string GetGameReleaseTagsPath()
		{
			string suffix = jsonKeyForReleaseTags;
			suffix += ".json";

			return Path.Combine(Application.streamingAssetsPath, suffix).Replace('\\', '/');
		}


		//------------------------------------------------------------------------------------------------------------------------------------------------------------
		// PUBLIC METHODS
		//------------------------------------------------------------------------------------------------------------------------------------------------------------
		public static void Initialize(bool isAssetBundleBuild)
		{
			_scenePathsList.Clear();
			if (isAssetBundleBuild)
			{
				IsUsingAssetBundles = true;

				// Use the json file to generate the scene list
				AddScenesFromGameSceneFiles();
			}
			else
			{
				IsUsingAssetBundles = false;

				// Use Unity build settings to generate the scene list
				AddScenesFromBuildSettings();
			}
		}


		//------------------------------------------------------------------------------------------------------------------------------------------------------------
		// PRIVATE METHODS
		//------------------------------------------------------------------------------------------------------------------------------------------------------------
		private static bool ValidateInterfaceIsInitialized()
		{
			if (_scenePathsList.Count == 0)
			{
				Debug.LogError("GameScenesInterface doesn't appear to have been initialized");
				return false;
			}

			return true;
		}

		private static void AddScenesFromBuildSettings()
		{
			for(int iBuildKey = 0; iBuildKey < UnityEngine.SceneManagement.SceneManager.sceneCountInBuildSettings; ++iBuildKey)
			{
				string scenePath = UnityEngine.SceneManagement.SceneUtility.GetScenePathByBuildIndex(iBuildKey);
				_scenePathsList.Add(scenePath);
			}
		}

			
		private static void AddScenesFromGameSceneFiles()
		{
			foreach(string jsonPath in GetGameSceneFilesEnumeration())
			{
				AddScenesFromJson(jsonPath);
			}

			string tagsPath = GetGameReleaseTagsPath();
			if (File.Exists(tagsPath))
			{
				AddReleaseTagsFromJson(tagsPath);
			}
		}


		private static void AddScenesFromJson(string jsonPath)
		{
			if (!File.Exists(jsonPath))
			{
				Debug.LogErrorFormat("JSON file does not exist: {0}", jsonPath);
				return;
			}

			// Parse JSON file
			SimpleJSON.JSONNode parseFile = null;
			try
			{
				string jsonText = GameDB.LoadStringFromPath(jsonPath);
				parseFile = SimpleJSON.JSON.Parse(jsonText);
			}
			catch(System.Exception ex)
			{
				Debug.LogException(ex);
				return;
			}
			

			SimpleJSON.JSONClass jsonClass = parseFile.AsObject;
			if (jsonClass == null)
			{
				Debug.LogErrorFormat("Failed to parse JSON for adding scenes: {0}", jsonPath);
				return;
			}

			SimpleJSON.JSONArray jsonArray = null;
			foreach (var kvp in jsonClass)
			{
				if (kvp.Key == jsonKeyForScenesList)
				{
					jsonArray = kvp.Value.AsArray;
					break;
				}
			}
			if (jsonArray == null)
			{
				Debug.LogErrorFormat("Failed to find {0} node: {1}", jsonKeyForScenesList, jsonPath);
				return;
			}

			// Iterate through children, adding them to the existing scenes list
			foreach(SimpleJSON.JSONNode child in jsonArray)
			{
				_scenePathsList.Add(child.Value);
			}
		}

		private static void AddReleaseTagsFromJson(string jsonPath)
		{
			if (!File.Exists(jsonPath))
			{
				Debug.LogErrorFormat("JSON file does not exist: {0}", jsonPath);
				return;
			}

			// Parse JSON file
			SimpleJSON.JSONNode parseFile = null;
			try
			{
				string jsonText = GameDB.LoadStringFromPath(jsonPath);
				parseFile = SimpleJSON.JSON.Parse(jsonText);
			}
			catch (System.Exception ex)
			{
				Debug.LogException(ex);
				return;
			}


			SimpleJSON.JSONClass jsonClass = parseFile.AsObject;
			if (jsonClass == null)
			{
				Debug.LogErrorFormat("Failed to parse JSON for adding release tags: {0}", jsonPath);
				return;
			}

			SimpleJSON.JSONArray jsonArray = null;
			foreach (var kvp in jsonClass)
			{
				if (kvp.Key == jsonKeyForReleaseTags)
				{
					jsonArray = kvp.Value.AsArray;
					break;
				}
			}
			if (jsonArray == null)
			{
				Debug.LogErrorFormat("Failed to find {0} node: {1}", jsonKeyForReleaseTags, jsonPath);
				return;
			}

			// Iterate through children, adding them to the existing list
			foreach (SimpleJSON.JSONNode child in jsonArray)
			{
				ReleaseTags.Add(child.Value);
			}

			// Sanity check
			if (ReleaseTags.Count > 0 && string.Compare(ReleaseTags[0], firstReleaseTag, System.StringComparison.OrdinalIgnoreCase) != 0)
			{
				Debug.LogErrorFormat("Expected first tag {0}, but got {1} in {2}", firstReleaseTag, ReleaseTags[0], jsonPath);
			}
		}

		public static int GetBuildIndexByScenePath(string searchScenePath)
		{
			ValidateInterfaceIsInitialized();

			// The name parameter can be either a full path, or just the scene name. First try the full path
			int slashIndex = searchScenePath.IndexOf(kPathNameSeparator);
			if (slashIndex >= 0)
			{
				// Accept format "Assets/Scenes/Dev/UIScene/Scene.unity" as a valid full path
				for (int scenePathIndex = 0; scenePathIndex < _scenePathsList.Count; scenePathIndex++)
				{
					string scenePath = _scenePathsList[scenePathIndex];
					if (string.Compare(scenePath, searchScenePath, true) == 0)
						return scenePathIndex;
				}


				// Next, accept format "Scenes/Dev/UIScene/Scene" as a valid path, with the leading "Assets/" and the extension omitted
				for (int scenePathIndex = 0; scenePathIndex < _scenePathsList.Count; scenePathIndex++)
				{
					string scenePath = _scenePathsList[scenePathIndex];
					scenePath = ConvertScenePathToDisplayScenePath(scenePath);
					if (string.Compare(scenePath, searchScenePath, true) == 0)
						return scenePathIndex;
				}
			}
			else
			{
				// The name parameter is just the scene name; the first match is returned
				for (int scenePathIndex = 0; scenePathIndex < _scenePathsList.Count; scenePathIndex++)
				{
					string scenePath = _scenePathsList[scenePathIndex];
					string sceneName = GetLastPathNameComponent(scenePath);
					// Remove ".unity" from end
					sceneName = DeletePathNameExtension(sceneName);
					if (string.Compare(searchScenePath, sceneName, true) == 0)
						return scenePathIndex;
				}
			}

			return -1;
		}

		private static string ConvertScenePathToDisplayScenePath(string scenePath)
		{
			// Assets/Scenes/Dev/UIScene/Scene.unity -> Scenes/Dev/UIScene/Scene
			if (scenePath.StartsWith("Assets/", System.StringComparison.OrdinalIgnoreCase))
			{
				return DeleteFirstPathNameComponent( DeletePathNameExtension(scenePath) );
			}
			else
			{
				return DeletePathNameExtension(scenePath);
			}
		}

		private static string DeleteFirstPathNameComponent(string pathName)
		{
			int firstSlash = pathName.IndexOf(kPathNameSeparator);
			if (firstSlash < 0)
				return string.Empty;

			return pathName.Substring(firstSlash + 1, pathName.Length - 1 - firstSlash);
		}

		private static string DeletePathNameExtension(string pathName)
		{
			int lastSlash = pathName.LastIndexOf(kPathNameSeparator);
			int dot = pathName.LastIndexOf('.');
			if (dot >= 0)
			{
				// Make sure the dot is after any folders 
				if (lastSlash == -1 || dot > lastSlash)
					return pathName.Substring(0, dot);
			}

			// Filename has no extension
			return pathName;
		}


		private const char kPathNameSeparator = '/';

		private static string GetLastPathNameComponent(string pathName)
		{
			int length = pathName.Length;
			for (int i = 0; i < length; i++)
			{
				if (pathName[length - i - 1] == kPathNameSeparator)
					return pathName.Substring(length - i);
			}

			return pathName;
		}

		public static string GetScenePathByBuildIndex(int buildIndex)
		{
			ValidateInterfaceIsInitialized();

			if (buildIndex >= 0 && buildIndex < _scenePathsList.Count)
			{
				return _scenePathsList[buildIndex];
			}

			return null;
		}

		public static int sceneCountInBuildSettings 
		{ 
			get 
			{
				ValidateInterfaceIsInitialized();
				return _scenePathsList.Count;
			}
		}

		public static int loadedLevel
		{ 
			get 
			{
				UnityEngine.SceneManagement.Scene loadedScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
				if (!loadedScene.IsValid())
					return -1;
				
				return GetBuildIndexByScenePath(loadedScene.path);
			}
		}

		public static string loadedLevelName 
		{ 
			get 
			{
				UnityEngine.SceneManagement.Scene loadedScene = UnityEngine.SceneManagement.SceneManager.GetActiveScene();
				if (!loadedScene.IsValid())
					return null;

				return loadedScene.name;
			}
		}
	}
}
