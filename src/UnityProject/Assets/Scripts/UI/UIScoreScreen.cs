/*
 * Shows a level's results inside a book UI and keeps per-scene collectable counts. Start registers
 * the instance, waits for Game setup and BookUI layer initialization, then OnEverythingReady reads
 * the shared ScoreScreenData from StaticData. If ShouldDoSequence is set, TallyUp plays a timed
 * reveal that marks the level complete, adds bookmarks and saves; otherwise it fills everything at
 * once through InstantCount. _canSkip is false only while that timed sequence runs, and it is
 * exposed through the static CanSkip. CoinTally holds shimmer, special and key counts per scene
 * name, loaded from a JSON asset by CoinTallyData.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Config;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.UI;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Config;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Camera = UnityEngine.Camera;

/// <summary>
/// Shared results record fetched with StaticData.Get; ShouldDoSequence picks the timed path in
/// TallyUp and is cleared when that path ends.
/// </summary>
public class ScoreScreenData
{
    public SaveFile ActiveSaveFile;
    public LevelProgressionRecord LevelToShow;

    /// <summary>
    /// Returns true unconditionally, so InstantCount always takes its key branch and
    /// ToDisableOnSingleKeyLevel is always deactivated.
    /// </summary>
    public bool HasSingleKey
    {
        get
        {
            return true;
        }
    }
    
    public int TotalPoints;
    public int MaximumToCollect;
    public string LevelName;
    public string NiceLevelName;
    public bool ShouldDoSequence;
    public bool IsReturnToBook;
    public bool IsStory;
    public string LevelAfterScoreScreen;
    public List<string> Rewards;
    public int LastPageIndex = -1;
}

/// <summary>
/// Per-scene counts keyed by scene name. Every getter returns 0 for a null or empty name or an
/// unknown scene, and every setter ignores a null or empty name.
/// </summary>
public class CoinTally
{
    public const string FileName = "shimmertally.json";

    /// <summary>
    /// Makes CheckDictionary rebuild the dictionaries only once per instance, on the first get or
    /// set.
    /// </summary>
    private bool _checkedDictionary;

    [SerializeWithName("ShimmerCountByLevel")]
    private Dictionary<string, int> _shimmerCounts =
        new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    [SerializeWithName("SpecialCountByLevel")]
    private Dictionary<string, int> _specialCounts =
        new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);

    /// <summary>
    /// Starts with a culture-sensitive comparer, but CheckDictionary swaps it for OrdinalIgnoreCase
    /// on first access, so all three dictionaries match keys the same way.
    /// </summary>
    [SerializeWithName("KeyCountByLevel")]
    private Dictionary<string, int> _keyCounts =
        new Dictionary<string, int>(StringComparer.CurrentCulture);

    /// <summary>
    /// Returns the Tally of the CoinTallyData that StaticData.Get supplies; building that object
    /// loads the JSON file.
    /// </summary>
    public static CoinTally Instance
    {
        get { return StaticData.Get<CoinTallyData>().Tally; }
    }

    /// <summary>
    /// Returns the input untouched when it already uses the same comparer instance; otherwise
    /// copies every entry into a new dictionary. The indexer is used instead of Add, so keys that
    /// collide under the new comparer do not throw: "Level1"=3 and "level1"=5 collapse into one
    /// entry holding whichever value is enumerated last.
    /// </summary>
    private Dictionary<K, V> FixDictionary<K, V>(Dictionary<K, V> currentDictionary,
        IEqualityComparer<K> targetComparer)
    {
        if (currentDictionary.Comparer == targetComparer)
        {
            return currentDictionary;
        }
        var fixedDictionary = new Dictionary<K, V>(targetComparer);
        foreach (var kvp in currentDictionary)
        {
            fixedDictionary[kvp.Key] = kvp.Value;
        }
        return fixedDictionary;
    }

    /// <summary>
    /// Runs before every lookup or write so that entries read by deserialization, whatever comparer
    /// they came with, are matched case-insensitively by scene name.
    /// </summary>
    private void CheckDictionary()
    {
        if (!_checkedDictionary)
        {
            _checkedDictionary = true;
            var comparer = StringComparer.OrdinalIgnoreCase;
            _shimmerCounts = FixDictionary(_shimmerCounts, comparer);
            _specialCounts = FixDictionary(_specialCounts, comparer);
            _keyCounts = FixDictionary(_keyCounts, comparer);
        }
    }

    public int GetCoinsForScene(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            return 0;
        }

        CheckDictionary();
        int count;
        // On a miss, TryGetValue leaves count at 0, which becomes the result.
        _shimmerCounts.TryGetValue(sceneName, out count);
        return count;
    }

    public void SetCoinsForScene(string sceneName, int total)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            return;
        }

        CheckDictionary();
        // Overwrites the stored value rather than adding to it.
        _shimmerCounts[sceneName] = total;
    }

    public int GetSpecialCoinsForScene(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            return 0;
        }

        CheckDictionary();
        int count;
        _specialCounts.TryGetValue(sceneName, out count);
        return count;
    }

    public void SetSpecialCoinsForScene(string sceneName, int total)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            return;
        }

        CheckDictionary();
        _specialCounts[sceneName] = total;
    }

    public int GetKeyCountForScene(string sceneName)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            return 0;
        }

        CheckDictionary();
        int count;
        _keyCounts.TryGetValue(sceneName, out count);
        return count;
    }

    public void SetKeyCountForScene(string sceneName, int total)
    {
        if (string.IsNullOrEmpty(sceneName))
        {
            return;
        }

        CheckDictionary();
        _keyCounts[sceneName] = total;
    }
}

public class CoinTallyData
{
    public CoinTallyData()
    {
        // Reads the asset named by CoinTally.FileName and fills a new CoinTally from it; Tally can
        // only be set here.
        var tallyJson = GameDB.LoadJSONAsset(CoinTally.FileName);
        var coinTally = new CoinTally();
        Serialization.DeserializeObject(coinTally, tallyJson);
        Tally = coinTally;
    }

    public CoinTally Tally { get; private set; }
}

public class UIScoreScreen : MonoBehaviour
{
	/// <summary>
	/// Assigned in Start; while it is null, CanSkip reports false.
	/// </summary>
	private static UIScoreScreen _instance;

	public float BigFairyCollectPrefabScale = 0.1f;
	public string HighScoreEffect = "BookConfetti";
	public System.Collections.Generic.List<UISpecialCollectable> BigFairies = new System.Collections.Generic.List<UISpecialCollectable>();
	public UICountingText ScoreTally;
	public UICountingText ShimmerTally;
    public GameObject ClosedBook;
	public GameObject ClosedBookToBloop;
	public GameObject OpenBook;
	public GameObject BigFairyCollectPrefab;
	public GameObject ToDisableOnSingleKeyLevel;
	public UIBook BookUI;
	public float InitialDelay = 1.0f;
	public float DelayBetweenThings = 1.0f;
	public float CountDuration = 2.0f;
	public float BigFairyCollectDelay = 0.5f;
	public float BigFairyAnimationDuration = 0.75f;
	public float ScaleRelativeToIPD = 0.05f;
	public const int ShimmerScore = 100;
	public string BigFairyActivateSound = "CollectPurpleCoin";
	public Animator LevelCompletePaw;
	public Animator HardModeCompletePaw;
	public ScaleTo HighScore;
	public ParticleSystem ScoreParticle;
	/// <summary>
	/// False before Start runs and during the timed TallyUp sequence; true otherwise.
	/// </summary>
	public static bool CanSkip
	{
		get
		{
            return _instance != null && _instance._canSkip;
		}
	}
	private bool _canSkip = true;
	public TextMeshPro LevelNameText;
	public TextMeshPro ProgressText;
    public TextMeshPro LastTimeText;
    public TextMeshPro BestTimeText;
    public GameObject NormalLevelCoin;
    public GameObject HardModeLevelCoin;

	void MoveScoreParticleTo(Vector3 position)
	{
		if (ScoreParticle != null)
		{
            ((Component) ScoreParticle).gameObject.SetActive(false);
			((Component) ScoreParticle).transform.position = position;
			ScoreParticle.enableEmission = true;
            ((Component) ScoreParticle).gameObject.SetActive(true);
		}
	}

	void TurnScoreParticleOff()
	{
		if (ScoreParticle != null)
		{
			ScoreParticle.enableEmission = false;
		}
	}
	
	/// <summary>
	/// Zero or negative gives "0:00", and 6000 seconds (100 minutes) or more gives "long". Example:
	/// 125.5 gives minutes 2 and seconds 5.5, so "2:05.50", or "2:05" without fractions.
	/// </summary>
	public static string FormatTime(float time, bool includeFractions = true)
	{
		if (time <= 0f)
		    return "0:00";
        if (time >= 6000f)
            return "long";
		float minutes = Mathf.Floor(time / 60f);
		float seconds = time - minutes * 60f;
		
		if (includeFractions)
			return string.Format("{0}:{1:00.00}", minutes, seconds);
		else
			return string.Format("{0}:{1:00}", minutes, Mathf.Floor(seconds));
	}

	/// <summary>
	/// Always two decimals, e.g. 3.14159 becomes "3.14".
	/// </summary>
	public static string FormatSeconds(float time)
	{
		return string.Format("{0:0.00}", time);
	}

    /// <summary>
    /// Fills the screen from stored level data with no delays; TallyUp uses it when
    /// ShouldDoSequence is false. The data is fetched lazily if it has not been read yet.
    /// </summary>
    private void InstantCount()
    {
        if (_scoreScreenData == null)
        {
            _scoreScreenData = StaticData.Get<ScoreScreenData>();
        }
        if (this._scoreScreenData.LevelToShow != null)
        {
            var lastTimeRaw = _scoreScreenData.LevelToShow.LastTime;
            var bestTimeRaw = _scoreScreenData.LevelToShow.BestTime;
            if (BestTimeText != null)
            {
                var bestTime = FormatTime(bestTimeRaw);
                BestTimeText.text = bestTime;
                // FormatTime never returns an empty string, so this always activates the text
                // object.
                BestTimeText.gameObject.SetActive(!string.IsNullOrEmpty(bestTime));
            }
            if (LastTimeText != null)
            {
                var thisTime = FormatTime(lastTimeRaw);
                LastTimeText.text = thisTime;
                LastTimeText.gameObject.SetActive(!string.IsNullOrEmpty(thisTime));
            }

            if (_scoreScreenData.HasSingleKey)
            {
                // Hides every entry first, so only the combined key display can end up visible.
                for (int i = 0; i < BigFairies.Count; ++i)
                {
                    var fairy = BigFairies[i];
                    if (fairy != null)
                    {
                        fairy.ForceState(false);
                    }
                }
                // Index 1 is read without a count check, so BigFairies needs at least two entries
                // here.
                var threeKeys = BigFairies[1];
                if (threeKeys != null)
                {
                    // Show 3 keys if any of the individual keys are active
                    var showThreeKeys = _scoreScreenData.LevelToShow.HasCollectedItem("key_1") || _scoreScreenData.LevelToShow.HasCollectedItem("key_2") || _scoreScreenData.LevelToShow.HasCollectedItem("key_3");
                    threeKeys.ForceState(showThreeKeys);
                }
            }
            else
            {
                // Each collectable is shown only if the level record lists its CollectableName as
                // collected.
                for (int i = 0; i < BigFairies.Count; ++i)
                {
                    var fairy = BigFairies[i];
                    if (fairy != null)
                    {
                        var collected = _scoreScreenData.LevelToShow.HasCollectedItem(fairy.CollectableName);
                        fairy.ForceState(collected);
                    }
                }
            }

            if (ToDisableOnSingleKeyLevel != null)
            {
                ToDisableOnSingleKeyLevel.SetActive(!_scoreScreenData.HasSingleKey);
            }
        }
        // The shimmer tally is always hidden on this path.
        ShimmerTally.gameObject.SetActive(false);
        var enableScoreText = _scoreScreenData.TotalPoints > 0;
        ScoreTally.gameObject.SetActive(enableScoreText);
        if (enableScoreText)
        {
            // Shows the level's stored HighScore, not this run's TotalPoints; TotalPoints only
            // decides whether the tally is visible.
            ScoreTally.SetCount(_scoreScreenData.LevelToShow.HighScore);
        }

        bool levelAlreadyComplete = _scoreScreenData.LevelToShow.LevelComplete;
        if (LevelCompletePaw != null)
        {
            LevelCompletePaw.gameObject.SetActive(levelAlreadyComplete);
        }
        if (NormalLevelCoin != null)
        {
            NormalLevelCoin.SetActive(GameModeInfo.Instance.CurrentMode == GameMode.Normal);
        }
        if (HardModeLevelCoin != null)
        {
            HardModeLevelCoin.SetActive(GameModeInfo.Instance.CurrentMode == GameMode.Advanced);
        }

        // Advanced mode measures progress by special collectables, other modes by primary ones.
        // Example: advanced mode with 7 special and MaximumToCollect 10 gives "7 of 10", and the
        // hard-mode paw stays hidden until progress reaches 10.
        var maxProgress = GameModeInfo.Instance.CurrentMode == GameMode.Advanced
            ? _scoreScreenData.LevelToShow.MaximumCollectedSpecial
            : _scoreScreenData.LevelToShow.MaximumCollectedPrimary;
        
        if (BookUI != null)
        {
            BookUI.SetupMaximumToCollect();
        }

        if (ProgressText != null)
        {
            // Progress appears once any primary collectable has been gathered, or always in
            // advanced mode.
            var showCoinProgress = _scoreScreenData.LevelToShow.MaximumCollectedPrimary > 0 || GameModeInfo.Instance.CurrentMode == GameMode.Advanced;
            ProgressText.gameObject.SetActive(showCoinProgress);
            if (showCoinProgress)
            {
                ProgressText.text = string.Format("{0} of {1}", maxProgress,
                    _scoreScreenData.MaximumToCollect);
            }
        }

        if (HardModeCompletePaw != null)
        {
            HardModeCompletePaw.gameObject.SetActive(GameModeInfo.Instance.CurrentMode == GameMode.Advanced && maxProgress >= _scoreScreenData.MaximumToCollect);
        }
    }

	/// <summary>
	/// Fetches the results again on each run and stops at once when no level is set. It merges this
	/// run's counts into the bests, then either fills instantly and saves, or plays the timed
	/// reveal.
	/// </summary>
	private IEnumerator TallyUp()
	{
        _scoreScreenData = StaticData.Get<ScoreScreenData>();
        if (_scoreScreenData.LevelToShow == null)
            yield break;
        
		if (ToDisableOnSingleKeyLevel != null)
		{
			ToDisableOnSingleKeyLevel.SetActive(!_scoreScreenData.HasSingleKey);
		}

		if (LevelCompletePaw != null)
		{
			LevelCompletePaw.gameObject.SetActive(false);
		}

        if (HardModeCompletePaw != null)
        {
            HardModeCompletePaw.gameObject.SetActive(false);
        }

		if (LevelNameText != null)
		{
			LevelNameText.text = _scoreScreenData.NiceLevelName;
		}

        var levelAlreadyComplete = _scoreScreenData.LevelToShow.LevelComplete;
        var levelNowComplete = true;
        if (NormalLevelCoin != null)
        {
            NormalLevelCoin.SetActive(GameModeInfo.Instance.CurrentMode == GameMode.Normal);
        }
        if (HardModeLevelCoin != null)
        {
            HardModeLevelCoin.SetActive(GameModeInfo.Instance.CurrentMode == GameMode.Advanced);
        }
		// Merges the last run into the best, e.g. a stored maximum of 5 and a last run of 8 gives
		// 8. This happens before the branch, so both paths save the updated maxima.
		_scoreScreenData.LevelToShow.MaximumCollectedPrimary = Mathf.Max(_scoreScreenData.LevelToShow.MaximumCollectedPrimary, _scoreScreenData.LevelToShow.LastCollectedPrimary);
        _scoreScreenData.LevelToShow.MaximumCollectedSpecial = Mathf.Max(_scoreScreenData.LevelToShow.MaximumCollectedSpecial, _scoreScreenData.LevelToShow.LastCollectedSpecial);
        if (ProgressText != null)
        {
            // Unlike InstantCount, visibility here depends on LevelComplete rather than on
            // advanced mode.
            var showCoinProgress = _scoreScreenData.LevelToShow.MaximumCollectedPrimary > 0 || _scoreScreenData.LevelToShow.LevelComplete;
            ProgressText.gameObject.SetActive(showCoinProgress);
            if (showCoinProgress)
            {
	            var maximumToShow = GameModeInfo.Instance.CurrentMode == GameMode.Advanced ? _scoreScreenData.LevelToShow.MaximumCollectedSpecial : _scoreScreenData.LevelToShow.MaximumCollectedPrimary;
                ProgressText.text = string.Format("{0} of {1}", maximumToShow,
                    _scoreScreenData.MaximumToCollect);
            }
        }

        // Instant path: skipping stays allowed, values are shown at once and the save is written.
        if (!_scoreScreenData.ShouldDoSequence)
        {
            _canSkip = true;
            InstantCount();
            _scoreScreenData.ActiveSaveFile.SaveToFile();
            yield break;
        }

	    // Blocks skipping until the end of the sequence. Content is faded out at once, then faded
	    // in over 0.35 seconds after InitialDelay.
	    _canSkip = false;
        BookUI.FadeContent(0.0f, 0.0f, 0.0f);

        var lastTimeRaw = this._scoreScreenData.LevelToShow.LastTime;
        var bestTimeRaw = this._scoreScreenData.LevelToShow.BestTime;
        if (BestTimeText != null)
        {
            var bestTime = FormatTime(bestTimeRaw);
            BestTimeText.text = bestTime;
            BestTimeText.gameObject.SetActive(!string.IsNullOrEmpty(bestTime));
        }
        if (LastTimeText != null)
        {
            var thisTime = FormatTime(lastTimeRaw);
            LastTimeText.text = thisTime;
            LastTimeText.gameObject.SetActive(!string.IsNullOrEmpty(thisTime));
        }

        yield return new WaitForSeconds(InitialDelay);
		BookUI.FadeContent(0.0f, 1.0f, 0.35f);

        string scoreTextOverride = null;
        bool shouldOverrideScoreText = false;
        if (Game.ActiveMode != null)
        {
            // The active mode may supply replacement score text; when GetScoreText returns true,
            // that text is shown instead of a count, even with zero points.
            shouldOverrideScoreText = Game.ActiveMode.GetScoreText(_scoreScreenData.LevelToShow, out scoreTextOverride);
        }
        bool showScore = shouldOverrideScoreText || _scoreScreenData.TotalPoints > 0;
        ScoreTally.gameObject.SetActive(showScore);
        if (showScore)
        {
            if (shouldOverrideScoreText)
            {
                if (ScoreTally.Text != null)
                {
                    ScoreTally.Text.text = scoreTextOverride;
                }
            }
            else
            {
                ScoreTally.SetCount(_scoreScreenData.TotalPoints);
            }
        }

		// levelNowComplete is always true here, so reaching this point marks the level complete;
		// the save happens only on the first completion.
		if (levelNowComplete && !levelAlreadyComplete)
		{
            _scoreScreenData.LevelToShow.LevelComplete = true;
            _scoreScreenData.ActiveSaveFile.SaveToFile();
		}

        if (LevelCompletePaw != null)
        {
            LevelCompletePaw.gameObject.SetActive(levelNowComplete);
            // The paw is shown in every mode, but its "Action" trigger fires only in Normal mode.
            if (levelNowComplete && GameModeInfo.Instance.CurrentMode == GameMode.Normal)
            {
                LevelCompletePaw.SetTrigger("Action");
            }
        }

        if (_scoreScreenData.ActiveSaveFile != null)
        {
            // Track bookmark changes over time since it can be modifed elsewhere
            // since we don't know the order things are checked for in the book ui
            var currentKeyTotal = _scoreScreenData.ActiveSaveFile.CalculateTotalKeys(false);
            // New bookmarks are requested only when the key total has changed since the last
            // recorded total, and each returned scene's level record is marked Bookmarked.
            if (currentKeyTotal != _scoreScreenData.ActiveSaveFile.PreviousKeyTotal)
            {
                var newBookmarks = this.BookUI.GetNewBookmarks(_scoreScreenData.ActiveSaveFile.PreviousKeyTotal, currentKeyTotal);
                foreach (var sceneName in newBookmarks)
                {
                    var levelInfo = _scoreScreenData.ActiveSaveFile.GetOrCreateLevelInfo(sceneName);
                    levelInfo.Bookmarked = true;
                }
                // Recording the new total keeps the same bookmarks from being granted again on a
                // later pass.
                this._scoreScreenData.ActiveSaveFile.PreviousKeyTotal = currentKeyTotal;
            }
            this._scoreScreenData.ActiveSaveFile.SaveToFile();
		}

		// The extra half-second pause happens only on the run that first completes the level.
		if (levelNowComplete && !levelAlreadyComplete)
		{
            yield return new WaitForSeconds(0.5F);
		}

        // Runs after the completion flag, bookmarks and save above have been updated.
        if (BookUI != null)
        {
            BookUI.UnlockNextLevel(_scoreScreenData.LevelName);
            BookUI.SetArrowColors();
            BookUI.EvaluateBookmarkState();
        }
        // Cleared so that a later call, such as another OnPageTurn, takes the instant path.
        _scoreScreenData.ShouldDoSequence = false;
        _canSkip = true;
	}

	/// <summary>
	/// Returns a yield instruction for a coroutine, or null. Disabling just forces the state off.
	/// Enabling needs an object tagged CollectableName + "_anchor"; without one nothing changes and
	/// null is returned.
	/// </summary>
	private object EnableFairy(UISpecialCollectable fairy, bool enabled)
	{
		if (fairy == null)
		{
		    return null;
		}
		
		if (!enabled)
		{
			fairy.ForceState(false);
		}
		else
		{
			GameObject anchor = UniqueTag.GetObject(fairy.CollectableName + "_anchor");
			if (anchor != null)
			{
				Vector3 offsetPrefab = new Vector3(0, 0.5f, -0.5f);
				// Spawned slightly above and in front of the anchor, scaled down, then tweened
				// onto it.
				GameObject collectPlay = Instantiate(BigFairyCollectPrefab, anchor.transform.position + offsetPrefab, Quaternion.identity);
				if (collectPlay != null)
				{
					collectPlay.transform.localScale = Vector3.one * BigFairyCollectPrefabScale;
					var tweenInst = GenericTween.MoveTo(collectPlay.transform, anchor.transform.position, BigFairyAnimationDuration);
					// Holds the motion for the first quarter, then eases in quadratically.
					// Example: progress 0.625 gives (0.375 / 0.75) = 0.5, squared 0.25; progress 1
					// gives 1.
					tweenInst.ProgressConverter = delegate(float progress) 
					{ 
						if (progress < .25f) {
							return 0f;
						}
						else {
							float time = (progress - .25f) / .75f;
							return time * time; 
						}
					};
				}

				fairy.ForceState(enabled);
                fairy.Bloop();

	            Melbetix.Unity.Audio.MelbetixAudio.PostEvent(BigFairyActivateSound);
				// The caller can yield this to wait for the fly-in to finish.
				return new WaitForSeconds(BigFairyAnimationDuration);
			}
		}
		return null;
	}
	
	private IEnumerator FixCamera()
	{
		// Wait a cycle to let the other script settle in order to reposition the camera
		yield return new WaitForEndOfFrame();
		// Polls once per frame until a CameraMotor exists; outside VR camera mode, the camera is
		// then moved back one unit on z.
		while (CameraMotor.Instance == null)
		{
			yield return new WaitForEndOfFrame();
		}

	    if (!GameConfiguration.InVrCameraMode())
	    {
	        CameraMotor.Instance.transform.position += new Vector3(0,0,-1);
	    }
	}


	// Use this for initialization
	IEnumerator Start()
	{
        // In demo mode, a SaveFile for the current profile is created and saved only once, guarded
        // by a flag kept in StaticData across scene loads.
        if (ConfigUtility.IsBoolSet("demo"))
        {
            var staticLoadData = StaticData.Get<UIScoreScreen.StaticLoadData>();
            if (!staticLoadData.AlreadyLoaded)
            {
                staticLoadData.AlreadyLoaded = true;
                var demoSaveFile = JSONPersistenceRecord.Create<SaveFile>(PersistentSettings.Instance.CurrentSaveProfile);
                demoSaveFile.SaveToFile();
            }
        }
        
		if (HighScore != null)
		{
			((Component) HighScore).gameObject.SetActive(false);
		}
		// Setting the instance here is what lets CanSkip read _canSkip.
		_instance = this;
		StartCoroutine(FixCamera());
	
        Game.EnsureSetup();
		yield return new WaitForSeconds(0.1f);
        // Book initialization calls OnEverythingReady when it finishes; with no BookUI it is
        // called directly.
        if (this.BookUI != null)
        {
            this.BookUI.InitializeAllLayers(this.OnEverythingReady);
        }
        else
        {
            this.OnEverythingReady();
        }
    }

	/// <summary>
	/// Bloops and flashes the closed book, opens the book, and waits until its animator reports the
	/// "Opened" tag. It then shows the open book, starts the tally and begins level loading.
	/// </summary>
	private IEnumerator BookActivateRoutine()
	{
		Melbetix.SuperLucky.Effects.ScaleTo scaleIn = ClosedBookToBloop.GetComponent<Melbetix.SuperLucky.Effects.ScaleTo>();
		if (scaleIn != null)
		{
			scaleIn.DoScale(true, false);
		}
		else
		{
			// Fallback when no ScaleTo is attached: a 0.15-second scale tween from ratio 1 to 2.
			ScaleTo.PlayTween(ClosedBookToBloop.transform, ClosedBookToBloop.transform.localScale, 1f, 2f, 0.15f, true, false, true);
		}

	    var flashColor = ClosedBookToBloop.GetComponent<FlashColorController>();
	    if (flashColor != null)
	    {
	        flashColor.FlashColor(FlashColorType.InstantOnSineOff);
	    }

	    this.BookUI.OpenBook();
		yield return new WaitForSeconds(0.35f);
		ClosedBookToBloop.SetActive(false);
	    while (this.BookUI.CheckAnimationTag("Opened") == false)
		{
			yield return null;
		}

	    yield return new WaitForSeconds(0.35f);
        this.OpenBook.SetActive(true);
        OnPageTurn();
	    this.BookUI.BeginLevelLoad();
	}

	/// <summary>
	/// Each call starts a new TallyUp coroutine.
	/// </summary>
	public void OnPageTurn()
	{
		if (this.HighScore != null)
		{
			this.HighScore.gameObject.SetActive(false);
		}
		
		StartCoroutine(TallyUp());
	}

	private bool _startedActivatingBook = false;
	private ScoreScreenData _scoreScreenData;
    private bool _everythingReady;
	/// <summary>
	/// Both branches start the tally. The sequence branch hides the closed book and fades the
	/// camera in over 0.35 seconds. The other branch opens the book instantly, begins level loading
	/// and fades in over 2 seconds.
	/// </summary>
	void OnEverythingReady()
	{
        _everythingReady = true;
        _scoreScreenData = StaticData.Get<ScoreScreenData>();
        if (_scoreScreenData.ShouldDoSequence)
        {
            this._startedActivatingBook = true;
            if (ClosedBookToBloop != null)
                ClosedBookToBloop.SetActive(false);
            ClosedBook.SetActive(false);
            this.OnPageTurn();
            CameraMotor.Instance.FadeIn(0.35f, 0.0f, true);
        }
        else
        {
            ClosedBook.SetActive(false);
            OpenBook.SetActive(true);
            if (ClosedBookToBloop != null)
                ClosedBookToBloop.SetActive(false);
            this._startedActivatingBook = true;
            if (ClosedBookToBloop != null)
                ClosedBookToBloop.SetActive(false);
            this.BookUI.InstantlyOpenBook(true);
            this.BookUI.BeginLevelLoad();
            this.OnPageTurn();
            CameraMotor.Instance.FadeIn(2.0f, 0.0f, true);
        }
    }

	/// <summary>
	/// Drops the save file reference from the shared results, so later readers of ScoreScreenData
	/// find no ActiveSaveFile after this screen is destroyed.
	/// </summary>
	void OnDestroy()
	{
		if (this._scoreScreenData != null)
			this._scoreScreenData.ActiveSaveFile = null;
	}

    /// <summary>
    /// Flag kept through StaticData so the demo save in Start runs only once.
    /// </summary>
    private class StaticLoadData
    {
        public bool AlreadyLoaded;
    }
}
