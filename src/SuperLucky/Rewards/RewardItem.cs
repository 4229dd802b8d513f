/*
 * Ties a reward item's info to the PresentRewardController on the same object; dispensing throws,
 * and unlocking hands off to that controller's Collect.
 */
using Melbetix.SuperLucky.StatTracking;
using Melbetix.Unity.Config;
using System;
using UnityEngine;
using static Melbetix.SuperLucky.Gsfu.GsfuDataSerializer;

namespace Melbetix.SuperLucky.Rewards
{
    /// <summary>
    /// Unity adds a PresentRewardController alongside this component, so the lookup in Unlock
    /// normally finds one.
    /// </summary>
    [RequireComponent(typeof(PresentRewardController))]
    public class RewardItem : MonoBehaviour
    {
        public RewardItemInfo Info;

        public void DispenseReward(int numToDispense)
        {
            throw new NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
        }

        void Unlock()
        {
            var rewardController = GetComponent<PresentRewardController>();
            if (rewardController != null)
            {
                // Collect throws NotImplementedException, so this call ends Unlock with that
                // exception.
                rewardController.Collect();
            }
        }
    }
}
