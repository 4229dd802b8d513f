/*
 * Runs the time-trial mode: it keeps one static run timer that Update advances only while Paused
 * is false, and decides completion from the flag chain in TimeTrialFlag. The timer is zeroed and
 * paused on Start, on player death and on a fresh level start. It stays paused until the
 * starting-line object calls Unpause, and goes back to paused when the scene completes. Each
 * collected flag reports to OnFlagCollected, which finishes the segment once no flag is current
 * and this scene ends the sequence. OnLevelComplete saves last and best times into the progression
 * record, and ChoreographyReady passes them to the mode's selection UI.
 */
using Melbetix.SuperLucky.WorldMap;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Config;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

// SIMPLE - This component handles the timer and handling flag positions.
//   It is in charge of restarting and stopping the timer.
public class TimeTrialModeController : GameModeController
{
  public const string BestTimeKey = "time_trial_best_time";

  public const string LastTimeKey = "time_trial_last_time";
  
  /// <summary>
  /// Holds the best time as it stood before the latest run; only ChoreographyReady writes it, and
  /// it only ever moves to a lower positive value.
  /// </summary>
  public const string LastBestTimeKey = "time_trial_last_best_time";

  public const string FailColor = "#9a0000";

  public const string BronzeColor = "#b78152";

  public const string SilverColor = "#bdbdbd";

  public const string GoldColor = "#fbff96";

  // The amount of time penalized from skipping a flag (for example, going down a death pit).
  public float MissedFlagPenalty = 5.0f;  // In seconds

  public GameObject TimeTrialBirdPrefab;
  
  /// <summary>
  /// Static, so it can be read without a controller reference, as the starting line does to show
  /// the time; it carries over between scenes unless something resets it.
  /// </summary>
  public static float CurrentTime { get; private set; }

  /// <summary>
  /// Static for the same reason as CurrentTime; Update reads it each frame to decide whether the
  /// timer ticks.
  /// </summary>
  public static bool Paused { get; private set; }

  public string BaseText;

  public GameObject SceneStartPrefab;

  /// <summary>
  /// Latches once the bird prefab is missing or has no TimeTrialBird, so Update stops trying to
  /// spawn it every frame.
  /// </summary>
  private bool _triedForBirdAndFailed;

  private TimeTrialBird _bird;
  
  public void Pause()
  {
    Paused = true;
  }

  public void Unpause()
  {
    Paused = false;
  }
  
  public override bool GetScoreText(LevelProgressionRecord record, out string text)
  {
    // A record with no stored time reads as 0, which is formatted like any other time.
    float time = record.GetValue(LastTimeKey, 0.0f);
    text = UIScoreScreen.FormatTime(time, true);
    return true;
  }

  public override bool IsModeValidForLevel(LevelMeta levelMeta)
  {
    if(levelMeta == null)
    {
      return false;
    }

    return levelMeta.SupportsTimeTrial;
  }

  public static bool IsCurrentLevelLastInSequence()
  {
    // Case-insensitive match with SectionEnd when the level defines one. Without SectionEnd, any
    // scene whose name lacks "foxhole" counts as last. With no active level info the answer is
    // always true.
    string sceneName = SceneUtility.GetSceneName();
    
    LevelInfo info = CheckpointManager.GetActiveLevelInfo();
    if (info != null)
    {
      if(!string.IsNullOrEmpty(info.SectionEnd))
      {
        return string.Equals(info.SectionEnd, sceneName, System.StringComparison.OrdinalIgnoreCase);
      }
      else
      {
        return !sceneName.ToLower().Contains("foxhole");
      }
    }

    return true;
  }

  public override bool CanLoseLifeOnPlayerDeath()
  {
    return false;
  }
  
  private bool IsModeComplete()
  {
    if (!CollectedAllFlags())
    {
      return false;
    }
    
    return IsCurrentLevelLastInSequence();
  }

  public override bool IsReadyForKey(LevelProgressionRecord record, LevelMeta meta)
  {
    if (meta == null)
    {
      return false;
    }

    TimeTrialInfo info = meta.SupportsTimeTrial ? meta.TimeInfo : null;
    if (info == null)
    {
      return false;
    }

    // A stored 0 means no finished run, so it never qualifies. For example, best 42 with bronze 45
    // returns true, and best 46 returns false.
    float bestTime = record.GetValue(BestTimeKey, 0.0f);
    return bestTime > 0.0f && bestTime <= info.BronzeTime;
  }

  // Will return to the controller so that we can detect if the mode is complete.
  // If it is, we warp to the finish screen!
  public void OnFlagCollected()
  {
    if (IsModeComplete())
    {
      CompleteSegment();
    }
  }
  
  public override bool CanContinueToNextLevel() 
  {
    return CollectedAllFlags();
  }
  
  //SIMPLY - This will return whether or not we have collected all the flags. 
  public bool CollectedAllFlags()
  {
    // True whenever no flag is current, which also holds in a scene that has no flags at all.
    return TimeTrialFlag.Current == null;
  }

  public override bool RestartLevelOnPlayerDeath()
  {
    // Death restarts the level with the timer cleared and stopped, so the next run starts from
    // zero at the starting line.
    Paused = true;
    CurrentTime = 0.0f;
    return true;
  }
  
  public override void OnLevelComplete(LevelProgressionRecord record)
  {
    IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
    ScoreScreenData scoreData = StaticData.Get<ScoreScreenData>();
    LevelMeta meta = worldMap.LoadLevelMetaData(scoreData.LevelName);
    if (meta != null)
    {
      TimeTrialInfo info = meta.SupportsTimeTrial ? meta.TimeInfo : null;
      // Strictly below bronze unlocks the next mode: 44.9 against a bronze of 45 unlocks, but
      // exactly 45 does not.
      if(CurrentTime < info.BronzeTime)
      {
        UnlockNextMode(record);
      }
    }
    
    // SIMPLE - Check to see if we have set a better time. Save that if we have.
    float bestTime = record.GetValue(BestTimeKey, 0.0f);
    // A stored 0 means no best yet, so the first finished run is always saved as best.
    if(bestTime <= 0 || CurrentTime < bestTime)
    {
      record.SetValue(BestTimeKey, CurrentTime);
      
      // Note - Clone the key before iterating the record to avoid
      //        "InvalidOperationException: Collection was modified; enumeration operation may not execute."
      List<KeyValuePair<string,float>> bestTimes = new List<KeyValuePair<string, float>>();
      // Every per-flag last-run key is copied into its matching best-run key, swapping only the
      // key prefix. Split times therefore become bests only when the whole run beats the old best.
      foreach(string key in record.EachDataKey)
      {
        if(key.Contains(TimeTrialFlag.LastRunTimeKey))
        {
          string bestKey = key.Replace(TimeTrialFlag.LastRunTimeKey, TimeTrialFlag.BestRunTimeKey);
          bestTimes.Add(new KeyValuePair<string, float>(bestKey, record.GetValue(key, 0.0f)));
        }
      }
      
      for(int i = 0; i < bestTimes.Count; ++i)
      {
        KeyValuePair<string,float> data = bestTimes[i];
        record.SetValue(data.Key, data.Value);
      }
      
    }
    
    // Written on every completion, whether or not the run was a new best.
    record.SetValue(LastTimeKey, CurrentTime);
  }

  public override void OnLevelStart()
  {
    base.OnLevelStart();
    Paused = true;
    
    // Only a fresh start zeroes the timer, so resuming from a checkpoint keeps the time already
    // run.
    if(CheckpointManager.IsFreshStart())
    {
      CurrentTime = 0.0f;
    }

    CreateStartingLine();
  }

  private void CreateStartingLine()
  {
    if(SceneStartPrefab == null)
    {
      return;
    }
    // A coroutine is used because the player may not exist or be movable yet when the level
    // starts.
    StartCoroutine(AddPrefabOnceWeHavePlayerControl());
  }

  private IEnumerator AddPrefabOnceWeHavePlayerControl()
  {
    // Waits 0.1 s, gives up if there is still no player, and otherwise waits frame by frame until
    // movement is enabled. It then spawns the start prefab at the player's position.
    yield return new WaitForSeconds(0.1f);
    PlayerController p = PlayerController.Instance;
    if(p == null)
    {
      yield break;
    }
      
    while(!p.MovementEnabled)
    {
      yield return null;
    }

    GameObject.Instantiate(SceneStartPrefab, p.transform.position, Quaternion.identity);
  }

  public override void OnSceneComplete()
  {
    Paused = true;
  }
  
  public override void AfterPageLoaded(LevelProgressionRecord record, GameObject buttonObject)
  {
    // While this mode is active and the score screen runs its sequence, nothing is refreshed here.
    if (Game.ActiveMode == this && StaticData.Get<ScoreScreenData>().ShouldDoSequence)
    {
      return;
    }

    ChoreographyReady(record, buttonObject);
  }
  
  public override void ChoreographyReady(LevelProgressionRecord record, GameObject buttonObject)
  {
    IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
    
    ScoreScreenData scoreData    = StaticData.Get<ScoreScreenData>();
    string levelName             = scoreData.LevelName;
    
    LevelMeta meta = worldMap.LoadLevelMetaData(levelName);

    #region Update Last and Best Time Records
    float bestTime = record.GetValue(BestTimeKey, 0.0f);
    float lastTime = record.GetValue(LastTimeKey, 0.0f);
    float lastBest = record.GetValue(LastBestTimeKey, 0.0f);
    
    // Keep track of what our best time was before this round
    if(bestTime > 0.0f && (bestTime < lastBest || lastBest <= 0.0f)) 
    {
      record.SetValue(LastBestTimeKey, bestTime);
    }
    #endregion
        
    if(meta != null)
    {
      TimeTrialInfo info = meta.SupportsTimeTrial ? meta.TimeInfo : null;
      if(info != null)
      {
        UIGameModeButton modeButton = buttonObject.GetComponent<UIGameModeButton>();
        if (modeButton != null &&
            modeButton.ContentObject != null)
        {
          UITimeTrialSelection selection = modeButton.ContentObject.GetComponent<UITimeTrialSelection>();
          if (selection != null)
          {
            selection.BestTime = bestTime;
            selection.LastTime = lastTime;
            // This is the value read before the update above, so the UI still sees the previous
            // best.
            selection.LastBestTime = lastBest;
            selection.BronzeTime = info.BronzeTime;
            selection.SilverTime = info.SilverTime;
            selection.GoldTime = info.GoldTime;
            Debug.Log("Refresh time trial stats from choregraphy ready");
            selection.Refresh();
          }
          else
          {
            Debug.LogError("No time trial selection!"); 
          }
        }
      }
    }

    if(bestTime > 0.0f)
    {
      // Once a best exists, the info text shows the last and best times instead of the base text.
      _infoText = string.Format("Current: {0}\nBest:{1}: ", 
        UIScoreScreen.FormatTime(lastTime, true),
        UIScoreScreen.FormatTime(bestTime, true));
    }
    else
    {
      _infoText = BaseText;
    }
  }
  
  private TimeTrialBird CreateBird()
  {
    // Invalid because there are no target flags in scene.
    if (TimeTrialFlag.Current == null)
    {
      return null;
    }

    if (_triedForBirdAndFailed)
    {
      return null;
    }
    
    if (TimeTrialBirdPrefab == null)
    {
      _triedForBirdAndFailed = true;
      return null;
    }
    
    // Only one bird is cached. It spawns at the current flag and is shifted by its FlightOffset
    // once, at creation.
    if(_bird == null)
    {
      GameObject obj = Instantiate(TimeTrialBirdPrefab, TimeTrialFlag.Current.transform.position, Quaternion.identity);
      _bird = obj.GetComponent<TimeTrialBird>();
      if(_bird == null)
      {
        _triedForBirdAndFailed = true;
        Destroy(obj);
        return null;
      }
      _bird.transform.position += _bird.FlightOffset;
    }

    return _bird;
  }

  void Start()
  {
    // To start off, we're going to not tick the timer.
    Paused = true;
    
    CurrentTime = 0.0f;
  }

  //SIMPLE - This will update the timer if gameplay is active.
  void Update()
  {
    if(Paused == false)
    {
      // Game time is used, so anything that slows or stops time also slows or stops the timer.
      CurrentTime += Time.deltaTime;
    }
    
    // We need to create the bird again
    if (Game.ActiveMode == this && _bird == null)
    {
      CreateBird();
    }
  }

  public void Penalize(float time)
  {
    // Adds the time straight to the timer, even while paused.
    CurrentTime += time;
  }
}
