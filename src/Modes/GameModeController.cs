using UnityEngine;

using System;
using System.Collections;
using Objects = UnityEngine.Object;
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;

public abstract class GameModeController : Element
{
    ///// Designer parameters
    
    /// The ID that players use to identify this mode
    public string KeyID;

    // UI content
    public GameObject ButtonContentPrefab;
    public GameObject ButtonProgressPrefab;
    public GameObject LockedButtonContentPrefab;

    // UI splash screens
    public GameObject IntroUI;
    public GameObject OutroUI;
    
    // Info text for signs
    [SerializeField, TextArea]
    protected string _infoText;

    // Just entered this mode
    protected bool _justEntered;

    // was the victory sequence forced to run prematurely?
    protected bool _forceVictorySequence;

    // User-facing name
    [SerializeField]
    private string _id;
    public string ID { get { return _id; } }

    // Key that is required to enter this mode
    [SerializeField]
    private string _requiredID;
    public string RequiredID { get { return _requiredID; } }

    // What the player gets for victory to this mode
    [SerializeField]
    private string _unlocksID;
    public string UnlocksID { get { return _unlocksID; } }

    // Text shown when the mode is locked
    [SerializeField, TextArea]
    private string _lockedText;
    public string LockedText { get { return _lockedText; } }

    [SerializeField]
    private string _levelLoadedAudioEvent;

    //// Public interface
    
    /// The audio event to play when a level finishes loading
    public string LevelLoadedAudioEvent { get { return _levelLoadedAudioEvent; } }
    
    /// The user-facing help text to display on signage
    public string InfoText { get { return _infoText; } }

    // True if this is the current mode requested to play
    public bool IsActiveMode { get { return Game.ActiveMode == this; } }

    /// Get the unlock ID for having completed the level with this mode.
    public string GetHadCompleteID()
    {
        return "had_complete_" + UnlocksID + "_" + ID;
    }

    /// Get the unlock ID for having unlocked this mode on a level
    public string GetHadUnlockedID()
    {
        return "had_unlocked_" + RequiredID + "_" + ID;
    }

    /// Get the user-facing score text for the UI
    public virtual bool GetScoreText(LevelProgressionRecord record, out string text)
    {
        text = null;
        return false;
    }

    /// True if this mode is available for use for the given level
    public virtual bool IsModeValidForLevel(LevelMeta levelMeta)
    {
        return true;
    }

    /// True if the player can pass the level
    public virtual bool CanContinueToNextLevel()
    {
        return true;
    }

    /// True if the level restarts on player death
    public virtual bool RestartLevelOnPlayerDeath()
    {
        return false;
    }

    /// True if the player can lose a life on death
    public virtual bool CanLoseLifeOnPlayerDeath()
    {
        return true;
    }
    
    /// Called when mode just starting, after level loaded
    public virtual void OnModeEnter()
    {
        _justEntered = true;
    }
    
    /// Called when the mode's no longer needed. Usually because of a level transition.
    public virtual void OnModeLeave()
    {
        StopAllCoroutines();
    }

    /// Called when the progress screen has setup, before the level is visible
    public virtual void OnPageLoaded(LevelProgressionRecord record, GameObject buttonObject)
    {
    }

    /// Called after all info has been loaded from disk and the level is about to fade in
    public virtual void AfterPageLoaded(LevelProgressionRecord record, GameObject buttonObject)
    {
    }

    /// Called when the button's ready (i.e. fade in) and about to zoom
    public virtual void ChoreographyReady(LevelProgressionRecord record, GameObject buttonObject)
    {
    }

    /// Called when the player completes this mode for a level
    public virtual void OnLevelComplete(LevelProgressionRecord record)
    {
    }

    /// Called when all modes for a level are done
    public virtual void OnSceneComplete()
    {
    }

    /// Called when the level's just starting
    public virtual void OnLevelStart()
    {
        if (_justEntered)
        {
            _forceVictorySequence = false;
            _justEntered = false;

            CreateUI(IntroUI, null);
        }
    }

    /// Called when the camera's visible after a level transition
    public virtual void OnLevelFadedIn()
    {
    }

    IEnumerator FadeOutAndLoadNextSceneRoutine(string targetLevel)
    {
        CameraMotor.Instance.FadeOut(1.0f);
        yield return new WaitForSeconds(1.1f);
        GameHook.LoadNextScene(targetLevel);
    }

    void FadeOutAndLoadNextScene(string targetLevel)
    {
        StartCoroutine(FadeOutAndLoadNextSceneRoutine(targetLevel));
    }

    public virtual bool LoadScoreScreen(string targetLevel)
    {
        // Run each mode's UI
        if (OutroUI != null)
        {
            CreateUI(OutroUI, delegate
            {
                FadeOutAndLoadNextScene(targetLevel);
            });

            return true;
        }
        else
        {
            return false;
        }
    }

    void CreateUI(GameObject prefab, Action onClosed)
    {
        if (prefab == null)
        {
            if (onClosed != null)
                onClosed();
        }
        else
        {
            var o = Instantiate(prefab);

            if (onClosed != null)
            {
                var callbackController = o.EnsureComponent<CallActionOnDisable>();
                callbackController.OnDisabled = onClosed;
            }
        }
    }

    /// True if the item is collected
    public bool HasItem(LevelProgressionRecord record, string itemName, bool returnIfEmpty = false)
    {
        if (string.IsNullOrEmpty(itemName))
            return returnIfEmpty;

        return record.HasCollectedItem(itemName);
    }

    /// True if the mode's available for the current level
    public virtual bool IsUnlocked(LevelProgressionRecord record)
    {
        return HasItem(record, RequiredID, true) ||
            ConfigUtility.IsBoolSet("allTheKeys");
    }

    /// True if the player has unlocked this mode in the past. Only used for building the text cache.
    public virtual bool WasUnlocked(LevelProgressionRecord record)
    {
        if (string.IsNullOrEmpty(RequiredID))
            return true;

        return HasItem(record, GetHadUnlockedID(), true);
    }
    
    /// True if the mode's been completed for the current level
    public virtual bool IsComplete(LevelProgressionRecord record)
    {
        return HasItem(record, UnlocksID, false);
    }

    /// True if the mode's requirements are met to open the locked level sign
    public virtual bool IsReadyForKey(LevelProgressionRecord record, LevelMeta meta)
    {
        return true;
    }

    /// True if the item was already collected
    public virtual bool WasComplete(LevelProgressionRecord record)
    {
        return HasItem(record, GetHadCompleteID(), false);
    }

    /// Unlock this mode
    public virtual void UnlockNextMode(LevelProgressionRecord record)
    {
        record.CollectItem(_unlocksID);
    }

    /// Mark the required item as unlocked in the past. Used for building an info cache.
    public virtual void MarkAsWasUnlocked(LevelProgressionRecord record)
    {
        if (string.IsNullOrEmpty(RequiredID))
            return;

        record.CollectItem(GetHadUnlockedID());
    }

    /// Mark this mode as complete in the past. Used for building an info cache.
    public virtual void MarkAsWasComplete(LevelProgressionRecord record)
    {
        if (string.IsNullOrEmpty(UnlocksID))
            return;

        record.CollectItem(GetHadCompleteID());
    }
    
    /// Call to end the level
    ///
    /// Waits until the player is grounded before continuing
    public void CompleteSegment(bool loadScoreScreen)
    {
        Game.StopSimulation();
        StartCoroutine(CompleteWhenLanded(loadScoreScreen));
    }
    
    public void CompleteSegment()
    {
        CompleteSegment(true);
    }

    protected IEnumerator CompleteWhenLanded(bool loadScoreScreen = true)
    {
        var player = PlayerController.Instance;

        while (!_forceVictorySequence && player != null && !player.OnFlatGround)
            yield return null;

        DoVictorySequence(loadScoreScreen);
    }

    public void DoVictorySequence(bool loadScoreScreen = true)
    {
        StartCoroutine(VictorySequence(loadScoreScreen));
    }

    IEnumerator VictorySequence(bool loadScoreScreen = true)
    {
        var player = PlayerController.Instance;

        if (player != null)
        {
            StartCoroutine(FaceCameraPosition());

            player.AddControlOverride(this);
            player.MovementEnabled = false;
            player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
            player.Health.MakeInvulnerable(10);

            player.AddPositionLock(this);

            var rb = player.GetComponent<Rigidbody>();
            if (rb != null)
            {
                var v = rb.velocity;
                v.x = v.z = 0;
                rb.velocity = v;
                player.SetTargetXZVelocity(Vector3.zero);
            }

            Effect.Play("EndLevelCelebration", null, player.transform.position);

            var endWaitTime = Time.unscaledTime + 0.4f;

            while (Time.unscaledTime < endWaitTime)
            {
                if (PlayerController.Instance == null)
                    yield break;

                yield return null;
            }

            var visualElement = player.GetComponent<PlayerVisualController>();
            if (visualElement != null)
            {
                visualElement.SetAnimTrigger("Emotion_Happy");

                endWaitTime = Time.unscaledTime + 4.0f;

                EffectUtil.PlayEffect(visualElement, "vox_celebrate");

                while (Time.unscaledTime < endWaitTime)
                {
                    if (PlayerController.Instance == null)
                        yield break;

                    yield return null;
                }
            }
        }

        GameConfiguration.Instance.SendLevelEnd("Victory");

        yield return null;

        // If the scene has a TriggerLoadLevel, load it now
        if (loadScoreScreen)
        {
            // Load score screen
            GameHook.Instance.LoadScoreScreen();
        }
        else
        {
            var loadTrigger = FindObjectOfType<TriggerLoadLevel>();
            if (loadTrigger != null)
            {
                GameHook.Instance.LoadScene(loadTrigger.LoadLevelNamed, GameHook.LoadType.Progress);
            }
            else
            {
                GameHook.Instance.LoadScoreScreen();
            }
        }
    }

    IEnumerator FaceCameraPosition()
    {
        var player = PlayerController.Instance;
        var camera = CameraMotor.Instance.CenterAnchor;

        var headLook = player.GetComponent<PlayerHeadLookController>();
        if (headLook != null)
        {
            headLook.ForcedLookTarget = camera;
        }

        var dir = camera.transform.position - player.transform.position;
        dir.y = 0;
        dir.Normalize();

        while (player != null)
        {
            player.transform.rotation = Quaternion.LookRotation(dir, Vector3.up);

            yield return null;
        }
    }

    void Awake()
    {
        Game.Instance.RegisterMode(this);
    }
}
