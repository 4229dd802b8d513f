/*
 * Drives a book page's trophy bookmark for the level named in the shared score-screen data. It
 * reads that level's present ids from the world-map metadata and checks them against the active
 * save, and it checks a per-level marker item that records a collection already played. The three
 * routines set visibility and state, then wait RoutineDuration. DoCollectionRoutine also fires the
 * collect trigger and writes the marker into the save before saving it to file.
 */
using System.Collections;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;
using UnityEngine;

// The book page's trophy bookmark: shown for a level that has presents, marked collected once all of them are.
public class UITrophyBookmarkController : MonoBehaviour
{
    /// <summary>
    /// Joined with the level name to form an item id in the save's collected items.
    /// </summary>
    public const string HadCollectedPrefix = "book_had_trophy_";

    public GameObject Visual;
    public GameObject CollectedContent;
    public GameObject UncollectedContent;
    public Animator TargetAnimator;
    public string CollectTrigger = "Collect";
    public float RoutineDuration = 0.5f;

    public bool IsVisible { get; private set; }

    public bool IsCollected { get; private set; }

    private static string LevelName
    {
        get { return StaticData.Get<ScoreScreenData>().LevelName; }
    }

    private static LevelMeta LoadMeta()
    {
        IWorldMapManager worldMap = TypeRegistry.Resolve<IWorldMapManager>();
        // Null when no world-map manager is registered or no level name is set.
        return worldMap != null && !string.IsNullOrEmpty(LevelName) ? worldMap.LoadLevelMetaData(LevelName) : null;
    }

    public bool CheckIfLevelHasAnyPresents()
    {
        LevelMeta meta = LoadMeta();
        return meta != null && meta.Presents.Count > 0;
    }

    public bool CheckIsCollected()
    {
        LevelMeta meta = LoadMeta();
        SaveFile save = StaticData.Get<ScoreScreenData>().ActiveSaveFile;
        if (meta == null || save == null || meta.Presents.Count == 0)
        {
            // A level with no presents never counts as collected.
            return false;
        }
        // Every listed present id must be collected somewhere in the profile.
        return meta.Presents.TrueForAll(save.HasCollectedItem);
    }

    public bool CheckWasCollected()
    {
        SaveFile save = StaticData.Get<ScoreScreenData>().ActiveSaveFile;
        // True once DoCollectionRoutine has stored this level's marker in the active save.
        return save != null && save.HasCollectedItem(HadCollectedPrefix + LevelName);
    }

    public void SetVisible(bool visible)
    {
        // Hides or shows Visual when it is assigned, otherwise this whole object.
        IsVisible = visible;
        (Visual != null ? Visual : gameObject).SetActive(visible);
    }

    public void SetCollected(bool collected, bool animate = true)
    {
        IsCollected = collected;
        if (CollectedContent != null)
        {
            CollectedContent.SetActive(collected);
        }
        if (UncollectedContent != null)
        {
            UncollectedContent.SetActive(!collected);
        }
        // The trigger fires only when switching to collected with animate true; the routines pass
        // false to set up state without animation.
        if (animate && collected && TargetAnimator != null)
        {
            TargetAnimator.SetTrigger(CollectTrigger);
        }
    }

    public IEnumerator ShowRoutine()
    {
        SetVisible(true);
        SetCollected(false, false);
        yield return new WaitForSeconds(RoutineDuration);
    }

    public IEnumerator ShowAlreadyCollectedRoutine()
    {
        SetVisible(true);
        SetCollected(true, false);
        yield return new WaitForSeconds(RoutineDuration);
    }

    public IEnumerator DoCollectionRoutine()
    {
        SetVisible(true);
        // Starts uncollected so the switch after the wait is seen; the second wait gives the
        // animation its time.
        SetCollected(false, false);
        yield return new WaitForSeconds(RoutineDuration);
        SetCollected(true);
        SaveFile save = StaticData.Get<ScoreScreenData>().ActiveSaveFile;
        if (save != null)
        {
            save.CollectItem(HadCollectedPrefix + LevelName);
            // The marker is stored and saved at once, before the final wait.
            save.SaveToFile();
        }
        yield return new WaitForSeconds(RoutineDuration);
    }
}
