/*
 * Teleports the player once they enter the trigger, guarded by _triggered until the routine
 * finishes or the object is disabled. The coroutine may take over the player and trigger a
 * time-trial flag. It then follows one of three paths: load another level while recording exit
 * data, reload the current scene after marking a checkpoint at this platform, or fade out and warp
 * to TeleportTarget. Game.Teleporting is raised on entry and cleared when the warp path completes.
 */
using UnityEngine;
using System.Collections;
using Melbetix.SuperLucky.Camera;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.Global;

public class TeleportPlatform : TriggerOnPlayerTrigger
{
	public const float FadeDuration = 0.35f;

	public TakeOverAndWalkPlayer ToTrigger;

	public Transform TeleportTarget;
	public float TeleportDelay = 0.5f;
	public float TeleportOutDelay = 0.5f;
	public bool TeleportToCheckpointInstead;
	public bool LoadLevelInsteadOfTeleport;
	public string LevelToLoad;

	public Transform ExitPosition;

	[SerializeField]
	private FlatScreenCameraSettings _flatScreenCameraSettingsAfterTeleport;

	/// <summary>
	/// Set on entry. It is cleared after a warp, when no target is set, and in OnDisable, so a
	/// platform disabled mid-routine can fire again.
	/// </summary>
	private bool _triggered;

    public string TeleportOutEffect = "Teleport_Out";
    public string TeleportInEffect = "Teleport_In";

    /// <summary>
    /// Filled in before another level loads so the exit point and the scene left behind can be read
    /// afterwards.
    /// </summary>
    public class ExitData
    {
        public Vector3 ExitPosition;
        public string ExitLevel;
    }

    void OnDisable()
    {
        _triggered = false;
    }
	
	private IEnumerator TeleportRoutine()
	{
		if (ToTrigger != null)
		{
			if (PlayerController.Instance.PickupController != null)
			{
				PlayerController.Instance.PickupController.DropAndDelayNextPickupTime();
			}
			ToTrigger.TakeControl();
		}
		if (Game.ActiveMode is TimeTrialModeController)
		{
			TimeTrialFlag component = GetComponent<TimeTrialFlag>();
			if (component != null)
			{
				component.TriggerCollect(false);
			}
		}

	    Vector3 position = Vector3.zero;

		if (LoadLevelInsteadOfTeleport)
		{
            // Exit data is written only when ExitPosition is set; otherwise whatever ExitData
            // already holds is left untouched.
            var exitData = StaticData.Get<ExitData>();

		    if (ExitPosition != null)
		    {
		        exitData.ExitPosition = ExitPosition.position;
                exitData.ExitLevel = SceneUtility.GetSceneName();
            }
		}
		else
		{
            // This branch picks a position in order: the scene's spawn point, then the stored
            // checkpoint, then this platform's own position.
            if(TeleportToCheckpointInstead)
            {
			    var spawnPoint = FindObjectOfType<PlayerSpawnPoint>();
			    if(spawnPoint != null)
			    {
				    position = spawnPoint.transform.position;
			    }
                else
                {
                    if(CheckpointManager.HasCheckpoint)
                    {
                        position = CheckpointManager.CheckpointPosition;
                    }
                    else
                    {
                        position = transform.position;
                        DebugMelbetix.LogError("No checkpoint or spawn position!");
                    }
			    }

				// Marks this platform as the checkpoint before the current scene is reloaded.
				CheckpointManager.MarkCheckpoint(transform.position, true);
				var redCoinMode = Game.ActiveMode as RedCoinModeController;
				if(redCoinMode)
				{
					redCoinMode.HACKCheckpointFilter();
				}

        	    EffectUtil.PlayEffect(this, TeleportOutEffect);
        	    GameConfiguration.Instance.SendLevelEnd("Teleport Platform");
        	    // The reload path ends here, skipping the delays and fade below.
        	    GameHook.Instance.LoadScene(GameScenesInterface.loadedLevelName, GameHook.LoadType.Progress);
        	    yield break;
            }
        }
        // Only the level-load and plain-teleport paths reach this wait.
        yield return new WaitForSeconds(this.TeleportDelay);

        EffectUtil.PlayEffect(this, TeleportOutEffect);

		if(LoadLevelInsteadOfTeleport) 
		{
     		GameConfiguration.Instance.SendLevelEnd("Teleport Platform");
     		GameHook.Instance.LoadScene(LevelToLoad, GameHook.LoadType.Reload);
     		yield break;
 		}

        // Only the plain-teleport path continues. With defaults, the warp follows entry by 0.5 +
        // 0.5 + 0.35 = 1.35s.
        yield return new WaitForSeconds(this.TeleportOutDelay);

		CameraMotor.Instance.FadeOut(FadeDuration, 0);
		yield return new WaitForSeconds(FadeDuration);

        //Hack, need to center PlayerController before changing Camera parameters
		if(ToTrigger != null)
		{
			ToTrigger.ReleaseControl();
		}

		if(!TeleportToCheckpointInstead)
        { 
			if(TeleportTarget != null)
			{
			    position = TeleportTarget.position;
				var teleportTimeTrialFlag = TeleportTarget.GetComponent<TimeTrialFlag>();
				if(teleportTimeTrialFlag != null)
				{
					teleportTimeTrialFlag.TriggerCollect(false);
				}
			}
            else
            {
                // Without a target the routine ends before warping. Clearing _triggered lets the
                // platform fire again.
                _triggered = false;
                yield break;
            }
		}

		EffectUtil.PlayEffectAt(this, TeleportInEffect, position);
		if (!GameConfiguration.InVrCameraMode())
        {
		    // Camera settings are swapped only outside VR camera mode, while the screen is still
		    // faded out.
		    CameraManager.Instance.GetFlatScreenCamera().ChangeFlatScreenCameraSettings(_flatScreenCameraSettingsAfterTeleport);
        }
		
		// The warp happens before the fade-in, so the player is never seen moving.
		PlayerController.Instance.Warp(position);
		CameraMotor.Instance.FadeIn(FadeDuration, 0);

		_triggered = false;
		Game.Teleporting = false;
    }
	
	protected override void OnPlayerEnter(PlayerController player)
	{
		// Extra trigger entries are ignored while a routine is running.
		if(!_triggered)
		{
			Game.Teleporting = true;
			_triggered = true;
			StartCoroutine(TeleportRoutine());
		}
	}

	private void OnDrawGizmos()
    {
		if(TeleportTarget != null)
        {
			Gizmos.color = Color.cyan;
			Gizmos.DrawLine(transform.position, TeleportTarget.position);
			
        }
    }
}
