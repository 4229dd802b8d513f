using System;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Gameplay.Tracking;
using Melbetix.SuperLucky.QuestSystem;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.UnlockTracking;
using TMPro;
using UnityEngine;
using System.Collections;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Config;
using Melbetix.SuperLucky.Gsfu;

namespace Melbetix.SuperLucky.Rewards
{
    public class PresentRewardController : TriggerOnPlayerTrigger
    {
        public string ActionTrigger = "Action";

        public const string HadCollectedPrefix = "had_in_room_"; // Used by custom code to Reset these states for non real levels.

        public GameObject ObjectToHide;

        public GameObject ObjectToShow;

        public Animator PresentAnimator;

        /// <summary>
        /// Note for Prefabs used by rewards, the object's name should be the same as the PresentID. This name is used to save whether the has been collected.
        /// </summary>
        public string PresentID;

        /// <summary>
        /// If it should be shown everytime and never disappear
        /// </summary>
        public bool AlwaysCollected = false;

        /// <summary>
        /// When true, only checks if the present is in the game state stats, which contains the data for the current active level.
        /// When false, checks ProfileStats recursively
        /// </summary>
        public bool OnlyCheckCollectedInActiveLevel = false;


        bool _triggered;
        bool _show;

        void CheckStatus()
        {
            throw new NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
        }

        protected override void OnPlayerEnter(PlayerController player)
        {
            if (! _show || _triggered)
                return;

            _triggered = true;

            // Trigger animation
            if (PresentAnimator != null)
            {
                PresentAnimator.SetTrigger(ActionTrigger);
            }

            throw new NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
        }

        /// <summary>
        /// Will remove the present from the idle state, presumably after arriving at the aggregate screen
        /// </summary>
        public void Collect()
        {
            throw new NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
        }

        System.Collections.IEnumerator Start()
        {
            while (CameraMotor.Instance == null)
            {
                yield return null;
            }

            CheckStatus();
        }
    }
}
