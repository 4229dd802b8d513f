/*
 * Holds game data edited in the inspector on a prefab component: reward chests with weighted loot
 * tables, a per-level XP chart, mission rewards and a catalogue of reward items. It also answers
 * lookups against that data. Callers reach it through the static Instance, which loads and
 * instantiates the Prefabs/GsfuData resource when no copy has registered itself in Awake. Name
 * lookups scan their lists in order and log an error on a miss. The level chart is indexed by
 * 1-based level, and its XP thresholds drive a fractional level calculation.
 */
using System;
using System.Collections.Generic;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Storage;
using UnityEngine;

namespace Melbetix.SuperLucky.Gsfu
{
    public class GsfuDataSerializer : MonoBehaviour
    {
        #region Types

        //set via the inspector in a prefab
        [Serializable]
        public class RewardChestInfo
        {
            [Tooltip("bronze, silver, gold, etc")]
            public string TierName;

            [Tooltip("drops rates and volumes of items for this tier")]
            public List<PerChestItemInfo> ChestLootTable = new List<PerChestItemInfo>();
        }

        [Serializable]
        public class LevelingChartInfo
        {
            public LevelingChartInfoPrimitive LevelingChartPrimitives;
            public List<string> RewardItemList = new List<string>();
        }

        [Serializable]
        public class MissionRewardInfo
        {
            public MissionRewardInfoPrimitive MissionRewardPrimitives;
            public List<string> GoldRewardItemList = new List<string>();
            public List<string> SilverRewardItemList = new List<string>();
        }

        [Serializable]
        public struct LevelingChartInfoPrimitive
        {
            public int Level;
            public int XpNeeded;
            public string RewardItems;
        }

        [Serializable]
        public struct MissionRewardInfoPrimitive
        {
            public int Mission;
            public string GoldRewardItems;
            public string SilverRewardItems;
        }

        [Serializable]
        public struct RewardItemInfo
        {
            public string ItemName;
            public bool IsResource;
            public bool IsShard;
            public int ShardsNeededToComplete;
            public string Rarity;  
        }

        [Serializable]
        public struct PerChestItemInfo
        {
            public string RewardItemName;

            //the higher the number relative to others, the more likely it will drop
            [Tooltip("affects probability")]
            public int DropWeight;

            public int Count;
        }

        #endregion

        #region Fields

        public static GsfuDataSerializer Instance
        {
            // Instantiating the prefab returns its component directly; the getter itself does not
            // store it, so _instance is set only by Awake or the setter.
            get
            {
                if (_instance != null)
                {
                    return _instance;
                }

                var prefab = ResourceLoader.Load("Prefabs/GsfuData");
                var go = UnityEngine.Object.Instantiate(prefab) as GameObject;
                return go.GetComponent<GsfuDataSerializer>();
            }

            set { _instance = value; }
        }

        private static GsfuDataSerializer _instance;

        public List<RewardChestInfo> ChestList = new List<RewardChestInfo>();

        [Tooltip("holds all per-level xp req's / level rewards ")]
        public List<LevelingChartInfo> LevelingInfoList  = new List<LevelingChartInfo>();

        public List<MissionRewardInfo> MissionRewardList = new List<MissionRewardInfo>();

        public List<GameObject> RewardPrefabs;

        public GameObject PlaceholderRewardPrefab;

        [Tooltip("used for serializing constants for all possible rewards and their values, sync's with source control")]
        public List<RewardItemInfo> RewardIndex = new List<RewardItemInfo>();

        #endregion

        #region User-generated code

        public RewardItemInfo GetRewardInfoFromName(string itemName)
        {
            for (int i = 0; i < RewardIndex.Count; i++)
            {
                // String.Compare here is case-sensitive, so names must match exactly; with
                // duplicate names the earliest entry wins.
                if (String.Compare(itemName, RewardIndex[i].ItemName) == 0)
                {
                    return RewardIndex[i];
                }
            }
            DebugMelbetix.LogError("Reward by name " + itemName + " not found");
            // On a miss the caller gets a default struct: null ItemName, both flags false and zero
            // shards.
            return new RewardItemInfo();
        }

        public RewardChestInfo GetChestInfoFromName(string chestName)
        {
            for (int i = 0; i < ChestList.Count; i++)
            {
                if (String.Compare(chestName, ChestList[i].TierName) == 0)
                {
                    return ChestList[i];
                }
            }
            DebugMelbetix.LogError("Chest by name " + chestName + " not found");
            return new RewardChestInfo();
        }

        public LevelingChartInfo GetLevelInfo(int luckyLevel)
        {
            // Level 1 maps to index 0; a level below 1 or above the list count throws
            // ArgumentOutOfRangeException.
            return LevelingInfoList[luckyLevel - 1];
        }

        public float GetLevelForXpTotal(int xpTotal)
        {
            LevelingChartInfoPrimitive lastLifeLevelInfo = new LevelingChartInfoPrimitive();
            for (int i = 0; i < LevelingInfoList.Count; ++i)
            {
                LevelingChartInfoPrimitive lifelevelInfo = LevelingInfoList[i].LevelingChartPrimitives;

                // A mismatch is only logged; the loop still uses the row's own Level value in the
                // result.
                if (i + 1 != lifelevelInfo.Level)     //levels are currently 1 indexed
                {
                    DebugMelbetix.LogError("Unexpected level in spreadsheet data.  Expected level " + (i + 1) + " but level is set to " + lifelevelInfo.Level);
                }
                // Between rows the result is the lower level plus the fraction of the gap covered:
                // with level 2 at 100 XP and level 3 at 250, an xpTotal of 175 gives 2 + 75/150 =
                // 2.5. Equal adjacent thresholds never satisfy this test, so the division is never
                // by zero.
                if (i > 0 && xpTotal >= lastLifeLevelInfo.XpNeeded && xpTotal < lifelevelInfo.XpNeeded)
                {
                    return lastLifeLevelInfo.Level + (float) (xpTotal - lastLifeLevelInfo.XpNeeded) / (float) (lifelevelInfo.XpNeeded - lastLifeLevelInfo.XpNeeded);
                }
                lastLifeLevelInfo = lifelevelInfo;
            }

            // At or above the last row's threshold the level is capped at that row's whole Level.
            // An empty list, or an xpTotal below the first row's threshold, falls through to the
            // error and returns 1.
            if (LevelingInfoList.Count > 0 && xpTotal >= lastLifeLevelInfo.XpNeeded)
            {
                return lastLifeLevelInfo.Level;
            }

            DebugMelbetix.LogError("Could not find a level in table for xp total of " + xpTotal);
            return 1;
        }

        /// <summary>
        /// Given a specific chest, add in data if not existing, or replace it if it already does
        /// </summary>
        public void AddOrReplaceChestInfo(RewardChestInfo chestInfo)
        {
            for (int i = 0; i < ChestList.Count; i++)
            {
                // Chests are keyed by TierName, so passing a chest with an existing tier
                // overwrites the first matching entry instead of adding a duplicate.
                if (String.Compare(chestInfo.TierName, ChestList[i].TierName) == 0)
                {
                    ChestList[i] = chestInfo;
                    return;
                }
            }
            // not found, so add it...
            ChestList.Add(chestInfo);
        }

        ///<summary>
        /// Save singleton for this manager 
        ///</summary>
        private void Awake()
        {
            _instance = this;
        }

        #endregion
    }
}
