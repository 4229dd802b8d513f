/*
 * Shows a level's shamrock progress on two world-space text meshes. Start resolves the world map
 * manager, caches the current level's info and fills both texts. Each public update method redraws
 * one text, and only while the active scene name matches the current level id, ignoring case. The
 * collected count is recomputed from the record manager on every call rather than tracked step by
 * step.
 */
using I2.Loc;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;

namespace Melbetix.SuperLucky.Ui
{
  public class UiUpdateFlatscreenShamrockCount : MonoBehaviour
  {
    [SerializeField]
    private TextMeshPro _collectedText;
    [SerializeField]
    private TextMeshPro _totalText;

    private IWorldMapManager _worldMapManager;
    private LevelInfo _levelInfo;
    private int _shamrocksCollected = 0;

    private string NumberOfShamrocksCollected()
    {
      _shamrocksCollected = 0;

      // Collected items are checked under one-based keys. A level with 3 shamrocks checks
      // "shamrock1", "shamrock2" and "shamrock3".
      for (int i = 0; i < _levelInfo.NumberOfShamrocksInLevel; ++i)
      {
        if (SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem("shamrock" + (i + 1)))
        {
          _shamrocksCollected++;
        }
      }

      return _shamrocksCollected.ToString();
    }

    private string NumberOfShamrocksInLevel()
    {
      if (_levelInfo != null)
      {
        return _levelInfo.NumberOfShamrocksInLevel.ToString();
      }

      // Shows a total of one when no level info is cached.
      return "1";
    }

    public void Start()
    {
      _worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
      _levelInfo = _worldMapManager.GetCurrentLevelInfo();
      _shamrocksCollected = 0;

      if (_collectedText != null)
      {
        _collectedText.text = NumberOfShamrocksCollected();
      }

      if (_totalText != null)
      {
        _totalText.text = _levelInfo.NumberOfShamrocksInLevel.ToString();
      }
    }

    public void UpdateTotalShamrockCount()
    {
      if (_worldMapManager.GetCurrentLevelId().Equals(SceneManager.GetActiveScene().name, System.StringComparison.OrdinalIgnoreCase))
      {
        _totalText.text = NumberOfShamrocksInLevel();
      }
    }

    public void UpdateCollectedShamrockCount()
    {
      if (_worldMapManager.GetCurrentLevelId().Equals(SceneManager.GetActiveScene().name, System.StringComparison.OrdinalIgnoreCase))
      {
        _collectedText.text = NumberOfShamrocksCollected();
      }
    }
  }
}
