/*
 * Runs a boot screen. On Start it loads an optional diorama scene, fades the camera in and, after
 * a short delay, moves this object to a scene object named BookPosition. Update ignores input
 * during the first second and while a load is running. After that, Action1, Space or Return starts
 * LoadLevel. LoadLevel fades the prompt and camera out, stops audio, detaches the camera and loads
 * MainLevel asynchronously. It then clears and reloads checkpoint data for that level and
 * schedules a fade-in. _loadingLevel is never reset, so the sequence runs at most once per
 * instance.
 */
using UnityEngine;
using System.Collections;

using Melbetix;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.Global;
using Melbetix.Unity;
using Melbetix.Unity.Audio;

public class UIDemoBootScene : MonoBehaviour 
{
	public GameObject 	PressToContinue;
	public string 		MainLevel;
	public string		DioramaLevel;

	private string 		_rootLevel;

	private bool 		_loadingLevel = false;
	private float		_spawnTime;

	IEnumerator LoadLevel()
	{
        // Later calls exit here. A coroutine runs synchronously up to its first yield, so the flag
        // is already set before Update checks it again.
        if( _loadingLevel )
		{
            yield break;
        }

        _loadingLevel = true;

        EventLog.Info("Starting.");

        if(PressToContinue != null)
        {
        
			FlashColorController flasher = PressToContinue.GetComponentInChildren<FlashColorController>();
        
			if(flasher != null)
			{
				// Fades the prompt's alpha from 1 to 0 over 0.35 seconds, well inside the
				// one-second wait below.
				flasher.FadeAlpha(1f, 0f, 0.35f, true);

			}
        }

        EventLog.Info("Fading");
        
        CameraMotor.Instance.FadeOut(0.75f, 0, true);
        MelbetixAudio.StopAll(0.75f);

		EventLog.Info("Waiting for fade");

        // One second outlasts the 0.75-second camera fade and audio stop, so both have finished
        // before the camera is detached and the level loads.
        yield return new WaitForSeconds(1f);

        EventLog.Info("De-parenting camera");

		CameraMotor.Instance.transform.parent = null;

		_loadingLevel = true;

		EventLog.Info("Starting level load");

        yield return Game.LoadLevelAsync( MainLevel );

        EventLog.Info("Clearing checkpoint");
		
        // Clear must run before LoadSaveData for the same level; in the reverse order the clear
        // would follow the load.
        CheckpointManager.Clear( MainLevel );
        
        EventLog.Info("Loading save data");

		CheckpointManager.LoadSaveData( MainLevel );
		
        EventLog.Info("Starting routine for fade in begin.");

		// The 0.25-second fade-in is handed to StaticCoroutine with a 0.1-second delay, so this
		// coroutine ends without waiting for it.
		StaticCoroutine.Do(()=>
		{
			EventLog.Info("Starting fade in");

			CameraMotor.Instance.FadeIn(0.25f, 0f, true);

		}, 0.1f);

		EventLog.Info("Done with load level routine.");
	}
	
	void Reposition()
	{
		GameObject bookPos = GameObject.Find("BookPosition");

		if(bookPos != null)
		{
			transform.position = bookPos.transform.position;
		}
	}

	void Start()
	{
		Effect.EnsureInstance();
		_rootLevel = SceneUtility.GetSceneName();

        // An empty DioramaLevel skips the extra load; otherwise that scene is loaded in Single
        // mode.
        if (!string.IsNullOrEmpty(DioramaLevel))
        {
            Game.LoadLevel(DioramaLevel, UnityEngine.SceneManagement.LoadSceneMode.Single);
        }

        if(CameraMotor.Instance != null)
		{
			CameraMotor.Instance.FadeIn(0.75f,0f, true);
		}
		
		// Repositioning runs 0.1 seconds later rather than now; if no BookPosition object exists
		// by then, the transform stays where it is.
		StaticCoroutine.Do (Reposition, 0.1f);
		_spawnTime = Time.time;
	}

	void Update()
	{
		// Example: spawned at Time.time 5.0, so presses are ignored until 6.0.
		if(_loadingLevel || Time.time < _spawnTime + 1f)
		{
			return;
		}

		if(GlobalInputManager.Action1.IsPressed
		   || Input.GetKeyDown(KeyCode.Space) || Input.GetKeyDown(KeyCode.Return))
		{
            StartCoroutine(LoadLevel());
        }
	}
}
