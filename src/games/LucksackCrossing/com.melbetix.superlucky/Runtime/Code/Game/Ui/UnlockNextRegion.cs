/*
 * Unlocks a chosen region in the save records at one of three moments picked in the inspector: on
 * Start, each time the object is enabled, or when a named shared trigger fires. The region reaches
 * the record manager as the enum member's name, so renaming a Region member changes the string it
 * receives.
 */
using UnityEngine;
using Melbetix.SuperLucky.Records;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.EditorHelpers;

namespace Melbetix.SuperLucky.Ui
{
    public class UnlockNextRegion : MonoBehaviour
    {

        [SerializeField]
        private Region regionToUnlock;

        [SerializeField]
        private StartType _startType;

        [SerializeField, SharedTrigger(VisualLinkType.Trigger, true)]
        private string _triggerToListenFor;

        private enum StartType
        {
            Start,
            Enable,
            Trigger,
        }

        private enum Region
        {
            VeggieVillage,
            HolidayCanyon,
            MostlyGhostly,
        }

        private static void UnlockRegion(Region region)
        {
            SuperLuckyRecordManager.Instance.UnlockRegion(region.ToString());
        }

        private void Start()
        {
            // The listener is registered whatever the start type. OnTriggerActivated unlocks only
            // when the type is Trigger and a trigger name is set.
            SharedTrigger.Listen(this, OnTriggerActivated, _triggerToListenFor);

            if(_startType == StartType.Start)
            {
                UnlockRegion(regionToUnlock);
            }
        }

        private void OnEnable()
        {
            if(_startType == StartType.Enable)
            {
                UnlockRegion(regionToUnlock);
            }
        }

        private void OnTriggerActivated()
        {
            if (!string.IsNullOrEmpty(_triggerToListenFor) && _startType == StartType.Trigger )
            {
                UnlockRegion(regionToUnlock);
            }
        }
    }
}
