/*
 * Scene-level root of the persistence tree, kept as a static Instance that other Persistence
 * objects fall back to as their parent. Initialize and Shutdown are guarded by _initialized so
 * that each runs at most once in a row.
 */
using System;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melbetix.Unity.Persist
{
using Scene = UnityEngine.SceneManagement.Scene;
public class ScenePersistence : Persistence
{
	public static ScenePersistence Instance { get; private set; } // optional
	private String Path
	{
		get
		{
			// With no save folder and a scene ID of LevelsForest, this gives
			// persistentDataPath/LevelsForest.db.
			return string.Format("{0}{1}.db", _savePath == null ? Application.persistentDataPath + "/" : _savePath, _uniqueSceneId);
		}
	}

	/// <summary>
	/// Static, so once set the ID carries over to later scenes unless SetSceneUniqueId is called
	/// again.
	/// </summary>
	static String _uniqueSceneId;                    // if not set, calculated from scene name
	static String _savePath;                         // if not set, calculated automatically
	float _lastSaveTime;					 // last time we saved
	bool _initialized;


	public static void SetSaveFolder(String path)
	{
		_savePath = path;
	}

	public static void SetSceneUniqueId(Scene scene)
	{
		String uniqueText = scene.path;
		// "Assets/Scenes/Levels/Forest.unity" has "/Scenes/" at index 6, so 13 characters are
		// removed, leaving "/Levels/Forest.unity". Dropping the extension and the slashes then
		// gives "LevelsForest".
		int idx = uniqueText.IndexOf("/Scenes/");
		if (idx >= 0)
		{
			uniqueText = uniqueText.Remove(0, idx + "/Scenes".Length);
		}

		_uniqueSceneId = System.IO.Path.ChangeExtension(uniqueText, null).Replace("/", string.Empty);
	}

	// useful for the headless-client to run this. 
	public static void Allocate()
	{
		if (Instance == null)
		{
			// AddComponent runs Awake immediately, which already sets Instance.
			ScenePersistence scenePersistence = new GameObject().AddComponent<ScenePersistence>();
			scenePersistence.name = "ScenePersistence";
			Instance = scenePersistence;
		}
	}

	void Awake()
	{
		if (Instance != null)
			UnityEngine.Debug.LogError("Yikes! More than one ScenePersistence is bad news! Did you not read the comment about ScenePersistence being a singleton and Highlander and all that?");

		if (string.IsNullOrEmpty(_uniqueSceneId))
		{
			SetSceneUniqueId(SceneManager.GetActiveScene());
		}

		Instance = this;
	}

	void OnDestroy()
	{
		if (_initialized)
		{
			Shutdown();
		}

		if (Instance == this)
		{
			Instance = null;
		}
	}

	// Use this for initialization
	void Start()
	{
		Initialize();
	}

	protected override void Initialize()
	{
		if (_initialized)
		{
			UnityEngine.Debug.LogWarning("Double initialize.");
			return;
		}
		base.Initialize();

		// update values
		_lastSaveTime = Time.time;

		// success!
		_initialized = true;
	}

	public void Shutdown()
	{
		if (!_initialized)
		{
			return;
		}

		Cleanup();

		// clean up stuff
		_initialized = false;
	}

	public bool Load()
	{
		return ReadObjects();
	}

	public bool Save()
	{
		return WriteObjects();
	}

	//--------------------------
	// WRITING
	//--------------------------

	bool WriteObjects()
	{
		Stream writeData = new Stream(true, null);

		// use adapter to serialize all persisted objects
		Serialize(null, writeData);

		return false;
	}

	//--------------------------
	// READ
	//--------------------------

	bool ReadObjects()
	{
		Stream readData = null;

        if (readData != null && readData.Length > 0)
        {
            Deserialize(null, readData);
        }

		return true;
	}
}
}
