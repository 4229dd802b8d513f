/*
 * Shows one of two level indicators depending on how many shamrocks the current level holds, as
 * reported by the world map manager. Start resolves the manager, subscribes to the
 * "after_load_level" event and refreshes once right away, so the display is right for the level
 * already loaded and for each later load. OnDestroy unsubscribes only if the event system still
 * has an instance.
 */
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;
using Melbetix.Unity.Debug;
using UnityEngine;
using UnityEngine.SceneManagement;

public class UIShamrockCounter : MonoBehaviour
{
    [SerializeField]
    GameObject              _oneCloverLevelDisplay = null;
    [SerializeField]
    GameObject              _fourCloverLevelDisplay = null;

    IWorldMapManager        _worldMapManager = null;

    private void Start()
    {
        _worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
        Melbetix.SuperLucky.Global.ApplicationEvents.Node.RegisterEventHandler("after_load_level", OnLevelChanged);
        
        // Refreshes immediately; without this the display keeps its scene state until the next
        // load event.
        OnLevelChanged();
    }

    void OnDestroy()
    {
        if (ApplicationEvents.HasInstance)
        {
            ApplicationEvents.Node.RemoveEventHandler("after_load_level", OnLevelChanged);
        }
    }

    void OnLevelChanged()
    {
        if (_worldMapManager == null)
        {
            DebugMelbetix.LogError("World map manager is null: UIShamrockCounter - " + gameObject.name);
            _oneCloverLevelDisplay.SetActive(false);
            _fourCloverLevelDisplay.SetActive(false);
            return;
        }

        LevelInfo currentLevelInfo = _worldMapManager.GetCurrentLevelInfo();
        // A missing level info counts as zero shamrocks, which falls through to the branch that
        // hides both displays.
        int totalShamrocks = (currentLevelInfo != null) ? currentLevelInfo.NumberOfShamrocksInLevel : 0;
        if (currentLevelInfo == null)
        {
            DebugMelbetix.LogError("UIShamrockCounter - Level Info is NULL for: "  + SceneManager.GetActiveScene());
        }

        // Only a count of exactly 1 or 4 shows a display; any other count, such as 0 or 2, hides
        // both.
        if (totalShamrocks == 1)
        {
            _oneCloverLevelDisplay.SetActive(true);
            _fourCloverLevelDisplay.SetActive(false);
        }
        else if (totalShamrocks == 4)
        {
            _oneCloverLevelDisplay.SetActive(false);
            _fourCloverLevelDisplay.SetActive(true);
        }
        else
        {
            _oneCloverLevelDisplay.SetActive(false);
            _fourCloverLevelDisplay.SetActive(false);
        }
    }
}
