/*
 * A player-triggered collectable identified by CollectableName. Start checks that name: when it is
 * set, a coroutine is started, and when it is missing, an error naming the object is logged.
 * LastCollected is not a plain static field; both its getter and its private setter go through the
 * StaticVariables object returned by InstanceData.Get.
 */
using System;
using System.Collections;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Debug;
using UnityEngine;


namespace Melbetix.SuperLucky.Gameplay.Triggerable
{
    public class SpecialCollectable : TriggerOnPlayerTrigger
    {
        private class StaticVariables
        {
            /// <summary>
            /// Holds the LastCollected value, reached only through
            /// InstanceData.Get&lt;StaticVariables&gt;() in the property below.
            /// </summary>
            public string LastCollected;
        }

        public static string LastCollected
        {
            get { return InstanceData.Get<StaticVariables>().LastCollected; }
            private set { InstanceData.Get<StaticVariables>().LastCollected = value; }
        }

        public string CollectableName;
        public GameObject ReplacementPrefabIfCollected;
        public bool MakesPlayerHappy = true;

        IEnumerator WaitForLevelSettingsThenDeactivateIfCollected()
        {
            throw new NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
        }

        private void Start()
        {
            // IsNullOrEmpty treats both null and "" as missing, so either one goes to the error
            // branch and no coroutine is started.
            if (!string.IsNullOrEmpty(CollectableName))
            {
                StartCoroutine(WaitForLevelSettingsThenDeactivateIfCollected());
            }
            else
            {
                DebugMelbetix.LogError("Collectable on " + name + " does not have a CollectableName!");
            }
        }

        protected override void OnPlayerEnter(PlayerController player)
        {
            throw new NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
        }
    }

}
