#region Using Directives

using System;
using System.Collections;
using System.Collections.Generic;

using Melbetix.Core.Pool;
using Melbetix.Events;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Audio;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Events;

using TMPro;

using UnityEngine;

#endregion

/// <summary>
/// Start stores the running component in the static _instance, so static callers such as
/// ToggleBookCamera reach whichever book started last.
/// </summary>
public class UIBook : Element {

	#region Constants

	/// <summary>
	/// Side length in pixels of the two page-copy render textures made in Start, which are 1024 by
	/// 1024 with a 24-bit depth buffer.
	/// </summary>
	public const int RenderTextureSize = 1024;
	/// <summary>
	/// Scene name that LoadHall hands to DoCustomLevelLoad; unlike DoLevelLoad, that path does not
	/// touch the save file.
	/// </summary>
	public const string LuckyHallLevel = "LuckyHall";

	#endregion

	#region Static Fields and Constructors

	/// <summary>
	/// Assigned in Start and not cleared in this class, so Instance is null until the first Start
	/// has run.
	/// </summary>
	private static UIBook _instance;
	/// <summary>
	/// Snapshot of LightmapSettings.lightmaps taken after every diorama preview is loaded, so a
	/// later visit to the book can restore the combined lightmap array without reloading the
	/// previews.
	/// </summary>
	private static LightmapData[] _lightmaps;

	/// <summary>
	/// Static so the loaded dioramas survive across scene loads; while it is null,
	/// InitializeAllLayersRoutine loads every preview, and once it is set the routine only restores
	/// the lightmaps.
	/// </summary>
	private static ObjectTracker _tracker;

	public static bool HACKLockInput = false;

	#endregion

	#region Static Properties

	public static UIBook Instance {
		get { return _instance; }
	}

	/// <summary>
	/// Gives false when no book exists, so callers can query it at any time without a null check.
	/// </summary>
	public static bool IsInstanceTurningOrDoingRoutine {
		get {
			if (_instance == null) {
				return false;
			}

			return _instance.TurningOrDoingRoutine;
		}
	}

	#endregion

	#region Instance Fields and Constructors

	/// <summary>
	/// Backing value for DisplayState; write through the property so OnDisplayStateChanged updates
	/// the visible content.
	/// </summary>
	[NonSerialized] private UIBook.ContentState _displayState;

	/// <summary>
	/// Index into the world map manager's level list of the page being shown; story pages and gates
	/// take up indices like playable levels do.
	/// </summary>
	[NonSerialized] private int _currentIndex;
	/// <summary>
	/// Compared with _currentIndex in Update; starting at -1 makes it differ from every valid
	/// index.
	/// </summary>
	[NonSerialized] private int _lastLoaded = -1;
	[NonSerialized] private string _lastLoadedLevel;

	[NonSerialized] private Renderer _rightArrowRenderer;
	[NonSerialized] private Renderer _leftArrowRenderer;
	[NonSerialized] private ScaleTo _rightArrowScaleTo;
	[NonSerialized] private ScaleTo _leftArrowScaleTo;

	[NonSerialized] private Transform _topLevelParent;
	/// <summary>
	/// Time of the last page turn, used to throttle repeats while the stick is held; it is reset to
	/// 0 on a digital press or when the stick returns near the centre, so the next turn is not
	/// delayed.
	/// </summary>
	[NonSerialized] private float _lastPageTurn;
	/// <summary>
	/// True from the start of a page turn until OnTurnComplete, for the whole DoUnlockSequence, and
	/// from PlayLevel onward; while set, TurningOrDoingRoutine is true and Update ignores page
	/// input.
	/// </summary>
	[NonSerialized] private bool _turning;
	[NonSerialized] private bool _doingLevelLoad;
	[NonSerialized] private bool _bookMarkVisible;
	/// <summary>
	/// Together with _loadLevelTime this schedules the diorama preview: Update acts only when the
	/// flag is set and Time.time has passed the stored time, then clears the flag.
	/// </summary>
	[NonSerialized] private bool _shouldLoadLevel;
	[NonSerialized] private float _loadLevelTime;
	[NonSerialized] private bool _loadingPreview;
	/// <summary>
	/// Set while the lock animation and unlock sequence run; it blocks input in Update, and
	/// DoUnlockSequence waits on it until OnLockComplete clears it.
	/// </summary>
	[NonSerialized] private bool _unlockingLevel;

	/// <summary>
	/// Set in NotifyPageTurn when the save has no progression record for the page; it selects the
	/// locked page art, LockedLevel content, and hides the play button and New label.
	/// </summary>
	[NonSerialized] private bool _levelIsVisuallyLocked;
	[NonSerialized] private bool _fadeLevelIsLocked;
	/// <summary>
	/// While true, Update returns at once; it is set during Start and while
	/// InitializeAllLayersRoutine loads the dioramas.
	/// </summary>
	[NonSerialized] private bool _initializingEverything;
	[NonSerialized] private bool _anyLevelLoaded;

	/// <summary>
	/// Wanted visibility of the trophy bookmark; Update applies it whenever the bookmark's actual
	/// visibility differs and the book is idle.
	/// </summary>
	[NonSerialized] private bool _showTrophyBookmark;

	[NonSerialized] private IWorldMapManager _worldMapManager;
	/// <summary>
	/// Snapshots of ContentTexture and LeftTexture taken with Graphics.Blit just before a turn, so
	/// the turning page keeps showing the old page while the live textures start rendering the new
	/// one.
	/// </summary>
	[NonSerialized] private RenderTexture _contentPageCopy;
	[NonSerialized] private RenderTexture _leftPageCopy;

	/// <summary>
	/// Built in Start from the scene's fog distances with FadeColor as colour and left disabled;
	/// InitializeAllLayersRoutine applies it after the dioramas are prepared.
	/// </summary>
	[NonSerialized] private ChangeFogSettingsOnEnable _defaultFogSettings;
	/// <summary>
	/// Kept so that starting a new fade or content fade marks the previous tween as cancelled
	/// instead of letting two tweens write the same value.
	/// </summary>
	[NonSerialized] private GenericTween.TweenInstance _activeFadeTween;
	[NonSerialized] private GenericTween.TweenInstance _activeContentTween;

	/// <summary>
	/// Found up the hierarchy in Start; its IsPlayingEvent makes TurningOrDoingRoutine report true
	/// while queued choreography is playing.
	/// </summary>
	[NonSerialized] private ChoreographyController _choreographyController;

	/// <summary>
	/// Effect name played at RightArrowAnimBloop by UnlockBloopRoutine after a new level is
	/// unlocked.
	/// </summary>
	public string UnlockNextLevelEffect = "UnlockedLevelArrowEffect";
	public float PageTurnDuration = 0.35f;

	/// <summary>
	/// Seconds that must pass between turns while the stick stays deflected; with 0.5, holding the
	/// stick turns at most two pages per second.
	/// </summary>
	public float MinDurationBetweenPageTurns = 0.5f;
	/// <summary>
	/// Seconds after a page turn finishes before the preview diorama is enabled; OnTurnComplete
	/// adds it to Time.time.
	/// </summary>
	public float LevelLoadDelay = 1f;
	public Color FadeColor = Color.black;
	public Color ArrowColor = Color.yellow;
	/// <summary>
	/// Seconds DoUnlockSequenceRoutine waits after firing the DoUnlockSequence trigger, which holds
	/// the choreography queue for that long.
	/// </summary>
	public float ModeButtonShowDuration = 1f;
	/// <summary>
	/// Name of the bool parameter set on both arrow spin animators.
	/// </summary>
	public string SpinAnimBoolName = "Spin";

	public Camera BookCamera;
	public Camera UICameraLeft;
	public Camera UICameraRight;
	public GameObject BookObject;
	public GameObject PageUIObject;

	public GameObject LeftTurningPage;
	public GameObject RightTurningPage;

	public Transform BookTargetAnchor;

	public GameObject LeftContent;
	public GameObject RightContent;
	public GameObject LockedLeftContent;

	public GameObject LeftStory;
	public GameObject RightStory;

	public GameObject PressAToSkipStory;
	/// <summary>
	/// Filled in order from the current story entry's StoryText by OnTurnComplete; story lines
	/// beyond this list's count are dropped, and null entries are skipped everywhere.
	/// </summary>
	public List<SelfWritingText> StoryTextList = new List<SelfWritingText>();

	public GameObject BookMark;
	public ScaleTo NewText;

	public Transform BookMarkRevealedAnchor;
	public Transform BookMarkHiddenAnchor;

	/// <summary>
	/// The four page materials are replaced in Start by per-book copies; turning swaps their
	/// _Background and _Texture slots, with Top and Bottom being the two faces of the page that
	/// flips.
	/// </summary>
	public Material LeftPage;
	public Material RightPage;
	public Material TopPage;
	public Material BottomPage;
	public Texture Blank;
	public Texture ContentBackground;
	public Texture SingleKeyBackground;
	public Texture AdvancedModeBackground;

	public UIPresentBookDisplay PresentDisplay;
	public GameObject RightArrow;
	public GameObject LeftArrow;
	public PulseColor RightArrowPulse;
	public GameObject RightArrowAnimBloop;
	public TextMeshPro ShimmerRequirementText;
	public TextMeshPro PageNumberText;
	public GameObject KeyRequirementObject;
	public GameObject CompleteRequirementObject;
	public Transform Root;
	public GameObject PlayButton;
	public GameObject ModeButton;
	/// <summary>
	/// Its Modes list sets the order of mode buttons through OrderModes.
	/// </summary>
	public LevelMeta ModeOrder;

	public Animator Animator;
	public Animator PageAnimator;
	public Animator LuckyAnimator;
	public Animator LockAnimator;
	public Animator GateLockAnimator;
	public Animator ModeButtonAnimator;
	public Animator LeftArrowSpinAnimator;
	public Animator RightArrowSpinAnimator;

	public UITrophyBookmarkController TrophyBookmark;

	public PlaySoundOnStart DefaultBookMusic;

	public Renderer ScorePageRenderer;
	public Renderer LeftPageArt;
	public Renderer RightPageArt;

	/// <summary>
	/// Live render textures for the right content page and the left page; PickRightPageTexture
	/// always returns ContentTexture.
	/// </summary>
	public RenderTexture ContentTexture;
	public RenderTexture LeftTexture;

	public GameObject EmptySceneEffect;
	public GameObject FadeHack;

	public Texture LockedLeftPageArt;
	public Texture LockedRightPageArt;

	public SelfWritingText LeftTitle;

	public TextMeshPro GateLockedText;
	public TextMeshPro GateUnlockedSubtitleText;
	public TextMeshPro GateUnlockedText;
	public TextMeshPro GateTitle;

	public UIGameModeButton ButtonPrefab;
	public UIList UIModeList;
	/// <summary>
	/// Pool of plain mode buttons, made in Start with CreateNewButton as factory and ReleaseButton
	/// as release action.
	/// </summary>
	private ObjectPool<UIGameModeButton> _modeButtons;

	#endregion

	#region Instance Properties

	/// <summary>
	/// The setter calls OnDisplayStateChanged even when the value is unchanged, so assigning the
	/// same state still resets the story text and title.
	/// </summary>
	public UIBook.ContentState DisplayState {
		get { return _displayState; }
		set {
			_displayState = value;
			OnDisplayStateChanged();
		}
	}

	public int CurrentIndex {
		get { return _currentIndex; }
	}

	/// <summary>
	/// True during a page turn, or while the choreography controller plays an event; false when
	/// neither applies or no controller was found.
	/// </summary>
	public bool TurningOrDoingRoutine {
		get {
			if (_turning) {
				return true;
			}
			if (_choreographyController) {
				return _choreographyController.IsPlayingEvent;
			}
			return false;
		}
	}

	public bool FadingPreview { get; private set; }

	/// <summary>
	/// Null entries are ignored, so an empty list counts as complete; a disabled text that has not
	/// finished counts as incomplete.
	/// </summary>
	private bool IsAllStoryTextComplete {
		get {
			for (int i = 0; i < StoryTextList.Count; i++) {
				var storyText = StoryTextList[i];
				if (storyText != null && !storyText.IsComplete) {
					return false;
				}
			}
			return true;
		}
	}

	/// <summary>
	/// Only enabled, unfinished texts count, so this is false in the gap after one line finishes
	/// and before the next is enabled.
	/// </summary>
	private bool IsAnyStoryTextPlaying {
		get {
			for (int i = 0; i < StoryTextList.Count; i++) {
				var storyText = StoryTextList[i];
				if (storyText != null && storyText.enabled && !storyText.IsComplete) {
					return true;
				}
			}
			return false;
		}
	}

	#endregion

	#region Other Fields

	private ContentState _activeState;

	/// <summary>
	/// Every button placed for the current page, pooled or freshly instantiated; ClearModeButtons
	/// returns or destroys each one.
	/// </summary>
	private List<UIGameModeButton> _activeModeButtons = new List<UIGameModeButton>();
	/// <summary>
	/// State-effect routines of buttons whose state changed without reaching Complete;
	/// DoButtonStateChanges runs them together and then empties the list.
	/// </summary>
	private List<Func<IEnumerator>> _buttonActions = new List<Func<IEnumerator>>();

	private bool _doingStoryTransition;
	private AbstractGoTween _activePressAToSkipStoryTween;

	/// <summary>
	/// Set when the active normal mode finishes a level for the first time on this page; it
	/// suppresses the ShowAll/ShowNormal trigger in CreateModeButtonsForLevel so the unlock
	/// sequence can play instead.
	/// </summary>
	private bool _activeModeJustNowCompleting;

	/// <summary>
	/// Scene chosen by PlayLevel and read by DoLevelLoad after its 1.5 second delay.
	/// </summary>
	private string _levelToLoad;

	#endregion

	#region Nested Types

	[Serializable]
	public class MaterialReplacementPair {

		public Material ToReplace;
		public Material Replacement;
	}

	/// <summary>
	/// Decides which of LeftContent, LockedLeftContent, the story texts and the story pages
	/// OnDisplayStateChanged turns on.
	/// </summary>
	public enum ContentState {
		None,
		Story,
		Level,
		LockedLevel
	}

	#endregion
	/// <summary>
	/// A reference type, so DoButtonStateChanges can poll the flag that TrackRoutine clears after
	/// the wrapped coroutine ends.
	/// </summary>
	private class TrackedRoutine {

		public bool Running;
	}

	/// <summary>
	/// Makes a copy of the material, stores it back through ref, and points every renderer found by
	/// FindObjectsOfType at the copy, so SetTexture calls on the page materials change the copy
	/// rather than the shared asset. A renderer using [LeftPage, Other] ends up with [copy, Other];
	/// sharedMaterials is written back only when an entry changed.
	/// </summary>
	private static void DupeMaterialReferences(ref Material mat) {
		var original = mat;
		mat = new Material(mat);

		foreach (var rend in FindObjectsOfType<Renderer>()) {
			var mats = rend.sharedMaterials;
			bool changed = false;
			for (int i = 0; i < mats.Length; i++) {
				if (mats[i] == original) {
					mats[i] = mat;
					changed = true;
				}
			}
			if (changed) {
				rend.sharedMaterials = mats;
			}
		}
	}

	/// <summary>
	/// Works in two passes. The first finds currentLevel by case-insensitive scene name and moves
	/// forward past entries with no scene or story entries, so in [Story, A, Story, B] finishing A
	/// picks B. The second unlocks every gate whose key requirement the save now meets. With no
	/// match, index stays -1; if the skip runs off the end, index equals count and nothing is
	/// unlocked in the first pass.
	/// </summary>
	public void UnlockNextLevel(string currentLevel) {
		var saveFile = StaticData.Get<ScoreScreenData>().ActiveSaveFile;

		if (saveFile == null) {
			DebugMelbetix.LogError("No save data!");
			return;
		}

		int count = _worldMapManager.GetLevelCount();

		int index = -1;
		for (int i = 0; i < count; i++) {
			var levelInfo = _worldMapManager.GetLevelInfoAt(i);
			if (string.Equals(currentLevel, levelInfo.Scene, StringComparison.OrdinalIgnoreCase)) {
				index = i + 1;
				while (index < count) {
					var nextLevelInfo = _worldMapManager.GetLevelInfoAt(index);

					if (string.IsNullOrEmpty(nextLevelInfo.Scene) || nextLevelInfo.IsStory) {
						index++;
						continue;
					}

					break;
				}
				break;
			}
		}

		if (index >= 0 && index < count) {
			var nextLevel = _worldMapManager.GetLevelInfoAt(index);
			var progress = saveFile.GetOrCreateLevelInfo(nextLevel.Scene);
			// Gates are left to the second pass, which unlocks them only by key count; a newly
			// unlocked level is also bookmarked so the bookmark arrow points at it.
			if (progress != null && !progress.Unlocked && !nextLevel.IsGate) {
				progress.Bookmarked = true;
				progress.Unlocked = true;
				saveFile.SaveToFile();
				// The bloop animation is queued on the choreography controller so it plays after
				// events already waiting there.
				ChoreographyController.AddLast(UnlockBloopRoutine, this);
			}
		}

		// Example: with 5 keys in total, a gate needing 5 is unlocked and bookmarked and a gate
		// needing 6 stays locked; the file is saved once when any gate changed.
		var anyGate = false;
		int keyCount = saveFile.CalculateTotalKeys();
		for (int i = 0; i < count; i++) {
			var nextLevel = _worldMapManager.GetLevelInfoAt(i);
			if (nextLevel.IsStory) {
				continue;
			}

			if (keyCount >= nextLevel.Keys) {
				var progress = saveFile.GetOrCreateLevelInfo(nextLevel.Scene);
				if (progress != null && nextLevel.IsGate && !progress.Unlocked) {
					progress.Bookmarked = true;
					progress.Unlocked = true;
					anyGate = true;
				}
			}
		}

		if (anyGate) {
			saveFile.SaveToFile();
		}
	}

	/// <summary>
	/// Waits half a second, forces the arrow's bloop visible, plays the unlock effect on it, keeps
	/// it forced for one second and then releases it; nothing happens if the object or its bloop
	/// component is missing.
	/// </summary>
	private IEnumerator UnlockBloopRoutine() {
		yield return new WaitForSeconds(0.5f);

		if (RightArrowAnimBloop != null) {
			var bloop = RightArrowAnimBloop.GetComponent<UIBloopOnSelect>();
			if (bloop != null) {
				bloop.ForceVisible = true;
				EffectUtil.PlayEffect(RightArrowAnimBloop.transform, UnlockNextLevelEffect, false, false);
				yield return new WaitForSeconds(1f);
				bloop.ForceVisible = false;
			}
		}
	}

	/// <summary>
	/// Does nothing when no book exists or it has no book camera.
	/// </summary>
	public static void ToggleBookCamera(bool state) {
		if (Instance == null || Instance.BookCamera == null) {
			return;
		}

		Instance.BookCamera.enabled = state;
	}

	/// <summary>
	/// Clears all three mode-button triggers so a trigger that is still pending cannot fire after a
	/// different one is set.
	/// </summary>
	public void ResetModeButtonTriggers() {
		if (ModeButtonAnimator == null) {
			return;
		}
		ModeButtonAnimator.ResetTrigger("DoUnlockSequence");
		ModeButtonAnimator.ResetTrigger("ShowNormal");
		ModeButtonAnimator.ResetTrigger("ShowAll");
	}

	/// <summary>
	/// Pool factory: returns an inactive button with CanBePooled set, so ClearModeButtons hands it
	/// back to the pool; returns null when the prefab is missing or lacks the component, and the
	/// stray object is destroyed in that case.
	/// </summary>
	private UIGameModeButton CreateNewButton() {
		if (ButtonPrefab == null) {
			return null;
		}

		var obj = Instantiate(ButtonPrefab.gameObject);
		if (obj == null) {
			return null;
		}

		obj.SetActive(false);
		var buttonComp = obj.GetComponent<UIGameModeButton>();
		if (buttonComp == null) {
			Destroy(obj);
			return null;
		}

		SetUpNewButton(buttonComp);
		buttonComp.CanBePooled = true;

		return buttonComp;
	}

	/// <summary>
	/// Gives the button its back-reference to the book and starts it at Invalid until AddModeButton
	/// assigns a real state.
	/// </summary>
	private void SetUpNewButton(UIGameModeButton newComp) {
		if (newComp == null) {
			return;
		}

		newComp.Book = this;
		newComp.ModeState = UIGameModeButton.State.Invalid;
	}

	/// <summary>
	/// Pool release action; the button object is only deactivated and stays parented where it was.
	/// </summary>
	private void ReleaseButton(UIGameModeButton button) {
		if (button == null) {
			return;
		}

		button.gameObject.SetActive(false);
	}

	/// <summary>
	/// Queued before the mode buttons are built to hold the choreography queue for one second.
	/// </summary>
	private IEnumerator ShortWaitRoutine() {
		yield return new WaitForSeconds(1f);
	}

	/// <summary>
	/// Builds one mode button for the page. Nothing is added for an empty mode or level name, a
	/// missing list, a mode with no controller, or a mode its controller rejects for the level's
	/// metadata. The button's starting and target states are then derived from the level's
	/// progression, and state changes are either collected in _buttonActions or queued on the
	/// choreography controller.
	/// </summary>
	private void AddModeButton(string mode, string levelName) {
		if (string.IsNullOrEmpty(mode)) {
			return;
		}
		if (string.IsNullOrEmpty(levelName)) {
			return;
		}
		if (UIModeList == null) {
			return;
		}
		var modeController = Game.Instance.GetMode(mode);
		if (modeController == null) {
			DebugMelbetix.LogError("No mode controller for " + mode);
			return;
		}

		var levelMeta = _worldMapManager.LoadLevelMetaData(levelName);
		if (!modeController.IsModeValidForLevel(levelMeta)) {
			DebugMelbetix.LogErrorFormat("Level {0} wants mode {1} ({2}), but mode {1} is not valid for it.", levelName, modeController.ID, modeController.GetType());
			return;
		}

		UIGameModeButton button = null;

		// Modes with custom content get a fresh instance outside the pool; CanBePooled is not set
		// on it, so ClearModeButtons destroys it instead of pooling it.
		if (modeController.ButtonContentPrefab != null || modeController.LockedButtonContentPrefab != null || modeController.ButtonProgressPrefab != null) {
			var newObj = Instantiate(ButtonPrefab.gameObject);
			if (newObj != null) {
				button = newObj.GetComponent<UIGameModeButton>();
				if (button == null) {
					Destroy(newObj);
				} else {
					SetUpNewButton(button);
					button.ContentPrefab = modeController.ButtonContentPrefab;
					button.LockedContentPrefab = modeController.LockedButtonContentPrefab;
					button.ProgressPrefab = modeController.ButtonProgressPrefab;
					button.EnsureContentObject();
				}
			}
		}

		// Plain modes, and custom ones whose instance failed, fall back to the pool.
		if (button == null) {
			button = _modeButtons.GetObject();
		}

		if (button == null) {
			DebugMelbetix.LogError("Failed to make mode button!");
			return;
		}

		button.EnsureContentObject();

		_activeModeButtons.Add(button);

		var levelProgression = StaticData.Get<ScoreScreenData>().LevelToShow;

		// Exceptions from a mode's page hooks are logged and swallowed so one faulty mode does not
		// stop the button from being placed.
		try {
			modeController.OnPageLoaded(levelProgression, button.gameObject);
		}
		catch (Exception e) {
			DebugMelbetix.LogException(e);
		}

		// For mode "normal" the anchor tag is "normal_anchor"; without a tagged anchor the button
		// is parented under the mode list.
		string anchorTag = mode + "_anchor";
		Transform anchor = UniqueTag.GetTransform(anchorTag);

		button.transform.SetParent(anchor != null ? anchor : UIModeList.transform, false);
		button.ModeID = mode;
		button.UnlockedText = modeController.InfoText;
		button.LockedText = modeController.LockedText;

		// beginState is where the button ends up and nextState is what it shows first. Complete
		// but not yet marked: shows Unlocked, moves to Complete. Complete and marked: Complete to
		// Complete. Not complete and never unlocked: Locked to Unlocked. Not complete but unlocked
		// before: Unlocked to Unlocked. The Was flags are written at once, so each transition
		// plays a single time.
		var beginState = UIGameModeButton.State.Locked;
		var nextState = UIGameModeButton.State.Invalid;

		var isCurrent = Game.ActiveMode != null && button.ModeID == Game.ActiveMode.ID;

		if (isCurrent) {
			_activeModeJustNowCompleting = false;
		}

		if (modeController.IsComplete(levelProgression)) {
			if (!modeController.WasComplete(levelProgression)) {
				if (isCurrent && Game.ActiveMode is NormalModeController) {
					_activeModeJustNowCompleting = true;
				}

				nextState = UIGameModeButton.State.Unlocked;

				modeController.MarkAsWasComplete(levelProgression);
			}

			// The key is collected every time the mode counts as complete and reports ready, not
			// only on the first completion.
			if (modeController.IsReadyForKey(levelProgression, _worldMapManager.LoadLevelMetaData(StaticData.Get<ScoreScreenData>().LevelName))) {
				levelProgression.CollectItem(modeController.KeyID);
			}

			beginState = UIGameModeButton.State.Complete;
		}
		else {
			if (!modeController.WasUnlocked(levelProgression)) {
				nextState = UIGameModeButton.State.Locked;

				modeController.MarkAsWasUnlocked(levelProgression);
			}

			beginState = UIGameModeButton.State.Unlocked;
		}

		if (nextState == UIGameModeButton.State.Invalid) {
			nextState = beginState;
		}

		button.ModeState = nextState;
		button.NextState = beginState;

		button.SendEvent(new UISelectEvent(button.gameObject, false));

		button.gameObject.SetActive(true);

		// Buttons are appended in call order, so after OrderModes the list order follows the
		// sorted modes.
		UIModeList.ListObjects.Add(button.gameObject);

		try {
			modeController.AfterPageLoaded(levelProgression, button.gameObject);
		}
		catch (Exception e) {
			DebugMelbetix.LogException(e);
		}

		// A move into Complete is queued on the choreography controller, and completing normal
		// mode on a level whose metadata lists more than one mode also queues the mode-list unlock
		// animation. Other changes run in parallel later through DoButtonStateChanges, and the new
		// Was flags are saved immediately.
		bool shouldDoUnlockSequence = false;
		if (nextState != beginState) {
			if (beginState != UIGameModeButton.State.Complete) {
				_buttonActions.Add(button.DoStateEffectRoutine);
				StaticData.Get<ScoreScreenData>().ActiveSaveFile.SaveToFile();
			}
			else {
				ChoreographyController.AddLast(button.DoStateEffectRoutine, this);

				if (levelMeta != null && levelMeta.Modes.Count > 1 && modeController is NormalModeController) {
					shouldDoUnlockSequence = true;
				}
			}
		}

		var scoreScreenData = StaticData.Get<ScoreScreenData>();
		// On a return from play with a sequence pending, the button for the mode just played
		// becomes selected, as it is the last one added, and that mode starts its own
		// choreography.
		if (scoreScreenData.ShouldDoSequence && Game.ActiveMode != null && Game.ActiveMode.ID == button.ModeID) {
			UIModeList.SelectionIndex = UIModeList.ListObjects.Count - 1;
			Game.ActiveMode.ChoreographyReady(levelProgression, button.gameObject);
		}

		if (shouldDoUnlockSequence) {
			ChoreographyController.AddLast(DoUnlockSequenceRoutine, this);
		}
	}

	/// <summary>
	/// Fires the unlock trigger and holds the choreography queue for ModeButtonShowDuration; with
	/// no animator it ends at once.
	/// </summary>
	private IEnumerator DoUnlockSequenceRoutine() {
		if (ModeButtonAnimator != null) {
			ModeButtonAnimator.SetTrigger("DoUnlockSequence");
			yield return new WaitForSeconds(ModeButtonShowDuration);
		}
	}

	/// <summary>
	/// Sets the flag, runs the wrapped coroutine to its end, then clears the flag so
	/// DoButtonStateChanges can see it finished.
	/// </summary>
	private IEnumerator TrackRoutine(TrackedRoutine routine, Func<IEnumerator> func) {
		routine.Running = true;
		yield return StartCoroutine(func());
		routine.Running = false;
	}

	/// <summary>
	/// Starts every collected button routine at once, then polls each frame until none reports
	/// Running and clears the list. At least one frame passes even when every routine finished
	/// immediately.
	/// </summary>
	private IEnumerator DoButtonStateChanges() {
		var startedRoutines = new List<TrackedRoutine>();
		int count = _buttonActions.Count;
		for (int i = 0; i < count; i++) {
			try {
				var trackedRoutine = new TrackedRoutine();
				startedRoutines.Add(trackedRoutine);

				StartCoroutine(TrackRoutine(trackedRoutine, _buttonActions[i]));
			}
			catch (Exception e) {
				Debug.LogException(e);
			}
		}

		bool anyStillGoing = true;
		while (anyStillGoing) {
			anyStillGoing = false;
			count = startedRoutines.Count;
			for (int i = 0; i < count; i++) {
				if (startedRoutines[i].Running) {
					anyStillGoing = true;
					break;
				}
			}
			yield return null;
		}
		_buttonActions.Clear();
	}

	/// <summary>
	/// Pooled buttons go back to the pool and custom ones are destroyed; nulls are skipped. The
	/// list's object list is emptied first so no destroyed button stays selectable.
	/// </summary>
	private void ClearModeButtons() {
		if (UIModeList != null) {
			UIModeList.ListObjects.Clear();
		}

		int count = _activeModeButtons.Count;
		for (int i = 0; i < count; i++) {
			var button = _activeModeButtons[i];
			if (button == null) {
				continue;
			}

			if (button.CanBePooled) {
				_modeButtons.ReleaseObject(button);
			}
			else {
				Destroy(button.gameObject);
			}
		}
		_activeModeButtons.Clear();
	}

	/// <summary>
	/// Sorts by position in ordering.Modes; names missing from it get -1 and sort first. With
	/// ordering [normal, speed], [speed, normal, extra] becomes [extra, normal, speed]. IndexOf
	/// here is case-sensitive, unlike the duplicate check in CreateModeButtonsForLevel.
	/// </summary>
	private void OrderModes(List<string> modes, LevelMeta ordering) {
		if (ordering != null) {
			modes.Sort((a, b) => ordering.Modes.IndexOf(a).CompareTo(ordering.Modes.IndexOf(b)));
		}
	}

	/// <summary>
	/// Rebuilds all mode buttons for a level. Names beginning with "gate" in any case, and empty
	/// names, end after clearing, so gate pages have no buttons. The candidate list starts with
	/// "normal" and appends the metadata modes, skipping empty names and case-insensitive
	/// duplicates.
	/// </summary>
	private void CreateModeButtonsForLevel(string levelName) {
		ClearModeButtons();

		if (string.IsNullOrEmpty(levelName) || levelName.StartsWith("gate", StringComparison.OrdinalIgnoreCase)) {
			return;
		}

		if (UIModeList == null) {
			return;
		}

		var scoreScreenData = StaticData.Get<ScoreScreenData>();

		var choreo = HelperFunctions.FindComponentUpwards<ChoreographyController>(this);

		var modes = new List<string>();
		// With metadata modes [Normal, time, time] the list becomes [normal, time].
		modes.Add("normal");

		var meta = _worldMapManager.LoadLevelMetaData(levelName);
		if (meta != null) {
			for (int i = 0; i < meta.Modes.Count; i++) {
				var newMode = meta.Modes[i];

				if (string.IsNullOrEmpty(newMode)) {
					continue;
				}
				if (modes.Find(currentMode => string.Equals(currentMode, newMode, StringComparison.OrdinalIgnoreCase)) != null) {
					continue;
				}
				modes.Add(newMode);
			}
		}
		else {
			DebugMelbetix.LogError("No level meta!");
		}

		// The one-second wait is queued before any button choreography so those effects play after
		// it.
		ChoreographyController.AddLast(ShortWaitRoutine, this);

		UIModeList.SelectionIndex = 0;

		OrderModes(modes, ModeOrder);

		_buttonActions.Clear();
		// Index of the mode whose controller is the active mode; the last match wins and it stays
		// 0 when there is none.
		int focusOnMode = 0;
		int count = modes.Count;
		for (int i = 0; i < count; i++) {
			AddModeButton(modes[i], levelName);
			if (Game.Instance.GetMode(modes[i]) == Game.ActiveMode) {
				focusOnMode = i;
			}
		}

		if (_buttonActions.Count > 0) {
			ChoreographyController.AddLast(DoButtonStateChanges, this);
		}

		// Picks ShowAll when the level has collected "all_modes" or the allTheKeys config bool is
		// set, otherwise ShowNormal; levels without metadata or modes always get ShowNormal.
		if (choreo != null && ModeButtonAnimator != null && !_activeModeJustNowCompleting) {
			if (meta != null && meta.Modes.Count > 0 && scoreScreenData != null && scoreScreenData.LevelToShow != null) {
				if (scoreScreenData.LevelToShow.HasCollectedItem("all_modes") || ConfigUtility.IsBoolSet("allTheKeys")) {
					StartCoroutine(SlightlyDelayedTriggerSetting("ShowAll"));
				}
				else {
					StartCoroutine(SlightlyDelayedTriggerSetting("ShowNormal"));
				}
			}
			else {
				StartCoroutine(SlightlyDelayedTriggerSetting("ShowNormal"));
			}
		}

		UIModeList.ResetLastSelected();
		UIModeList.SetSelection(focusOnMode);

		// The highlight is refreshed 0.01 seconds later, after the new selection has been applied.
		HelperFunctions.DelayAction(this, UIModeList.RefreshHighlight, 0.01f);

		if (scoreScreenData.ShouldDoSequence && scoreScreenData.ActiveSaveFile != null) {
			scoreScreenData.ActiveSaveFile.SaveToFile();
		}
	}

	/// <summary>
	/// ResetModeButtonTriggers clears all three triggers before the chosen one is set, so only the
	/// newest request stays pending.
	/// </summary>
	private IEnumerator SlightlyDelayedTriggerSetting(string trigger) {
		// This makes sure we don't turn this the trigger back off
		yield return new WaitForSeconds(0.01f);
		ResetModeButtonTriggers();
		ModeButtonAnimator.SetTrigger(trigger);
	}

	/// <summary>
	/// One press does one step: it finishes the first enabled, unfinished text; if none is running,
	/// it enables the next unfinished one. With three texts where the first is done and the second
	/// is writing, a press finishes the second, and the next press starts the third.
	/// </summary>
	private void SkipText() {
		bool skipped = false;
		int count = StoryTextList.Count;
		for (int i = 0; i < count; i++) {
			var storyText = StoryTextList[i];
			if (storyText != null && !storyText.IsComplete && storyText.enabled) {
				storyText.Skip();
				skipped = true;
				break;
			}
		}

		if (!skipped) {
			for (int i = 0; i < count; i++) {
				var storyText = StoryTextList[i];
				if (storyText != null && !storyText.IsComplete && !storyText.enabled) {
					storyText.enabled = true;
					break;
				}
			}
		}
	}

	/// <summary>
	/// Applies the display state: Level shows LeftContent, the title and the left story page;
	/// LockedLevel shows the locked content and resets the lock animator; Story shows the story
	/// texts and both story pages. Every story text is disabled and emptied, so OnTurnComplete has
	/// to fill them after setting the state.
	/// </summary>
	private void OnDisplayStateChanged() {
		if (LeftContent != null) {
			LeftContent.SetActive(DisplayState == ContentState.Level);
		}

		if (LockedLeftContent != null) {
			LockedLeftContent.SetActive(DisplayState == ContentState.LockedLevel);
			if (LockedLeftContent.activeInHierarchy && LockAnimator != null) {
				LockAnimator.gameObject.SetActive(true);
				LockAnimator.ResetTrigger("Action");
				LockAnimator.SetTrigger("Reset");
			}
		}

		if (PressAToSkipStory != null) {
			PressAToSkipStory.gameObject.SetActive(false);
		}

		if (LeftTitle != null) {
			LeftTitle.gameObject.SetActive(DisplayState == ContentState.Level);
			LeftTitle.enabled = false;
			LeftTitle.FullText = string.Empty;
		}

		int count = StoryTextList.Count;
		for (int i = 0; i < count; i++) {
			var storyText = StoryTextList[i];
			if (storyText == null) {
				continue;
			}

			storyText.enabled = false;
			storyText.FullText = string.Empty;
			LeftTitle.AudioEventOnStart = string.Empty;
			storyText.gameObject.SetActive(DisplayState == ContentState.Story);
		}

		if (LeftStory != null) {
			LeftStory.SetActive(DisplayState == ContentState.Story || DisplayState == ContentState.Level);
		}
		if (RightStory != null) {
			RightStory.SetActive(DisplayState == ContentState.Story);
		}
	}

	/// <summary>
	/// Hides both story pages and renders each UI camera once by hand, so their output is current
	/// before a turn copies the page textures.
	/// </summary>
	private void TurnOffStoryAndRenderCameras() {
		if (LeftStory != null) {
			LeftStory.SetActive(false);
		}
		if (RightStory != null) {
			RightStory.SetActive(false);
		}

		if (UICameraLeft != null) {
			UICameraLeft.Render();
		}

		if (UICameraRight != null) {
			UICameraRight.Render();
		}
	}

	/// <summary>
	/// Drives the right arrow's pulse and spin as the bookmark signal; turning it on restarts the
	/// pulse from time 0, and turning it off lets SetArrowColors restore the arrow's normal colour.
	/// </summary>
	private void ToggleBookmark(bool state) {
		RightArrowPulse.enabled = state;

		if (RightArrowSpinAnimator != null) {
			RightArrowSpinAnimator.SetBool(SpinAnimBoolName, state);
		}

		if (state) {
			RightArrowPulse.CurrentTime = 0f;
		}
		else {
			SetArrowColors();
		}
	}

	/// <summary>
	/// Animated opening: the book moves and rotates onto BookTargetAnchor over one second while the
	/// page plays SlowOpen. InitialBookOpenRoutine runs through StaticCoroutine rather than this
	/// component's coroutine runner. A missing anchor falls back to Root.
	/// </summary>
	public void OpenBook() {
		Animator.SetTrigger("Open");

		if (BookTargetAnchor == null) {
			BookTargetAnchor = Root;
		}

		GenericTween.MoveTo(Animator.transform, BookTargetAnchor.position, 1f, true);
		GenericTween.RotateTo(Animator.transform, BookTargetAnchor.rotation, 1f, true);

		PageAnimator.gameObject.SetActive(true);
		PageAnimator.SetTrigger("SlowOpen");

		MelbetixAudio.PostEvent("BookOpen");

		StaticCoroutine.Do(InitialBookOpenRoutine());
	}

	/// <summary>
	/// Checked in order: visually locked art, then the story entry's own right art, then the
	/// single-key background, then the advanced-mode background, then the default content
	/// background.
	/// </summary>
	private Texture PickRightPageBackground(LevelInfo levelInfo) {
		if (_levelIsVisuallyLocked) {
			return LockedRightPageArt;
		}

		if (levelInfo.IsStory) {
			return levelInfo.ArtAssetRight;
		}

		if (levelInfo.HasSingleKey) {
			return SingleKeyBackground;
		}

		var isAdvanced = GameModeInfo.Instance.CurrentMode == GameMode.Advanced;
		if (isAdvanced) {
			return AdvancedModeBackground;
		}

		return ContentBackground;
	}

	/// <summary>
	/// Returns ContentTexture for every kind of page.
	/// </summary>
	private Texture PickRightPageTexture(LevelInfo levelInfo) {
		return ContentTexture;
	}

	/// <summary>
	/// A gate shows a blank left page while its progression is still locked or still bookmarked,
	/// that is before its unlock plays; reads LevelToShow, so the progression for this page has to
	/// be loaded first.
	/// </summary>
	private Texture PickLeftPageBackground(LevelInfo currentLevel) {
		if (currentLevel.IsGate) {
			var levelProgression = StaticData.Get<ScoreScreenData>().LevelToShow;
			if (levelProgression != null) {
				if (!levelProgression.Unlocked || levelProgression.Bookmarked) {
					return Blank;
				}
			}
		}

		return currentLevel.ArtAsset;
	}

	/// <summary>
	/// Snaps the book open at the anchor with no tweens and sets the current page's textures. With
	/// notify it finishes the page as a turn would, refreshing without resetting the active mode;
	/// without it, it hides the gate texts and refreshes the trophy bookmark unless a sequence is
	/// pending.
	/// </summary>
	public void InstantlyOpenBook(bool notify = false) {
		Animator.SetTrigger("InstantOpen");

		if (BookTargetAnchor == null) {
			BookTargetAnchor = Root;
		}

		Animator.transform.position = BookTargetAnchor.transform.position;
		Animator.transform.rotation = BookTargetAnchor.transform.rotation;

		// Set textures to current index
		var currentLevel = _worldMapManager.GetLevelInfoAt(_currentIndex);

		LeftPage.SetTexture("_Background", PickLeftPageBackground(currentLevel));
		LeftPage.SetTexture("_Texture", LeftTexture);

		RightPage.SetTexture("_Background", PickRightPageBackground(currentLevel));
		RightPage.SetTexture("_Texture", PickRightPageTexture(currentLevel));

		if (notify) {
			OnTurnComplete();
			NotifyPageTurn(false);
		}
		else {
			if (GateLockedText != null) {
				GateLockedText.gameObject.SetActive(false);
			}

			if (GateTitle != null) {
				GateTitle.gameObject.SetActive(false);
			}

			if (GateUnlockedSubtitleText != null) {
				GateUnlockedSubtitleText.gameObject.SetActive(false);
			}

			if (GateUnlockedText != null) {
				GateUnlockedText.gameObject.SetActive(false);
			}

			var scoreScreenData = StaticData.Get<ScoreScreenData>();
			if (TrophyBookmark != null && !scoreScreenData.ShouldDoSequence) {
				CalculateTrophyStatus();
			}
		}
	}

	/// <summary>
	/// Lerps the alpha of white over duration on the score page and both art renderers; start 1,
	/// end 0, duration 0.5 gives alpha 0.5 after a quarter second. Reading .material gives each
	/// renderer its own material instance.
	/// </summary>
	public void FadeContent(float start, float end, float duration) {
		if (ScorePageRenderer == null) {
			return;
		}

		var contentColor = Color.white;
		if (_activeContentTween != null) {
			_activeContentTween.IsCanceled = true;
		}

		_activeContentTween = GenericTween.Create(this, ratio => {
			contentColor.a = Mathf.Lerp(start, end, ratio);
			ScorePageRenderer.material.color = contentColor;
			LeftPageArt.material.color = contentColor;
			RightPageArt.material.color = contentColor;
		}, duration);
	}

	/// <summary>
	/// Checks the tag of the book animator's current state on layer 0.
	/// </summary>
	public bool CheckAnimationTag(string toCompare) {
		return Animator.GetCurrentAnimatorStateInfo(0).IsTag(toCompare);
	}

	/// <summary>
	/// Schedules the preview for the current time, so Update acts on the next idle frame.
	/// </summary>
	public void BeginLevelLoad() {
		_loadLevelTime = Time.time;
		_shouldLoadLevel = true;
	}

	/// <summary>
	/// start greater than end asks the camera to fade in, otherwise to fade out, while the global
	/// material fade lerps between the two values. FadingPreview stays false during story
	/// transitions, and it is cleared on completion only when end is 0 or below.
	/// </summary>
	private void FadePreview(float start, float end, float duration) {
		FadingPreview = !_doingStoryTransition;

		if (start > end) {
			CameraMotor.Instance.FadeIn(duration, 0f, true);
		}
		else {
			CameraMotor.Instance.FadeOut(duration, 0f, true);
		}

		if (_activeFadeTween != null) {
			_activeFadeTween.IsCanceled = true;
		}

		_activeFadeTween = GenericTween.Create(this, ratio => {
			MaterialFade.SetGlobalFade(FadeColor, Mathf.Lerp(start, end, ratio));
		}, duration);

		if (end <= 0f) {
			_activeFadeTween.OnComplete = () => {
				FadingPreview = false;
			};
		}
	}

	/// <summary>
	/// Handler registered in Start. The bookmark is wanted only when normal mode is selected and
	/// the level has presents; it is applied at once only when the book is idle and no sequence is
	/// pending, otherwise Update applies _showTrophyBookmark later.
	/// </summary>
	private void OnNormalButtonSelected(UINormalModeContent.NormalButtonSelectedEvent e) {
		_showTrophyBookmark = e.Selected && TrophyBookmark.CheckIfLevelHasAnyPresents();
		if (TrophyBookmark != null) {
			TrophyBookmark.SetCollected(TrophyBookmark.CheckIsCollected(), false);

			if (!TurningOrDoingRoutine && !StaticData.Get<ScoreScreenData>().ShouldDoSequence) {
				TrophyBookmark.SetVisible(_showTrophyBookmark);
			}
		}
	}

	/// <summary>
	/// Finishes a turn: hides the turning page, schedules the preview after LevelLoadDelay, sets
	/// the display state, fills story text for story pages, sets the final page textures, and shows
	/// the New label and trophy bookmark.
	/// </summary>
	private void OnTurnComplete() {
		PageAnimator.gameObject.SetActive(false);

		_turning = false;
		_shouldLoadLevel = true;
		_loadLevelTime = Time.time + LevelLoadDelay;
		var levelInfo = _worldMapManager.GetLevelInfoAt(_currentIndex);
		if (levelInfo.IsStory) {
			DisplayState = ContentState.Story;
			int count = levelInfo.StoryText.Count;
			for (int i = 0; i < count; i++) {
				if (i >= StoryTextList.Count) {
					break;
				}

				var storyText = StoryTextList[i];
				storyText.FullText = levelInfo.StoryText[i];
				storyText.SharedTriggerOnStart = "story_" + _currentIndex + "_" + i;
				storyText.enabled = i == 0;

				var overallTextIndex = _currentIndex * 4 + i;
				var mywordsAudio = '!';

				switch (overallTextIndex) {
					case 0:
						mywordsAudio = 'A';
						break;
					case 1:
						mywordsAudio = 'B';
						break;
					case 2:
						mywordsAudio = 'C';
						break;
					case 3:
						mywordsAudio = 'D';
						break;
					case 4:
						mywordsAudio = 'E';
						break;
					case 5:
						mywordsAudio = 'F';
						break;
					case 6:
						mywordsAudio = 'G';
						break;
					case 7:
						mywordsAudio = 'H';
						break;
				}

				if (mywordsAudio != '!') {
					storyText.AudioEventOnStart = "Story_Intro_" + mywordsAudio;
				}
				else {
					storyText.AudioEventOnStart = string.Empty;
				}
			}
		}
		else if (_levelIsVisuallyLocked) {
			DisplayState = ContentState.LockedLevel;
		}
		else {
			DisplayState = ContentState.Level;
			if (LeftTitle != null) {
				LeftTitle.gameObject.SetActive(false);
			}
		}

		// Final textures are set after the turn so both pages show the live render textures and
		// the new page's backgrounds instead of the snapshots.
		LeftPage.SetTexture("_Texture", LeftTexture);
		RightPage.SetTexture("_Texture", PickRightPageTexture(levelInfo));

		LeftPage.SetTexture("_Background", PickLeftPageBackground(levelInfo));
		RightPage.SetTexture("_Background", PickRightPageBackground(levelInfo));

		var scoreScreenData = StaticData.Get<ScoreScreenData>();

		if (scoreScreenData.LevelToShow != null && scoreScreenData.LevelToShow.New && !_levelIsVisuallyLocked) {
			NewText.gameObject.SetActive(true);
			NewText.DoScale(true, false);
		}
		else {
			NewText.gameObject.SetActive(false);
		}

		if (TrophyBookmark != null) {
			if (!scoreScreenData.ShouldDoSequence && !levelInfo.IsGate && !_levelIsVisuallyLocked) {
				CalculateTrophyStatus();
			}
			else {
				_showTrophyBookmark = false;
				TrophyBookmark.SetVisible(false);
				TrophyBookmark.SetCollected(false);
			}
		}
	}

	/// <summary>
	/// After the existing swap, it waits until the page animator reaches a state tagged Turned,
	/// restores the left background, and runs OnTurnComplete; resetting _loadLevelTime to now means
	/// the first opening does not wait LevelLoadDelay for the preview.
	/// </summary>
	private IEnumerator InitialBookOpenRoutine() {
		// Swap the textures to the forward-facing ones, render, then swap back to the right ones when we stop to save textures
		var leftBackground = LeftPage.GetTexture("_Background");
		BottomPage.SetTexture("_Background", LeftPage.GetTexture("_Background"));
		LeftPage.SetTexture("_Background", Blank);

		var currentLevel = _worldMapManager.GetLevelInfoAt(_currentIndex);

		LeftPage.SetTexture("_Texture", LeftTexture);
		TopPage.SetTexture("_Texture", Blank);
		TopPage.SetTexture("_Background", Blank);
		RightPage.SetTexture("_Texture", PickRightPageTexture(currentLevel));

		// Polls every frame; if the page animator never reaches a Turned state, the routine keeps
		// waiting.
		while (!PageAnimator.GetCurrentAnimatorStateInfo(0).IsTag("Turned")) {
			yield return null;
		}

		LeftPage.SetTexture("_Background", leftBackground);
		PageAnimator.gameObject.SetActive(false);

		OnTurnComplete();
		_loadLevelTime = Time.time;
	}

	/// <summary>
	/// The display state is set before the animation so the new content is in place while the page
	/// flips, and OnTurnComplete runs only once the animator reports Turned.
	/// </summary>
	private IEnumerator PageTurnRoutine(string pageTrigger) {
		var currentLevel = _worldMapManager.GetLevelInfoAt(_currentIndex);

		if (currentLevel.IsStory) {
			DisplayState = ContentState.Story;
		}
		else if (_levelIsVisuallyLocked) {
			DisplayState = ContentState.LockedLevel;
		}
		else {
			DisplayState = ContentState.Level;
		}

		PageAnimator.gameObject.SetActive(true);
		PageAnimator.SetTrigger(pageTrigger);

		NewText.gameObject.SetActive(false);

		// Gives the animator time to act on the trigger before polling; polling at once could
		// still see the Turned state left by the previous turn.
		yield return new WaitForSeconds(0.1f);

		while (!PageAnimator.GetCurrentAnimatorStateInfo(0).IsTag("Turned")) {
			yield return null;
		}

		OnTurnComplete();
	}

	/// <summary>
	/// On page 0 there is no earlier page, so the book loads the current region's hub level, or the
	/// world map when there is no hub, and returns false. Otherwise it snapshots both live
	/// textures, arranges the flipping page so its top shows the incoming content and its bottom
	/// the old left page, refreshes data with NotifyPageTurn, and starts the turn animation. Story
	/// pages get blank textures in every slot.
	/// </summary>
	public bool TurnLeft() {
		if (_currentIndex > 0) {
			TurnOffStoryAndRenderCameras();
			_currentIndex--;

			_turning = true;
			_shouldLoadLevel = false;

			_leftArrowScaleTo.DoScale(true, false);

			var nextLevel = _worldMapManager.GetLevelInfoAt(_currentIndex);

			// Snapshot taken before NotifyPageTurn changes what ContentTexture renders, so the
			// right page can keep the old content during the flip.
			Graphics.Blit(ContentTexture, _contentPageCopy);
			RightPage.SetTexture("_Texture", nextLevel.IsStory ? Blank : _contentPageCopy);
			TopPage.SetTexture("_Texture", nextLevel.IsStory ? Blank : PickRightPageTexture(nextLevel));
			BottomPage.SetTexture("_Background", LeftPage.GetTexture("_Background"));

			Graphics.Blit(LeftTexture, _leftPageCopy);
			LeftPage.SetTexture("_Texture", nextLevel.IsStory ? Blank : LeftTexture);
			BottomPage.SetTexture("_Texture", nextLevel.IsStory ? Blank : _leftPageCopy);

			// The right page's old background is kept to be passed to the right page again after
			// NotifyPageTurn has set new backgrounds.
			var topBackground = RightPage.GetTexture("_Background");

			NotifyPageTurn();

			// this is where we do the swap, so it has time to update
			TopPage.SetTexture("_Background", PickRightPageBackground(nextLevel));
			RightPage.SetTexture("_Background", topBackground);

			if (LeftStory != null) {
				LeftStory.gameObject.SetActive(false);
			}

			if (RightStory != null) {
				RightStory.gameObject.SetActive(false);
			}

			// start things moving before the data
			StartCoroutine(PageTurnRoutine("TurnLeft"));
			MelbetixAudio.PostEvent("PageTurn_Back");

			return true;
		}

		// Falls back to the world map when the region has no hub level.
		var hub = _worldMapManager.GetCurrentRegionHubLevelInfo();
		if (hub != null) {
			_worldMapManager.LoadLevel(hub.Scene, LoadMapRequestOrigin.RegionMap);
		}
		else {
			_worldMapManager.LoadWorldMapLevel(LoadMapRequestOrigin.RegionMap);
		}

		return false;
	}

	private void LoadIntroScene() {
		Game.Instance.SetActiveMode((string)null);
		PlayLevel("ScoreBook_Treehouse");
	}

	/// <summary>
	/// Mirror of TurnLeft, gated by GetCanGoRight. The top of the flipping page carries the old
	/// content snapshot and the outgoing page's right background, while the left page holds the old
	/// left snapshot and the bottom face shows the live left texture for the new page.
	/// </summary>
	public bool TurnRight() {
		if (GetCanGoRight()) {
			TurnOffStoryAndRenderCameras();

			var levelInfo = _worldMapManager.GetLevelInfoAt(_currentIndex);

			_currentIndex++;

			_turning = true;
			_shouldLoadLevel = false;

			_rightArrowScaleTo.DoScale(true, false);

			Graphics.Blit(ContentTexture, _contentPageCopy);

			var nextLevel = _worldMapManager.GetLevelInfoAt(_currentIndex);

			// Story pages get blank page textures so no level content is seen under the story
			// objects.
			RightPage.SetTexture("_Texture", nextLevel.IsStory ? Blank : PickRightPageTexture(nextLevel));
			TopPage.SetTexture("_Texture", nextLevel.IsStory ? Blank : _contentPageCopy);
			TopPage.SetTexture("_Background", PickRightPageBackground(levelInfo));

			Graphics.Blit(LeftTexture, _leftPageCopy);
			LeftPage.SetTexture("_Texture", nextLevel.IsStory ? Blank : _leftPageCopy);
			BottomPage.SetTexture("_Texture", nextLevel.IsStory ? Blank : LeftTexture);

			var topBackground = LeftPage.GetTexture("_Background");

			NotifyPageTurn();

			// now do the swap
			BottomPage.SetTexture("_Background", LeftPage.GetTexture("_Background"));
			LeftPage.SetTexture("_Background", topBackground);

			// start things moving before the data
			StartCoroutine(PageTurnRoutine("TurnRight"));
			MelbetixAudio.PostEvent("PageTurn_Forward");

			return true;
		}

		return false;
	}

	/// <summary>
	/// Yields nothing, so every call returns an empty sequence.
	/// </summary>
	public IEnumerable<string> GetNewBookmarks(int previousTotal, int newTotal) {
		yield break;
	}

	/// <summary>
	/// Prepares all diorama previews with the book camera off. The first time, it loads each
	/// level's preview into its own tracker layer and keeps it across scene loads. Its lightmap
	/// indices are shifted past those already present, solid colliders and gravity are removed,
	/// music is renamed, and its lights no longer light the book's layer. Later calls only restore
	/// the saved lightmap array. At the end it applies fog, calls onComplete, clears the init flags
	/// and fades the camera in.
	/// </summary>
	private IEnumerator InitializeAllLayersRoutine(Action onComplete) {
		if (BookCamera != null) {
			BookCamera.gameObject.SetActive(false);
		}

		var scoreScreenData = StaticData.Get<ScoreScreenData>();

		if (DefaultBookMusic != null && !scoreScreenData.ShouldDoSequence) {
			DefaultBookMusic.Trigger();
			yield return new WaitForSeconds(1f);
		}

		var suffix = ".built";
		if (!GameScenesInterface.loadedLevelName.Contains(suffix)) {
			suffix = string.Empty;
		}

		// Set while previews load and cleared at the end, around the code that creates their
		// PlaySoundOnStart components.
		PlaySoundOnStart._HACK_LOADING_DIORAMA = true;
		_initializingEverything = true;
		// The tracker is created only once per run because it is static.
		if (_tracker == null) {
			_tracker = ObjectTracker.CreateTracker("ScoreScreen");

			yield return new WaitForEndOfFrame();

			int lightmapOffset = 0;

			var seenMaps = new HashSet<int>();

			int levelCount = _worldMapManager.GetLevelCount();
			for (int levelIdx = 0; levelIdx < levelCount; levelIdx++) {
				var currentLevel = _worldMapManager.GetLevelInfoAt(levelIdx);

				if (!string.IsNullOrEmpty(currentLevel.Preview)) {
					// Previews already tracked, for instance shared by two levels, and every
					// preview when the noDioramas config bool is set, are skipped.
					if (_tracker.DoesLayerExists(currentLevel.Preview)) {
						continue;
					}

					if (ConfigUtility.IsBoolSet("noDioramas")) {
						continue;
					}

					yield return new WaitForEndOfFrame();

					_tracker.TrackObjects(currentLevel.Preview);

					// seenMaps stops a mesh group reached from several root objects of the same
					// preview from being shifted twice.
					seenMaps.Clear();
					foreach (var diorama in _tracker.AllObjectsInLayer(currentLevel.Preview)) {
						DontDestroyOnLoad(diorama);

						var meshGroups = diorama.GetComponentsInChildren<CombinedMeshGroup>();

						if (meshGroups.Length > 0) {
							for (int i = 0; i < meshGroups.Length; i++) {
								var group = meshGroups[i];
								if (!seenMaps.Contains(group.GetInstanceID())) {
									group.SetLightmapIndex(group.LightmapIndex + lightmapOffset);
									seenMaps.Add(group.GetInstanceID());
								}
							}
						}

						// Destroys every collider that is neither a trigger nor tagged PlayerEye.
						var colliders = diorama.GetComponentsInChildren<Collider>();
						foreach (var col in colliders) {
							if (!col.isTrigger && col.tag != "PlayerEye") {
								Destroy(col);
							}
						}

						var music = diorama.GetComponentsInChildren<PlaySoundOnStart>();
						foreach (var m in music) {
							if (m.IsMusic) {
								m.name = currentLevel.Preview + "_Music";
							}
						}

						var lights = diorama.GetComponentsInChildren<Light>();
						foreach (var l in lights) {
							// Clears the book layer's bit from each light's culling mask; for
							// layer 5 that clears 1 << 5 = 32.
							l.cullingMask &= ~(1 << gameObject.layer);
						}

						var rigidbodies = diorama.GetComponentsInChildren<Rigidbody>();
						foreach (var rb in rigidbodies) {
							rb.useGravity = false;
						}
					}

					// The next preview's mesh groups are shifted by the array length reached so
					// far: if it holds 3 lightmaps here, a group of the next preview with index 0
					// becomes 3.
					lightmapOffset = LightmapSettings.lightmaps.Length;
					yield return new WaitForEndOfFrame();
				}
			}

			// Cached after all previews are in, so later visits can restore the combined array.
			_lightmaps = LightmapSettings.lightmaps;
		}
		else {
			// We're re-showing the diorama, so we need to reset the lightmaps.
			LightmapSettings.lightmaps = _lightmaps;
		}

		_tracker.DisableOtherLayers();
		_defaultFogSettings.Apply(true);

		if (onComplete != null) {
			onComplete();
		}

		_initializingEverything = false;
		PlaySoundOnStart._HACK_LOADING_DIORAMA = false;
		CameraMotor.Instance.FadeIn(0.75f, 0f, true);

		if (BookCamera != null) {
			BookCamera.gameObject.SetActive(true);
		}
	}

	/// <summary>
	/// Sets the flag before the coroutine starts, so Update stays blocked from this call onward.
	/// </summary>
	public void InitializeAllLayers(Action onComplete) {
		_initializingEverything = true;
		StartCoroutine(InitializeAllLayersRoutine(onComplete));
	}

	/// <summary>
	/// True for every index 0 or above, so the left arrow is always shown; turning left from page 0
	/// leaves the book through TurnLeft.
	/// </summary>
	private bool GetCanGoLeft() {
		return _currentIndex >= 0;
	}

	/// <summary>
	/// False on the last page. True when there is no save file, or on any page that is not a gate.
	/// A gate allows going right only once its progression is unlocked, unless the allTheKeys
	/// config bool is set.
	/// </summary>
	private bool GetCanGoRight() {
		if (_currentIndex >= _worldMapManager.GetLevelCount() - 1) {
			return false;
		}

		var saveFile = StaticData.Get<ScoreScreenData>().ActiveSaveFile;
		if (saveFile == null) {
			// We're viewing a test level, so its safe to say we can go right
			return true;
		}

		var currentLevelInfo = _worldMapManager.GetLevelInfoAt(_currentIndex);
		if (currentLevelInfo.IsGate && !ConfigUtility.IsBoolSet("allTheKeys")) {
			var currentLevel = saveFile.GetOrCreateLevelInfo(currentLevelInfo.Scene);

			if (currentLevel == null) {
				return false;
			}

			if (!currentLevel.Unlocked) {
				return false;
			}
		}

		return true;
	}

	/// <summary>
	/// Each arrow gets ArrowColor with alpha 1 when it can move and 0.5 when it cannot, and its
	/// renderer is disabled when it cannot. The left spin animator spins when going right is
	/// blocked.
	/// </summary>
	public void SetArrowColors() {
		var canGoRight = GetCanGoRight();

		bool canGoLeft = GetCanGoLeft();

		var arrowColor = ArrowColor;

		arrowColor.a = canGoRight ? 1f : 0.5f;

		_rightArrowRenderer.material.color = arrowColor;
		_rightArrowRenderer.enabled = canGoRight;

		arrowColor.a = canGoLeft ? 1f : 0.5f;
		_leftArrowRenderer.material.color = arrowColor;
		_leftArrowRenderer.enabled = canGoLeft;

		if (LeftArrowSpinAnimator != null) {
			LeftArrowSpinAnimator.SetBool(SpinAnimBoolName, !canGoRight);
		}
	}

	/// <summary>
	/// Advanced mode counts the level's specials, normal mode its shimmers; TotalPoints is the
	/// level's high score. Without progression both are 0.
	/// </summary>
	public void SetupMaximumToCollect() {
		var scoreScreenData = StaticData.Get<ScoreScreenData>();
		var levelInfo = _worldMapManager.GetLevelInfoAt(_currentIndex);

		if (scoreScreenData.LevelToShow != null) {
			scoreScreenData.MaximumToCollect = GameModeInfo.Instance.CurrentMode == GameMode.Advanced ? levelInfo.MaximumSpecials : levelInfo.MaximumShimmers;

			scoreScreenData.TotalPoints = scoreScreenData.LevelToShow.HighScore;
		}
		else {
			scoreScreenData.TotalPoints = 0;
			scoreScreenData.MaximumToCollect = 0;
		}
	}

	/// <summary>
	/// Central refresh for the page at _currentIndex: it writes the level name, save file and
	/// progression into ScoreScreenData, clears the pending sequence, updates the page number, lock
	/// requirement, arrows, bookmark, backgrounds and gate texts, then rebuilds the mode buttons.
	/// With resetMode the active mode returns to normal first.
	/// </summary>
	private void NotifyPageTurn(bool resetMode = true) {
		if (resetMode) {
			// This gross, but it makes things work without making the book order matter.
			Game.Instance.SetActiveMode("normal");
		}

		var scoreScreenData = StaticData.Get<ScoreScreenData>();
		var levelInfo = _worldMapManager.GetLevelInfoAt(_currentIndex);

		if (PageNumberText != null) {
			if (levelInfo.IsStory) {
				PageNumberText.text = string.Empty;
			}
			else {
				// Counts non-story entries up to and including this one: in [Story, A, Story, B],
				// B at index 3 is page 2.
				int count = 1;
				for (int i = 0; i < _currentIndex; i++) {
					if (!_worldMapManager.GetLevelInfoAt(i).IsStory) {
						count++;
					}
				}
				PageNumberText.text = count.ToString();
			}
		}

		scoreScreenData.LevelName = levelInfo.Scene;
		scoreScreenData.NiceLevelName = levelInfo.GetLocalizedName();

		// A missing save file is loaded from disk for the current profile; DoLevelLoad clears it
		// before loading a level.
		if (scoreScreenData.ActiveSaveFile == null) {
			scoreScreenData.ActiveSaveFile = GameDB.LoadJSONRecord<SaveFile>(PersistentSettings.Instance.CurrentSaveProfile);
		}

		scoreScreenData.LevelToShow = scoreScreenData.ActiveSaveFile.GetOrCreateLevelInfo(scoreScreenData.LevelName);

		// The first two entries with no key requirement are unlocked unconditionally, so a new
		// save always has an open first level.
		if (levelInfo.Keys == 0 && scoreScreenData.LevelToShow != null && _currentIndex <= 1) {
			scoreScreenData.LevelToShow.Unlocked = true;
			scoreScreenData.LevelToShow.Bookmarked = false;
		}

		scoreScreenData.ShouldDoSequence = false;

		ValidateMode();

		// We need this so we can determine if we should/can show the book marker
		SetupMaximumToCollect();

		scoreScreenData.IsStory = levelInfo.IsStory;

		// GetOrCreateLevelInfo can return null; that is the only thing that marks a page as locked
		// here.
		_levelIsVisuallyLocked = scoreScreenData.LevelToShow == null;

		if (_levelIsVisuallyLocked && ShimmerRequirementText != null) {
			if (levelInfo.Keys > 0 && levelInfo.IsGate) {
				if (KeyRequirementObject != null) {
					KeyRequirementObject.SetActive(true);
				}

				// Shows collected keys against the gate's requirement, for example "3/5".
				ShimmerRequirementText.text = string.Format("{0}/{1}", scoreScreenData.ActiveSaveFile.CalculateTotalKeys(), levelInfo.Keys);
			}
			else if (KeyRequirementObject != null) {
				KeyRequirementObject.SetActive(false);
			}

			if (CompleteRequirementObject != null) {
				CompleteRequirementObject.SetActive(scoreScreenData.LevelToShow != null && !scoreScreenData.LevelToShow.Bookmarked && !levelInfo.IsGate);
			}
		}

		// Lets components above the book react; DontRequireReceiver means no error when none
		// handles it.
		SendMessageUpwards("OnPageTurn", SendMessageOptions.DontRequireReceiver);

		SetArrowColors();

		EvaluateBookmarkState();

		LeftPage.SetTexture("_Background", PickLeftPageBackground(levelInfo));
		RightPage.SetTexture("_Background", PickRightPageBackground(levelInfo));

		if (GateTitle != null) {
			if (levelInfo.IsGate) {
				GateTitle.text = levelInfo.GetLocalizedName();
			}
			GateTitle.gameObject.SetActive(levelInfo.IsGate);
		}

		if (GateUnlockedSubtitleText != null) {
			GateUnlockedSubtitleText.gameObject.SetActive(!_levelIsVisuallyLocked && levelInfo.IsGate);
			if (!_levelIsVisuallyLocked && levelInfo.IsGate) {
				GateUnlockedSubtitleText.text = levelInfo.Subtitle;
			}
		}

		if (GateUnlockedText != null) {
			GateUnlockedText.gameObject.SetActive(!_levelIsVisuallyLocked && levelInfo.IsGate);
			if (!_levelIsVisuallyLocked && levelInfo.IsGate) {
				GateUnlockedText.text = levelInfo.GateText;
			}
		}

		if (GateLockedText != null) {
			GateLockedText.gameObject.SetActive(levelInfo.IsGate && scoreScreenData.LevelToShow != null && !scoreScreenData.LevelToShow.Unlocked);
		}

		if (GateUnlockedText != null) {
			GateUnlockedText.gameObject.SetActive(true);
			GateUnlockedText.text = levelInfo.GetLocalizedName();
		}

		// Buttons are rebuilt last, after LevelToShow and the active mode have been set for this
		// page.
		CreateModeButtonsForLevel(levelInfo.Scene);

		if (PresentDisplay != null) {
			PresentDisplay.Refresh();
		}
	}

	/// <summary>
	/// Reveals the bookmark when any later page with a scene is both unlocked and bookmarked, and
	/// hides it otherwise. Without a save file it returns without changing the arrow.
	/// </summary>
	public void EvaluateBookmarkState() {
		bool shouldReveal = false;

		var scoreScreenData = StaticData.Get<ScoreScreenData>();
		if (scoreScreenData.ActiveSaveFile == null) {
			// Bail early
			return;
		}
		int levelCount = _worldMapManager.GetLevelCount();
		// Only pages after the current one are scanned, so the bookmark points forward.
		for (int i = _currentIndex + 1; i < levelCount; i++) {
			var levelToCheckInfo = _worldMapManager.GetLevelInfoAt(i);
			if(string.IsNullOrEmpty(levelToCheckInfo.Scene)) {
				continue;
			}
			var levelToCheck = scoreScreenData.ActiveSaveFile.GetOrCreateLevelInfo(levelToCheckInfo.Scene);
			if (levelToCheck.Bookmarked && levelToCheck.Unlocked) {
				shouldReveal = true;
				break;
			}
		}

		ToggleBookmark(shouldReveal);
	}

	private void LoadLevelInfo() {
	}

	/// <summary>
	/// Sets up the book before Update runs, then chooses the opening page: with no level name it
	/// starts at index 0 and loads that level into the save; otherwise it finds the named scene. A
	/// pending sequence or return to the book opens instantly on that page; any other start reports
	/// NotifyBookSkippedOpen upward.
	/// </summary>
	private void Start() {
		_instance = this;

		_worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();

		_choreographyController = HelperFunctions.FindComponentUpwards<ChoreographyController>(this);

		// true by default, as we do a 'fly'-in the first time
		_doingStoryTransition = true;

		LoadLevelInfo();
		// Replaces the skybox with a copy so changes made during the book scene do not alter the
		// material asset.
		RenderSettings.skybox = new Material(RenderSettings.skybox);

		// The pool creates buttons on demand through CreateNewButton and deactivates them on
		// release.
		_modeButtons = new ObjectPool<UIGameModeButton>(CreateNewButton, ReleaseButton, 0, 1);

		Events.RegisterEventHandler((UINormalModeContent.NormalButtonSelectedEvent evt) => OnNormalButtonSelected(evt));

		// Page copies used by TurnLeft and TurnRight; both use the same size and a 24-bit depth
		// buffer.
		_contentPageCopy = new RenderTexture(RenderTextureSize, RenderTextureSize, 24);
		_leftPageCopy = new RenderTexture(RenderTextureSize, RenderTextureSize, 24);

		// We need to unique-ify the materials, because otherwise everything shares one material reference
		DupeMaterialReferences(ref LeftPage);
		DupeMaterialReferences(ref RightPage);
		DupeMaterialReferences(ref TopPage);
		DupeMaterialReferences(ref BottomPage);

		PageAnimator.gameObject.SetActive(false);

		_defaultFogSettings = HelperFunctions.EnsureComponent<ChangeFogSettingsOnEnable>(gameObject);
		_defaultFogSettings.Fog = true;
		_defaultFogSettings.FogColor = FadeColor;
		_defaultFogSettings.FogStart = RenderSettings.fogStartDistance;
		_defaultFogSettings.FogEnd = RenderSettings.fogEndDistance;
		_defaultFogSettings.enabled = false;

		_initializingEverything = true;

		LockedLeftContent.SetActive(false);
		if (LeftStory != null) {
			LeftStory.SetActive(false);
		}
		if (RightStory != null) {
			RightStory.SetActive(false);
		}

		_rightArrowRenderer = RightArrow.GetComponent<Renderer>();
		_leftArrowRenderer = LeftArrow.GetComponent<Renderer>();
		_rightArrowScaleTo = RightArrow.GetComponent<ScaleTo>();
		_leftArrowScaleTo = LeftArrow.GetComponent<ScaleTo>();

		var scoreScreenData = StaticData.Get<ScoreScreenData>();

		// index 0 here relies on _currentIndex still holding its default of 0.
		if (string.IsNullOrEmpty(scoreScreenData.LevelName)) {
			var levelInfo = _worldMapManager.GetLevelInfoAt(_currentIndex);
			scoreScreenData.LevelName = levelInfo.Scene;
			scoreScreenData.NiceLevelName = levelInfo.LocalizationKey;

			if (scoreScreenData.ActiveSaveFile == null) {
				scoreScreenData.ActiveSaveFile = GameDB.LoadJSONRecord<SaveFile>(PersistentSettings.Instance.CurrentSaveProfile);
			}

			scoreScreenData.ActiveSaveFile.LoadActiveLevel(scoreScreenData.LevelName);
		}
		else {
			// We strip off .built
			var levelName = scoreScreenData.LevelName.Replace(".built", string.Empty);
			int count = _worldMapManager.GetLevelCount();

			// MaximumToCollect is assigned on every pass, so it ends with the matched level's
			// value, or the last level's when no scene matches and _currentIndex stays 0.
			for (int i = 0; i < count; i++) {
				var levelInfo = _worldMapManager.GetLevelInfoAt(i);

				var sceneName = levelInfo.Scene;

				if (GameModeInfo.Instance.CurrentMode == GameMode.Advanced) {
					scoreScreenData.MaximumToCollect = levelInfo.MaximumSpecials;
				}
				else {
					scoreScreenData.MaximumToCollect = levelInfo.MaximumShimmers;
				}

				if (!string.IsNullOrEmpty(sceneName) && levelName.Equals(sceneName, StringComparison.OrdinalIgnoreCase)) {
					_currentIndex = i;
					break;
				}
			}
		}

		NewText.gameObject.SetActive(false);
		LeftContent.SetActive(false);
		LockedLeftContent.SetActive(false);

		_topLevelParent = HelperFunctions.TopLevelParent(transform);

		if (Root == null) {
			Root = _topLevelParent;
		}

		// Coming back from a level, or returning to the book, opens it instantly with the preview
		// scheduled for the current time.
		if (scoreScreenData.ShouldDoSequence || scoreScreenData.IsReturnToBook) {
			DisplayState = ContentState.Level;
			SetArrowColors();
			InstantlyOpenBook();
			_shouldLoadLevel = true;
			_loadLevelTime = Time.time;

			CreateModeButtonsForLevel(scoreScreenData.LevelName);

			if (scoreScreenData.IsReturnToBook && !scoreScreenData.ShouldDoSequence) {
				NotifyPageTurn(false);
			}
			else {
				if (PresentDisplay != null) {
					PresentDisplay.Refresh();
				}

				// For normal mode on a level with presents: already collected before plays the
				// already-collected routine, newly collected plays the collection routine, and not
				// collected only shows the bookmark.
				if (TrophyBookmark != null && Game.ActiveMode is NormalModeController && TrophyBookmark.CheckIfLevelHasAnyPresents()) {
					var wasCollected = TrophyBookmark.CheckIsCollected();
					var wasComplete = TrophyBookmark.CheckWasCollected();

					if (wasCollected) {
						if (wasComplete) {
							ChoreographyController.AddLast(TrophyBookmark.ShowAlreadyCollectedRoutine, TrophyBookmark);
						}
						else {
							ChoreographyController.AddLast(TrophyBookmark.DoCollectionRoutine, TrophyBookmark);
						}
					}
					else {
						ChoreographyController.AddLast(TrophyBookmark.ShowRoutine, TrophyBookmark);
					}
				}
			}
		}
		else {
			SendMessageUpwards("NotifyBookSkippedOpen", SendMessageOptions.DontRequireReceiver);
			_shouldLoadLevel = true;
		}
	}

	/// <summary>
	/// Runs 1.5 seconds after PlayLevel. The level's New mark is cleared and saved, then the save
	/// file is dropped from ScoreScreenData so the next visit to the book reads it from disk.
	/// LevelToShow must exist for the page being played.
	/// </summary>
	private void DoLevelLoad() {
		_tracker.DisableOtherLayers();

		var scoreScreenData = StaticData.Get<ScoreScreenData>();
		scoreScreenData.LevelToShow.New = false;
		scoreScreenData.ActiveSaveFile.SaveToFile();
		// Cleared after saving; NotifyPageTurn and Start reload it whenever they find it missing.
		scoreScreenData.ActiveSaveFile = null;
		var target = _levelToLoad;

		if (GameHook.Instance != null) {
			GameHook.Instance.ResetCurrentTime();
		}

		_tracker.DestroyLayer("ScoreScreen");

		_worldMapManager.LoadLevel(target, LoadMapRequestOrigin.RegionMap);
		CheckpointManager.Clear(target);
	}

	/// <summary>
	/// Same scene switch as DoLevelLoad but without touching the save file, and it destroys the
	/// checkpoint manager itself.
	/// </summary>
	private void DoCustomLevelLoad(string target) {
		_tracker.DisableOtherLayers();

		if (GameHook.Instance != null) {
			GameHook.Instance.ResetCurrentTime();
		}

		if (CheckpointManager.HasInstance) {
			Destroy(CheckpointManager.Instance);
		}

		_tracker.DestroyLayer("ScoreScreen");

		_worldMapManager.LoadLevel(target, LoadMapRequestOrigin.RegionMap);
		CheckpointManager.Clear(target);
	}

	private void LoadHall() {
		DoCustomLevelLoad(LuckyHallLevel);
	}

	/// <summary>
	/// Activates the preview layer for the level and raises DioramaLoadedEvent with the localized
	/// name of the current page; an empty name only clears _anyLevelLoaded.
	/// </summary>
	private void TryToEnableScene(string levelToLoad) {
		if (!string.IsNullOrEmpty(levelToLoad)) {
			_anyLevelLoaded = true;

			MelbetixAudio.PostEvent("Diorama_Transition");
			_tracker.SetLayerActive(levelToLoad, true);
			GlobalEvents.Node.SendEvent(new DioramaLoadedEvent(_worldMapManager.GetLevelInfoAt(_currentIndex).GetLocalizedName()));
		}
		else {
			_anyLevelLoaded = false;
		}
	}

	private IEnumerator EnableSceneRoutine(bool forceLocked = false) {
		yield break;
	}

	/// <summary>
	/// Ends the lock animation wait in DoUnlockSequence by clearing _unlockingLevel, returns the
	/// lock's Become3d parent to 2D, and hides the lock.
	/// </summary>
	private void OnLockComplete() {
		_unlockingLevel = false;
		if (LockAnimator != null) {
			var becomer = HelperFunctions.FindComponentUpwards<Become3d>(LockAnimator);
			if (becomer != null) {
				becomer.Become2D();
			}
			LockAnimator.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Writes the same content alpha to both page materials; GenericTween passes its 0 to 1 ratio
	/// straight in.
	/// </summary>
	private void SetContentAlphaCallback(float alpha) {
		LeftPage.SetFloat("_ContentAlpha", alpha);
		RightPage.SetFloat("_ContentAlpha", alpha);
	}

	/// <summary>
	/// Returns early when nothing changes, so Update can call it every frame and the fade-on flash
	/// plays only on the switch to visible.
	/// </summary>
	private void TogglePlayButton(bool state) {
		if (PlayButton.gameObject.activeSelf == state) {
			return;
		}

		if (state) {
			PlayButton.gameObject.SetActive(true);
			var flash = PlayButton.GetComponent<FlashColorController>();
			if (flash != null) {
				flash.FlashColor(FlashColorType.FadeOn);
			}
		}
		else {
			PlayButton.gameObject.SetActive(false);
		}
	}

	private void ToggleModeButton(bool state) {
		// We can bail if we're already visible
		if (ModeButton.gameObject.activeSelf == state) {
			return;
		}

		if (state) {
			ModeButton.gameObject.SetActive(true);
			var flash = ModeButton.GetComponent<FlashColorController>();
			if (flash != null) {
				flash.FlashColor(FlashColorType.FadeOn);
			}
		}
		else {
			ModeButton.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Ignored while an unlock is already running.
	/// </summary>
	public void DoUnlockRoutine() {
		if (_unlockingLevel) {
			return;
		}

		StartCoroutine(DoUnlockSequence());
	}

	private void CalculateTrophyStatus() {
		if (TrophyBookmark != null) {
			TrophyBookmark.SetVisible(TrophyBookmark.CheckIfLevelHasAnyPresents());
			TrophyBookmark.SetCollected(TrophyBookmark.CheckIsCollected(), false);
		}
	}

	/// <summary>
	/// Plays the unlock of the current page. _turning stays true for the whole sequence so page
	/// input is ignored. It shows the lock and fires its Action, waits for OnLockComplete, fades
	/// the page content out over 0.25 seconds, refreshes the page data and content, pops the first
	/// mode button, and fades the content back in.
	/// </summary>
	private IEnumerator DoUnlockSequence() {
		_turning = true;

		yield return StartCoroutine(EnableSceneRoutine(true));

		LeftContent.SetActive(false);
		LockedLeftContent.SetActive(true);
		// Update sets _unlockingLevel before starting this routine, so the wait below lasts until
		// OnLockComplete clears it; with no lock animator OnLockComplete has already run and the
		// wait ends at once.
		if (LockAnimator != null) {
			LockAnimator.gameObject.SetActive(true);
			LockAnimator.SetTrigger("Action");
		}
		else {
			OnLockComplete();
		}

		// Wait until the lock animation is good and done
		while (_unlockingLevel) {
			yield return new WaitForEndOfFrame();
		}

		_unlockingLevel = true;

		// Alpha goes from 1 to 0 over 0.25 seconds before the page is refreshed, hiding the swap.
		var tween = GenericTween.Create(this, t => {
			SetContentAlphaCallback(1f - t);
		}, 0.25f);

		while (!tween.IsComplete) {
			yield return new WaitForEndOfFrame();
		}

		// NotifyPageTurn resets the active mode to normal and recomputes _levelIsVisuallyLocked,
		// which the next two lines use.
		NotifyPageTurn();

		LeftContent.SetActive(!_levelIsVisuallyLocked);
		LockedLeftContent.SetActive(_levelIsVisuallyLocked);

		OnTurnComplete();

		if (UIModeList != null && UIModeList.ListObjects.Count > 0 && UIModeList.ListObjects[0] != null) {
			var tempTrans = UIModeList.ListObjects[0].transform;
			ScaleTo.PlayTween(tempTrans, tempTrans.localScale, 0.01f, 1.2f, 0.25f, true, false, true);
		}

		// Fades the content back from 0 to 1; this tween is not awaited.
		GenericTween.Create(this, SetContentAlphaCallback, 0.25f);

		_fadeLevelIsLocked = false;
		_lastLoadedLevel = string.Empty;

		CalculateTrophyStatus();

		// Don't unlock until we've loaded the preview as well
		yield return StartCoroutine(EnableSceneRoutine(false));

		// Both flags are cleared only after the second scene routine has finished.
		_unlockingLevel = false;
		_turning = false;
	}

	/// <summary>
	/// Advanced or any target mode applies only once the level is complete; otherwise the current
	/// mode is forced to normal.
	/// </summary>
	private void ValidateMode() {
		var scoreScreenData = StaticData.Get<ScoreScreenData>();

		if (scoreScreenData.LevelToShow != null && scoreScreenData.LevelToShow.LevelComplete) {
			GameModeInfo.Instance.CurrentMode = GameModeInfo.Instance.TargetMode;
		}
		else {
			GameModeInfo.Instance.CurrentMode = GameMode.Normal;
		}
	}

	/// <summary>
	/// Flips the target between normal and advanced, then revalidates and refreshes the page so
	/// backgrounds and counts follow the new mode.
	/// </summary>
	private void ToggleMode() {
		var currentMode = GameModeInfo.Instance.TargetMode;

		if (currentMode == GameMode.Normal) {
			currentMode = GameMode.Advanced;
		}
		else {
			currentMode = GameMode.Normal;
		}

		GameModeInfo.Instance.TargetMode = currentMode;
		ValidateMode();
		NotifyPageTurn();
	}

	public void PlayLevel() {
		PlayLevel(_worldMapManager.GetLevelInfoAt(_currentIndex).Scene);
	}

	/// <summary>
	/// Ignored while a turn or routine holds _turning. It sets _turning and does not clear it, so
	/// input stays blocked until the scene changes. The actual load runs 1.5 seconds later while
	/// the camera fades out.
	/// </summary>
	private void PlayLevel(string levelName) {
		if (_turning) {
			return;
		}

		if (CheckpointManager.HasInstance) {
			Destroy(CheckpointManager.Instance);
		}

		_turning = true;
		_doingLevelLoad = true;
		_levelToLoad = levelName;
		HelperFunctions.DelayAction(this, DoLevelLoad, 1.5f);

		MelbetixAudio.PostEvent("Level_Select");
		MelbetixAudio.PostEvent("Metabook_EnterLevel");

		CameraMotor.Instance.FadeOut(1f, 0.25f, true);

		var animation = PlayButton.gameObject.GetComponent<ScaleTo>();

		if (animation != null) {
			animation.DoScale(true, false);
		}
	}

	/// <summary>
	/// Each frame it schedules previews and triggers unlocks, then handles input when the book is
	/// idle, and last shows or hides the story arrows and skip prompt.
	/// </summary>
	private void Update() {
		if (_initializingEverything) {
			return;
		}

		var scoreScreenData = StaticData.Get<ScoreScreenData>();

		var levelInfo = _worldMapManager.GetLevelInfoAt(_currentIndex);
		bool hasLevelProgression = scoreScreenData.LevelToShow != null;
		bool bitsBookmarked = hasLevelProgression && scoreScreenData.LevelToShow.Bookmarked;
		bool bitsUnlocked = hasLevelProgression && scoreScreenData.LevelToShow.Unlocked;
		bool shouldStartBookmarked = bitsBookmarked && bitsUnlocked;

		// While busy, the preview time keeps moving forward, so the preview appears LevelLoadDelay
		// after the activity ends; story transitions keep their earlier time.
		if (TurningOrDoingRoutine && !scoreScreenData.ShouldDoSequence) {
			_shouldLoadLevel = true;
			// Don't delay on story transitions
			if (!_doingStoryTransition) {
				_loadLevelTime = Time.time + LevelLoadDelay;
			}
		}
		else {
			// With a sequence pending, the preview is due at once.
			if (scoreScreenData.ShouldDoSequence) {
				_shouldLoadLevel = true;
				_loadLevelTime = 0f;
			}

			// A page that is unlocked but still bookmarked plays its unlock once; clearing
			// Bookmarked first keeps later frames from starting it again.
			if (_lastLoaded != _currentIndex || (shouldStartBookmarked && !_loadingPreview)) {
				if (shouldStartBookmarked) {
					scoreScreenData.LevelToShow.Bookmarked = false;

					int count = _worldMapManager.GetLevelCount();
					// A gate followed by a non-gate that needs no more keys unlocks that level
					// too: gate at 5 keys and next level at 5 unlocks it, next level at 6 does
					// not.
					if (_currentIndex < (count - 1) && levelInfo.IsGate) {
						var nextLevelInfo = _worldMapManager.GetLevelInfoAt(_currentIndex + 1);
						if (!nextLevelInfo.IsGate && nextLevelInfo.Keys <= levelInfo.Keys) {
							var nextLevel = scoreScreenData.ActiveSaveFile.GetOrCreateLevelInfo(nextLevelInfo.Scene);
							if (nextLevel != null) {
								nextLevel.Unlocked = true;
								nextLevel.Bookmarked = false;
							}
						}
					}

					// Set before the coroutine starts so DoUnlockSequence waits for the lock
					// animation and the preview branch below does not run.
					_unlockingLevel = true;
					StartCoroutine(DoUnlockSequence());

					scoreScreenData.ActiveSaveFile.SaveToFile();
					ToggleBookmark(false);
				}

				// Time.time must be strictly past the scheduled time.
				if (_shouldLoadLevel && Time.time > _loadLevelTime) {
					_shouldLoadLevel = false;
					_fadeLevelIsLocked = _levelIsVisuallyLocked;
					if (!_unlockingLevel) {
						StartCoroutine(EnableSceneRoutine());
					}
				}
			}
		}

		// Input is read only when no unlock or routine runs, skipping is allowed, the shown page
		// is not waiting to unlock, and the book has input focus.
		if (!_unlockingLevel && !TurningOrDoingRoutine && UIScoreScreen.CanSkip && !shouldStartBookmarked && GlobalInputManager.HasFocus(this)) {
			if (TrophyBookmark != null && TrophyBookmark.IsVisible != _showTrophyBookmark && !_levelIsVisuallyLocked) {
				TrophyBookmark.SetVisible(_showTrophyBookmark);
			}

			bool showPlayButton = !_levelIsVisuallyLocked && !string.IsNullOrEmpty(_worldMapManager.GetLevelInfoAt(_currentIndex).Scene);

			TogglePlayButton(showPlayButton);
			ToggleModeButton(false);

			// Action4 or the T key opens the costume menu and shrinks the book; a press while the
			// book's scale tween is running is ignored for this frame.
			if (GlobalInputManager.Action4.WasPressed || Input.GetKeyDown(KeyCode.T)) {
				var scale = HelperFunctions.FindComponentUpwards<ScaleTo>(transform);
				if (scale != null) {
					if (scale.IsPlayingTween) {
						return;
					}

					scale.DoScale(false, false);
				}
				GameDB.CreatePrefab("UI/UICostumeMenu", Vector3.zero);
				return;
			}
			else if (UIInputManager.ShowMenu.WasPressed) {
				GameDB.CreatePrefab("UI/UIOptionsMenu", Vector3.zero);
				return;
			}
			else {
				// Digital presses force a full deflection and reset the throttle, so each tap
				// turns a page at once.
				var xAxis = GlobalInputManager.LeftStick.X;

				if (GlobalInputManager.DPadRight.WasPressed || Input.GetKeyDown(KeyCode.RightArrow) ||
				    GlobalInputManager.RightTrigger.WasPressed) {
					xAxis = 1f;
					_lastPageTurn = 0f;
				}

				if (GlobalInputManager.DPadLeft.WasPressed || Input.GetKeyDown(KeyCode.LeftArrow) ||
				    GlobalInputManager.LeftTrigger.WasPressed) {
					xAxis = -1f;
					_lastPageTurn = 0f;
				}

				// Above 0.5 a turn may happen; below 0.25 the throttle resets. Between those
				// values the throttle stays, so holding the stick repeats turns every
				// MinDurationBetweenPageTurns.
				if (Mathf.Abs(xAxis) > 0.5f) {
					// Story pages cannot be left until every story text has finished.
					if (!levelInfo.IsStory || IsAllStoryTextComplete) {
						if (Time.time > (_lastPageTurn + MinDurationBetweenPageTurns)) {
							_lastPageTurn = Time.time;
							bool wasStory = levelInfo.IsStory;
							bool turnResult = false;

							if (xAxis < 0f) {
								turnResult = TurnLeft();
							}
							else {
								turnResult = TurnRight();
							}

							if (turnResult) {
								var newInfo = _worldMapManager.GetLevelInfoAt(_currentIndex);
								bool isStory = newInfo.IsStory;
								if (TrophyBookmark != null) {
									TrophyBookmark.SetVisible(false);
								}

								// Crossing between story pages and levels marks a story transition
								// and schedules the preview immediately; turns of the same kind
								// use the normal delay.
								if (isStory != wasStory) {
									// We're turning between stories and levels
									_doingStoryTransition = true;
									BeginLevelLoad();
								}
								else {
									_doingStoryTransition = false;
								}
							}
						}
					}
				}
				else if (Mathf.Abs(xAxis) < 0.25f) {
					_lastPageTurn = 0f;
				}

				// On a story page the progress key turns right when all text is done, otherwise it
				// skips one step and pops the skip prompt.
				if (levelInfo.IsStory && GlobalInputManager.IsProgressKeyDown) {
					if (IsAllStoryTextComplete) {
						TurnRight();
					}
					else {
						SkipText();

						if (PressAToSkipStory != null) {
							// Only the newest prompt tween hides the prompt when it ends, so an
							// older tween finishing cannot hide a prompt shown again since.
							_activePressAToSkipStoryTween = ScaleTo.PlayTween(PressAToSkipStory.transform, Vector3.one, 1f, 1.5f, 0.25f, true, false);
							_activePressAToSkipStoryTween.setOnCompleteHandler(tween => {
								if (tween == _activePressAToSkipStoryTween) {
									PressAToSkipStory.SetActive(false);
								}
							});
						}
					}
				}
			}
		}
		else {
			TogglePlayButton(false);
			ToggleModeButton(false);
		}

		// On story pages both arrows appear only after all text is done, and the skip prompt, when
		// not already active, is shown once all text is done or none is currently writing.
		if (levelInfo.IsStory) {
			bool allStoryTextComplete = IsAllStoryTextComplete;

			if (_leftArrowRenderer != null) {
				_leftArrowRenderer.gameObject.SetActive(allStoryTextComplete);
			}

			if (_rightArrowRenderer != null) {
				_rightArrowRenderer.gameObject.SetActive(allStoryTextComplete);
			}

			if (PressAToSkipStory != null && !PressAToSkipStory.activeSelf) {
				PressAToSkipStory.gameObject.SetActive(allStoryTextComplete || !IsAnyStoryTextPlaying);
			}
		}
		else if (PressAToSkipStory != null) {
			PressAToSkipStory.gameObject.SetActive(false);
		}
	}

}
