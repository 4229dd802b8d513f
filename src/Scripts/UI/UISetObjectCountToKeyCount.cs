/*
 * Fills a UIObjectCount with the keys collected in a level and the total keys available across
 * that level and its linked scenes. When UseLevelData is set, both OnEnable and Start refresh from
 * the ScoreScreenData in StaticData. Otherwise a caller must pass the level name and progression
 * record to Refresh.
 */
using UnityEngine;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;

public partial class UISetObjectCountToKeyCount : MonoBehaviour
{
    public UIObjectCount Count;
    public bool UseLevelData;

    private void OnEnable()
    {
        if(UseLevelData)
        {
            Refresh(StaticData.Get<ScoreScreenData>().LevelName, StaticData.Get<ScoreScreenData>().LevelToShow);
        }
    }

    private void Start()
    {
        if (UseLevelData)
        {
            Refresh(StaticData.Get<ScoreScreenData>().LevelName, StaticData.Get<ScoreScreenData>().LevelToShow);
        }
    }

    public static int CalculateKeyCount(LevelProgressionRecord record)
    {
        if (record == null)
        {
            return 0;
        }

        int keyCount = 0;

        // Only items named key_0 through key_4 are counted, so the result ranges from 0 to 5, and
        // a null record counts as 0.
        for (int i = 0; i < 5; i++)
        {
            string keyName = "key_" + i.ToString();
            if (record.HasCollectedItem(keyName))
            {
                keyCount++;
            }
        }

        return keyCount;
    }

    public static int CalculateMaximumKeyCount(string levelName)
    {
        var wmm = TypeRegistry.Resolve<IWorldMapManager>();

        if (wmm == null)
        {
            return 0;
        }

        LevelInfo levelInfo = wmm.GetLevelInfo(levelName);

        if (levelInfo == null)
        {
            return 0;
        }

        var levelTally = StaticData.Get<CoinTallyData>();

        int totalKeyCount = 0;
        // The maximum adds the tally's key count for the level's own scene to that of each linked
        // scene. A missing world map manager or an unknown level yields 0.
        totalKeyCount += levelTally.Tally.GetKeyCountForScene(levelName);

        for (int i = 0; i < levelInfo.LinkedScenes.Count; i++)
        {
            totalKeyCount += levelTally.Tally.GetKeyCountForScene(levelInfo.LinkedScenes[i]);
        }

        return totalKeyCount;
    }

    public void Refresh(string levelName, LevelProgressionRecord record)
    {
        if (Count == null)
        {
            return;
        }

        Count.CurrentCount = CalculateKeyCount(record);
        Count.MaximumCount = CalculateMaximumKeyCount(levelName);
    }

}
