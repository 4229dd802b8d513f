/*
 * Shows a persistent screen for a given level id. It takes control of the player, fades the camera
 * out, fills in the level name and collectible markers, then fades back in and waits for a
 * progress or back press. The static ShowLevel call reaches the single instance that Awake
 * registered. ShowLevelRoutine runs the opening sequence, and FadeOutAndDisable reverses it before
 * DoLevelLoad or DoCancel records the choice. Callers poll GetLastShowResult, which stays None
 * until the closing fade has finished.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.StatTracking;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Debug;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.Camera;
using Melbetix.Unity.Config;
using TMPro;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.SuperLucky.Records;


namespace Melbetix.SuperLucky.Ui
{

  public class UiPreLevelScreen : MonoBehaviour
  {

    [SerializeField]
    private GameObject _visualRoot = null;
    [SerializeField]
    private CameraFadeController _fadeController = null;
    [SerializeField]
    private TextMeshPro _levelNameText = null;
    [SerializeField]
    private float _fadeDuration = .35f;

    /// <summary>
    /// Each entry pairs an item id with one object shown when the item is collected and one shown
    /// when it is not; a null object is skipped.
    /// </summary>
    [System.Serializable]
    private class CollectiblePair
    {
      public string ItemId;
      public GameObject ToEnable;
      public GameObject ToDisable;
    }
    [SerializeField]
    private List<CollectiblePair> _collectibles = new List<CollectiblePair>();

    private Coroutine _activeRoutine = null;
    private string _levelToLoad = null;


    public enum ShowLevelResult
    {
      None,
      Cancel,
      StartLevel
    }

    /// <summary>
    /// Reset to None on every show and set to Cancel or StartLevel only after the closing fade, so
    /// None means the screen is still running.
    /// </summary>
    private ShowLevelResult _showResult = ShowLevelResult.None;


    private static UiPreLevelScreen _instance = null;
    public static void ShowLevel(string levelId)
    {
      if (_instance == null)
      {
        DebugMelbetix.LogErrorFormat("Failed to call {0}.ShowLevel(\"{1}\"): No Instance for {0}!", typeof(UiPreLevelScreen).Name, levelId);
        return;
      }

      _instance.ShowLevelInternal(levelId);
    }
    /// <summary>
    /// With no registered instance this reports StartLevel, so callers go ahead as if the player
    /// confirmed.
    /// </summary>
    public static ShowLevelResult GetLastShowResult()
    {
      if (_instance == null)
        return ShowLevelResult.StartLevel;
      return _instance._showResult;
    }

    private void Awake()
    {
      _instance = this;
    }
    /// <summary>
    /// Hides the object after Awake has registered it; DontDestroyOnLoad keeps it alive across
    /// scene loads so the static reference stays valid.
    /// </summary>
    private void Start()
    {
      gameObject.SetActive(false);

      _visualRoot.SetActive(false);

      DontDestroyOnLoad(gameObject);
    }

    private Coroutine _lockRoutine = null;
    /// <summary>
    /// While the player is airborne, horizontal velocity is zeroed and X/Z are pinned to where the
    /// routine began, so only Y follows the fall; once grounded, a position lock replaces this
    /// loop.
    /// </summary>
    private IEnumerator LockRoutine()
    {
      PlayerController player = PlayerController.Instance;
      Vector3 horizontalPosition = player.Position;
      while (player.MoveState != PlayerMoveState.Grounded)
      {
        player.SetXZVelocity(Vector3.zero);
        horizontalPosition.y = player.Position.y;
        player.Position = horizontalPosition;
        yield return null;
      }
      player.AddPositionLock(this);
    }
    /// <summary>
    /// Passing true starts the lock routine only if one isn't already running; passing false also
    /// stops a routine that is still waiting for the player to land.
    /// </summary>
    private void SetControlOverride(bool state)
    {
      if (PlayerController.Instance == null)
        return;
      if (state)
      {
        PlayerController.Instance.AddControlOverride(this);
        if (_lockRoutine == null)
          _lockRoutine = StartCoroutine(LockRoutine());
      }
      else
      {
        PlayerController.Instance.RemoveControlOverride(this);
        PlayerController.Instance.RemovePositionLock(this);
        if (_lockRoutine != null)
        {
          StopCoroutine(_lockRoutine);
          _lockRoutine = null;
        }
      }
    }
    /// <summary>
    /// Stops a running show sequence and drops its input listener, so calling ShowLevel again
    /// doesn't leave two sequences driving the same visuals.
    /// </summary>
    private void CancelRoutine()
    {
      if (_activeRoutine != null)
      {
        GlobalInputManager.RemoveListener(this);
        StopCoroutine(_activeRoutine);
      }
    }
    private void ShowLevelInternal(string levelId)
    {
      _levelToLoad = levelId;
      _showResult = ShowLevelResult.None;
      CancelRoutine();

      // The object is activated first because StartCoroutine can't run on an inactive object.
      gameObject.SetActive(true);

      IWorldMapManager worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
      LevelInfo levelInfo = worldMapManager.GetLevelInfo(levelId);
      // Shown when the world map has no info for this id.
      string levelName = "...";
      if (levelInfo != null)
      {
        levelName = levelInfo.GetLocalizedName();
      }
      _levelNameText.text = levelName;

      _activeRoutine = StartCoroutine(ShowLevelRoutine());
    }

    private void ShowLevelContent()
    {
      // For each pair, HasCollectedItem decides which of the two objects is active.
      SuperLuckyRecordManager.LevelInfo levelInfo = SuperLuckyRecordManager.Instance.GetOrCreateLevelInfo(_levelToLoad);
      for (int i = 0; i < _collectibles.Count; ++i)
      {
        CollectiblePair collectible = _collectibles[i];
        bool isCollected = levelInfo.LevelStats.HasCollectedItem(collectible.ItemId);
        if (collectible.ToEnable != null)
          collectible.ToEnable.SetActive(isCollected);
        if (collectible.ToDisable != null)
          collectible.ToDisable.SetActive(!isCollected);
      }
    }

    private IEnumerator FadeOutAndDisable(System.Action onComplete)
    {
      // Hides the visuals while the screen is dark, then releases the player, and only then runs
      // the callback, so the result is set last.
      _fadeController.FadeOut(_fadeDuration, 0, true);
      yield return new WaitForSeconds(_fadeDuration);

      _visualRoot.SetActive(false);

      _fadeController.FadeIn(_fadeDuration, 0, true);
      yield return new WaitForSeconds(_fadeDuration);

      gameObject.SetActive(false);
      SetControlOverride(false);
      if (onComplete != null)
        onComplete();
    }
    private void DoLevelLoad()
    {
      GlobalInputManager.RemoveListener(this);
      _showResult = ShowLevelResult.StartLevel;
    }
    private void DoCancel()
    {
      GlobalInputManager.RemoveListener(this);
      _showResult = ShowLevelResult.Cancel;
    }
    private IEnumerator ShowLevelRoutine()
    {
      SetControlOverride(true);
      _visualRoot.SetActive(false);

      _fadeController.FadeOut(_fadeDuration, 0, true);
      yield return new WaitForSeconds(_fadeDuration);

      ShowLevelContent();

      _visualRoot.SetActive(true);

      _fadeController.FadeIn(_fadeDuration, 0, true);
      yield return new WaitForSeconds(_fadeDuration);

      // Input is read only after fade-in and only while this listener holds focus. Progress is
      // checked before back, so it wins when both happen in the same frame.
      GlobalInputManager.AddListener(this);
      while (true)
      {
        if (GlobalInputManager.HasFocus(this))
        {
          if (GlobalInputManager.IsProgressKeyDown)
          {
            StartCoroutine(FadeOutAndDisable(DoLevelLoad));
            break;
          }
          if (UIInputManager.Back.WasPressed)
          {
            StartCoroutine(FadeOutAndDisable(DoCancel));
            break;
          }
        }
        yield return null;
      }
    }
  }
}
