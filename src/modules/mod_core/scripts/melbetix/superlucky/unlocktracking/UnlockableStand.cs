/*
 * A scene object that unlocks once, when its shared trigger fires after the player has collected
 * enough shamrocks, and shows one of three objects for the locked, unlockable and unlocked states.
 * Start works out readiness from the hub's shamrock total, registers with the record system for
 * disk saving, shows the requirement in text and starts listening for the trigger. Only the
 * unlocked flag is saved, while readiness is worked out again on every Start. On unlock the stand
 * writes its record, updates the objects, asks for a disk save and plays the effect.
 */
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Ui;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.UnlockTracking
{
    public class UnlockableStand : MonoBehaviour, ISerializeToObjectTable
    {
        /// <summary>
        /// The stand is ready when the collected total is at least this value, so a value of 0
        /// makes it ready whenever HubDoorsManager exists.
        /// </summary>
        [SerializeField] private int _shamrockCountRequirement;
        [SerializeField] private TMPro.TextMeshPro[] _shamrockCountText;
        [SerializeField][Melbetix.SuperLucky.EditorHelpers.SharedTrigger(VisualLinkType.Trigger)] string _unlockTrigger;
        [SerializeField] EffectData _unlockEffect;

        [SerializeField][Tooltip("On when we're locked.")] GameObject _objectToActivateWhileLocked;
        [SerializeField][Tooltip("On when we're already unlocked.")] GameObject _objectToActiveWhileUnlocked;
        [SerializeField][Tooltip("On when we're ready to be unlocked but not unlocked yet.")] GameObject _objectToActivateWhileUnlockable;

        /// <summary>
        /// The only field that goes through SerializeToObjectTable.
        /// </summary>
        private bool _wasUnlocked;
        /// <summary>
        /// Not saved. It stays false when HubDoorsManager is missing, so the stand can then never
        /// unlock.
        /// </summary>
        private bool _isReadyToBeUnlocked;
        private RecordElement _record;

        public void SerializeToObjectTable(Records.ObjectTable.AccessStream stream)
        {
            stream.Serialize(ref _wasUnlocked);

            if (!stream.IsWriting)
            {
                // After a load, the shown objects are updated to match the restored flag.
                RefreshObjects();
            }
        }

        private void SetShamrockCountText(string text)
        {
            for (int i = 0; i < _shamrockCountText.Length; ++i)
            {
                TMPro.TextMeshPro tmpro = _shamrockCountText[i];
                if (tmpro == null)
                {
                    continue;
                }
                tmpro.text = text;
            }
        }
	
	    /// <summary>
	    /// The unlockable object is on only while the stand is still locked and the shamrock
	    /// requirement is met.
	    /// </summary>
	    private void RefreshObjects()
        {
            if (_objectToActiveWhileUnlocked != null)
            {
                _objectToActiveWhileUnlocked.SetActive(_wasUnlocked);
            }
            if (_objectToActivateWhileLocked != null)
            {
                _objectToActivateWhileLocked.SetActive(!_wasUnlocked);
            }
            if (_objectToActivateWhileUnlockable != null) {
                _objectToActivateWhileUnlockable.SetActive(!_wasUnlocked && _isReadyToBeUnlocked);
            }
        }

        /// <summary>
        /// Repeat triggers and triggers that arrive before the requirement is met are ignored.
        /// </summary>
        private void OnUnlockTrigger()
        {
            if (_wasUnlocked) {
                return;
            }

            if(!_isReadyToBeUnlocked) {
                return;
            }

            _wasUnlocked = true;
            // The new flag is pushed into the record before the disk save is requested, so that
            // save includes it.
            _record.SerializeToTable();
            RefreshObjects();

            if(SuperLuckyRecordManager.Instance != null) {
                SuperLuckyRecordManager.Instance.DoDelayedDiskOnlySave();
            }

            // The effect is placed at the unlocked object's position, so it is skipped when that
            // object is missing.
            if (_objectToActiveWhileUnlocked != null && _unlockEffect != null)
            {
                _unlockEffect.DoEffects(_objectToActiveWhileUnlocked.transform.position);
            }
        }

        private void Start()
        {
            if (HubDoorsManager.Instance != null)
            {
                _isReadyToBeUnlocked = HubDoorsManager.Instance.GetTotalCollectedShamrocksInGame() >= _shamrockCountRequirement;
            }

			// The returned record is kept for OnUnlockTrigger to write the unlock.
			_record = RecordRootComponent.RegisterAttachedElement(this, RecordPermanence.Disk, RecordPermanence.Disk);
            // The requirement text is written only while the stand is still locked.
            if (!_wasUnlocked)
            {
                SetShamrockCountText(_shamrockCountRequirement.ToString());
            }
            SharedTrigger.Listen(this, OnUnlockTrigger, _unlockTrigger);
            RefreshObjects();
        }

        private void OnDrawGizmos()
        {
            VisualLinkManager.DrawInputTrigger(_unlockTrigger, this);
        }
    }
}
