/*
 * Turns a reward name into a spawned reward object. PrepareChest resolves the name through the
 * shared GsfuDataSerializer instance into chest info or single item info. OpenChest then picks a
 * loot-table entry by weight for a chest, maps the item info to a prefab by its position in
 * RewardIndex, instantiates it and has its RewardItem dispense the count. PrepareChest must run
 * first, from Start when Reward is set in the inspector or from a caller.
 */
using Melbetix.SuperLucky.Gsfu;
using System;
using System.Linq;
using UnityEngine;
using static Melbetix.SuperLucky.Gsfu.GsfuDataSerializer;

namespace Melbetix.SuperLucky.Rewards
{
    public class RewardChest : MonoBehaviour
    {
        [Tooltip("Must be set to the TierName of the matching type in the spreadsheet")]
        public string Reward;
        public int RewardCount = 1;
        private GsfuDataSerializer.RewardChestInfo _rewardChestInfo;
        private GsfuDataSerializer.RewardItemInfo _rewardItemInfo;

        private void Start()
        {
            if (!String.IsNullOrEmpty(Reward))
            {
                PrepareChest();
            }
        }

        /// <summary>
        /// A null reward keeps the current Reward and RewardCount; a non-null one replaces both, so
        /// rewardCount only applies alongside a name.
        /// </summary>
        public void PrepareChest(string reward = null, int rewardCount = 1)
        {
            if (reward != null)
            {
                Reward = reward;
                RewardCount = rewardCount;
            }

            GsfuDataSerializer dataSerializer = GsfuDataSerializer.Instance;
            if (Reward.EndsWith("Chest"))
            {
                _rewardChestInfo = dataSerializer.GetChestInfoFromName(Reward);
            }
            else
            {
                _rewardItemInfo = dataSerializer.GetRewardInfoFromName(Reward);
            }
        }

        /// <summary>
        /// Chest info takes precedence over item info: when set, the picked entry supplies both the
        /// item and the count.
        /// </summary>
        public GameObject OpenChest()
        {
            GsfuDataSerializer dataSerializer = GsfuDataSerializer.Instance;

            RewardItemInfo rewardInfo = _rewardItemInfo;
            int numToBeRewarded = RewardCount;

            if (_rewardChestInfo != null)
            {
                PerChestItemInfo pickedItem = DecideReward();
                rewardInfo = dataSerializer.GetRewardInfoFromName(pickedItem.RewardItemName);
                numToBeRewarded = pickedItem.Count;
            }

            bool isPlaceholder = false;
            int index = dataSerializer.RewardIndex.IndexOf(rewardInfo);
            GameObject prefabToLoad = null;

            // RewardPrefabs lines up with RewardIndex by position; an item not found (index -1) or
            // past the end of the prefab list falls back to the placeholder.
            if (index >= 0 && index < dataSerializer.RewardPrefabs.Count)
            {
                prefabToLoad = dataSerializer.RewardPrefabs[index];
            }

            if (prefabToLoad == null)
            {
                prefabToLoad = dataSerializer.PlaceholderRewardPrefab;
                isPlaceholder = true;
            }
            var item = Instantiate(prefabToLoad);

            // The placeholder is filled in from the item info, including its PresentID and a
            // visible label showing the item name.
            if (isPlaceholder)
            {
                item.GetComponent<RewardItem>().Info = rewardInfo;
                item.GetComponent<PresentRewardController>().PresentID = rewardInfo.ItemName;
                item.GetComponentInChildren<TMPro.TextMeshPro>().text = rewardInfo.ItemName;
            }
            item.GetComponent<RewardItem>().DispenseReward(numToBeRewarded);

            return item;
        }

        /// <summary>
        /// Weighted pick: with eligible weights 3 and 1 the total is 4 and Random.Range yields 0 to
        /// 3. A draw of 0, 1 or 2 is covered by the first entry's cumulative 3, while a draw of 3
        /// picks the second.
        /// </summary>
        private PerChestItemInfo DecideReward()
        {

            var rewardOptions = new System.Collections.Generic.List<PerChestItemInfo>();

            int totalWeight = 0;

            for (int i = 0; i < _rewardChestInfo.ChestLootTable.Count; i++)
            {
                if (AddRewardToLottery(_rewardChestInfo.ChestLootTable[i].RewardItemName))
                {
                    rewardOptions.Add(_rewardChestInfo.ChestLootTable[i]);
                    totalWeight += _rewardChestInfo.ChestLootTable[i].DropWeight;
                }

            }

            int lottery = UnityEngine.Random.Range(0, totalWeight);

            int cumulativeWeight = 0;
            for (int i = 0; i < rewardOptions.Count; i++)
            {
                cumulativeWeight += rewardOptions[i].DropWeight;
                if (cumulativeWeight > lottery) { return rewardOptions[i]; }
            }

            // Reached only when no running weight exceeds the draw, such as when there are no
            // eligible entries or all weights are zero.
            Melbetix.Unity.Debug.DebugMelbetix.LogError("Reward undecided, lottery failed");
            return new PerChestItemInfo();
        }

        private bool AddRewardToLottery(string rewardName)
        {
            throw new NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
        }
    }
}
