using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gsfu;
using Melbetix.SuperLucky.Records;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Triggerable
{
    // The end-of-level sequence of the mega coin (the other half of LevelEndingCoin): the coin of this run (gold on a
    // first completion, silver after) rises over Lucky and plays, its XP is added to the profile's "LuckyXp" with a
    // celebration for every Lucky level it reaches in the leveling chart, and the score screen is loaded (GameHook saves
    // the level there), going on to _levelToTransitionTo.
    public partial class LevelEndingCoin
    {
        public const string XpStatKey = "LuckyXp";
        private const string CoinCollectTrigger = "Collect";
        private const float CoinShowTime = 1.5f;
        private const float CelebrationTime = 1f;

        private IEnumerator RunEndOfLevelSequence()
        {
            // The coin array must be ordered like the coin type's values, since the cast value is
            // used as the index.
            MegaCoin coin = _coins[(int)_coinType];
            if (PlayerController.Instance != null)
                coin.Coin.transform.position = PlayerController.Instance.transform.position + Vector3.up * _coinHeightAboveLucky;
            if (coin.Animator != null)
                coin.Animator.SetTrigger(CoinCollectTrigger);
            yield return new WaitForSeconds(CoinShowTime);

            _levelsAttained = new List<GsfuDataSerializer.LevelingChartInfo>();
            var records = SuperLuckyRecordManager.Instance;
            if (records != null && records.ProfileStatManager != null)
            {
                RecordStatManager.Stat xp = records.ProfileStatManager.SetupStat(XpStatKey, records.ProfileStatManager.DiskStats);
                // Read before the increment, so the level before this coin's XP can be found.
                int xpBefore = xp.GetIntValue();
                xp.Increment(coin.XpReward);
                var chart = GsfuDataSerializer.Instance;
                if (chart != null && chart.LevelingInfoList.Count > 0)
                {
                    int levelBefore = (int)chart.GetLevelForXpTotal(xpBefore);
                    int levelAfter = (int)chart.GetLevelForXpTotal(xp.GetIntValue());
                    // Celebrates each level crossed, one second apart: going from level 2 to level
                    // 4 plays levels 3 and 4. Nothing plays when the level is unchanged.
                    for (int level = levelBefore + 1; level <= levelAfter; level++)
                    {
                        CelebrateNewLevel(level);
                        yield return new WaitForSeconds(CelebrationTime);
                    }
                }
            }

            // Reached even without records, so the score screen still loads.
            if (GameHook.Instance != null)
                GameHook.Instance.LoadScoreScreen(_levelToTransitionTo);
        }
    }
}
