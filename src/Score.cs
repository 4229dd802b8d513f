/*
 * Keeps the level score in the record manager's level stats and offers helpers for combo
 * multipliers and floating text popups. When the manager or its stats are missing, reads return 0
 * and writes are dropped. IncrementScore also posts a stat event carrying the level and region.
 */
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.StatTracking;
using TMPro;
using UnityEngine;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;

public class Score : MonoBehaviour
{
  public static int CurrentScore
  {
    get
    {
      if (SuperLuckyRecordManager.Instance != null
      &&  SuperLuckyRecordManager.Instance.LevelStats != null)
      {
        return SuperLuckyRecordManager.Instance.LevelStats.TotalPoints.GetIntValue();
      }

      return 0;
    }
    set
    {      
      if (SuperLuckyRecordManager.Instance != null && SuperLuckyRecordManager.Instance.LevelStats != null)
      {
        SuperLuckyRecordManager.Instance.LevelStats.TotalPoints.SetValue(value);
      }
    }
  }

  /// <summary>
  /// Combo 3 with a base of 100 gives 100 × 8 = 800. Combos past the end clamp to ×80, and negative
  /// combos clamp to ×1.
  /// </summary>
  static int[] ComboMultipliers = new int[8] { 1, 2, 4, 8, 10, 20, 40, 80 };

  public static int MaximumCombo
  {
    // This is the count of entries, 8, while the highest combo index that changes the multiplier
    // is 7.
    get { return ComboMultipliers.Length; }
  }

  public static int GetComboValue(int combo, int baseScore)
  {
    return baseScore * ComboMultipliers[Mathf.Clamp(combo, 0, ComboMultipliers.Length - 1)];
  }

  public static void IncrementScore(int howMuch)
  {
    CurrentScore += howMuch;
    IStatTracker stats = TypeRegistry.Resolve<IStatTracker>();
    IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
    // The event carries the amount added, not the new total.
    stats.PostStatEvent(new ScoreStatEvent(howMuch, worldMap.GetCurrentLevelId(), worldMap.GetCurrentRegionId()));
  }

  public static GameObject Grant(int howMuch, Vector3 position)
  {
    IncrementScore(howMuch);
    return Show(howMuch.ToString(), position);
  }

  public static GameObject Show(string text, Vector3 position)
  {
    return Show(text, position, Color.white);
  }

  /// <summary>
  /// A UICoinCount on the popup takes the text before TextMeshPro does, but the color still goes to
  /// any TextMeshPro present. Returns null if the prefab could not be created.
  /// </summary>
  public static GameObject Show(string text, Vector3 position, Color color, float scale = 1f, bool followPlayer = false, string prefabName = "UI/UIScoreFlyoff")
  {
    GameObject popup = GameDB.CreatePrefab(prefabName, position);
    if (popup != null)
    {
      TextMeshPro scoreText = popup.GetComponent<TextMeshPro>();

      UICoinCount coinCounter = popup.GetComponent<UICoinCount>();
      if(coinCounter != null )
      {
        coinCounter.AssignedText = text;
        coinCounter.FollowPlayer = followPlayer;
      } else if(scoreText != null)
      { 
        scoreText.text = text;
      }

      if(scoreText != null)
        scoreText.color = color;

      // Multiplies the prefab's own scale rather than replacing it.
      popup.transform.localScale *= scale;

      // Each popup removes itself after 5 seconds, whatever the caller does with the returned
      // object.
      Destroy(popup, 5f);
      return popup;
    }

    return null;
  }

  public static void Clear()
  {
    CurrentScore = 0;
  }
}
