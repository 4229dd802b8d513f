/*
 * On start, resolves a stat tracker and a world map manager from the registry, then builds the
 * end-of-level screen for the checkpoint manager's active level. It shows the level's localized
 * name, then judges each shamrock slot against the level's recorded stats. An earned slot shows
 * its collected object and hides its not-collected one. The first time a slot is earned, its item
 * is recorded in the level stats and the slot's reward stat event is posted.
 */
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Gameplay.Trinkets;
using Melbetix.SuperLucky.StatTracking;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Config;
using System.Collections.Generic;
using TMPro;
using UnityEngine;
namespace Melbetix.SuperLucky.Sequences
{
    public class EndLevelScreenSequence : MonoBehaviour
    {
        [SerializeField] private TextMeshPro _levelNameText; 
        private IStatTracker _statTracker;
        private IWorldMapManager _worldMapManager;
        /// <summary>
        /// Number of slots checked; a slot is skipped unless both object lists reach its index, so
        /// with the default 4 and lists of three, slot 3 is never shown.
        /// </summary>
        [SerializeField] private int _shamrockCount = 4;
        [SerializeField] private List<GameObject> _collectedShamrocks = new List<GameObject>();
        [SerializeField] private List<GameObject> _notCollectedShamrocks = new List<GameObject>();
        [SerializeField] private List<TrinketRewardData> _shamrockRewardData = new List<TrinketRewardData>();

        private void Start()
        {
            _statTracker = TypeRegistry.Resolve<IStatTracker>();
            _worldMapManager = TypeRegistry.Resolve<IWorldMapManager>();
            // Both services must be resolved before this call, because unlocking posts through
            // _statTracker.
            DoEndLevelSequence(CheckpointManager.ActiveLevelName);
        }

        private void DoEndLevelSequence(string sceneName)
        {
            // The record manager's entry supplies the stats checked below; the world map entry is
            // used only for the display name, which becomes empty when none is found.
            SuperLuckyRecordManager.LevelInfo levelInfo = SuperLuckyRecordManager.Instance.GetOrCreateLevelInfo(sceneName);         
            LevelInfo info = _worldMapManager.GetLevelInfo(CheckpointManager.ActiveLevelName);

            if(_levelNameText != null)
            {
                _levelNameText.text = info != null ? info.GetLocalizedName() : string.Empty;
            }
            
            for (int i = 0; i < _shamrockCount; i++)
            {                
                if(i < _collectedShamrocks.Count && i < _notCollectedShamrocks.Count)
					TryUnlockShamrock(levelInfo, i);
            }
        }

        private void TryUnlockShamrock(SuperLuckyRecordManager.LevelInfo levelInfo, int shamrockIndex)
        {
            SuperLuckyLevelStats levelStats = levelInfo.LevelStats;
            bool unlocked = false;

            // Slot 0 is always earned and any index above 3 never is. For slot 2, 100 coins earns
            // it while 99 does not, unless "shamrock3" was already collected.
            switch (shamrockIndex)
            {
                case 0:
                    unlocked = true;
                    break;
                case 1:
                    if (levelStats.HasCollectedItem("shamrock2"))
                    {
                        unlocked = true;
                    }
                    break;
                case 2:
                    if (levelStats.TotalCoins.GetValue() >= 100 || levelStats.HasCollectedItem("shamrock3"))
                    {
                        unlocked = true;
                    }
                    break;
                case 3:
                    if (levelStats.HasCollectedItem("lucky_letter_l")
                        && levelStats.HasCollectedItem("lucky_letter_u")
                        && levelStats.HasCollectedItem("lucky_letter_c")
                        && levelStats.HasCollectedItem("lucky_letter_k")
                        && levelStats.HasCollectedItem("lucky_letter_y"))
                    {
                        unlocked = true;
                    }
                    break;
            }
            UnlockShamrock(levelStats, unlocked, shamrockIndex);
        }

        private void UnlockShamrock(SuperLuckyLevelStats levelStats, bool unlocked, int shamrockIndex)
        {
            if (unlocked)
            {
                _collectedShamrocks[shamrockIndex].SetActive(true);
                _notCollectedShamrocks[shamrockIndex].SetActive(false);

                // Item names are one-based, so slot 2 stores "shamrock3", the same item slot 2
                // checks above; once earned by coins it stays earned on later runs. This check
                // keeps the reward event from being posted twice.
                if (!levelStats.HasCollectedItem("shamrock" + (shamrockIndex + 1)))
                {
                    levelStats.CollectItem("shamrock" + (shamrockIndex + 1));
                    _statTracker.ForcePostStatEvent(_shamrockRewardData[shamrockIndex].StatEventOnCollect.GetCopyOfStatEvent(), string.Empty);
                }
                
            }
            else
            {
                _collectedShamrocks[shamrockIndex].SetActive(false);
                _notCollectedShamrocks[shamrockIndex].SetActive(true);
            }
        }
    }
}
