/*
 * Shows whether one collectible item has been collected, and keeps a static registry so other code
 * can show or hide the indicator by item ID. Start registers the component under its ID. Show
 * looks that entry up and either refreshes the visuals from the level records or hides them.
 * Enabling the object can refresh and then hide it, depending on its flags.
 */
using Melbetix.SuperLucky.Records;
using Melbetix.Unity.Debug;

using System.Collections.Generic;
using TMPro;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UiCollectedItem : MonoBehaviour
    {
        [SerializeField]
        private bool _overrideExistingInstances	= false;
        [SerializeField]
        private bool _disableVisualOnStart		= false;
        
        [SerializeField]
        private string      _itemID = null;
        
        [SerializeField]
        private bool		_automaticShow = true;
        
        [SerializeField]
        Animator            _animator = null;
        [SerializeField]
        private GameObject  _notCollectedVisual = null;
        [SerializeField]
        private GameObject  _collectedVisual = null;

        [SerializeField]
        private TextMeshPro _collectedText = null;
        [SerializeField]
        private TextMeshPro _totalText = null;

        private bool        _collected = false;

        /// <summary>
        /// Keyed by item ID. An entry appears only once the item's Start has run, so Show for an ID
        /// not yet registered is silently ignored.
        /// </summary>
        static Dictionary<string, UiCollectedItem> uiCollectedItems = new Dictionary<string, UiCollectedItem>();

        public string ItemID
        {
            get { return _itemID; }
        }
        
        public static void Show(string ItemID, bool show)
        {
            if(uiCollectedItems.ContainsKey(ItemID))
            {
                uiCollectedItems[ItemID].ShowInternal(show);
            }
        }
        
        private void ShowInternal(bool show)
        {
            if(show)
            {
                UpdateVisual();
            }
            else
            {
                DisableVisual();
            }
        }	

        public void Start()
        {
            // _itemID defaults to null, and Dictionary throws on a null key, so every instance
            // needs an ID set.
            if (uiCollectedItems.ContainsKey(_itemID))
            {		
                // Unity's == reports a destroyed component as null, so a stale entry left by a
                // destroyed item is replaced even without the override flag. Otherwise the first
                // instance to register keeps the slot.
                if (_overrideExistingInstances || uiCollectedItems[_itemID] == null)
                {
                    uiCollectedItems[_itemID] = this;
                }
            }
            else
            {
                uiCollectedItems.Add(_itemID, this);
            }
        }
        
        public void UpdateVisual()
        {
            _collected = SuperLuckyRecordManager.Instance.LevelStats.HasCollectedItem(_itemID);

            if(_animator != null)
            {
                // ScaleOut is cleared first so that a hiding done earlier by DisableVisual is
                // undone before Action plays.
                _animator.SetBool("ScaleOut", false);
                _animator.SetTrigger("Action");
            }

            if (_notCollectedVisual != null)
            {
                _notCollectedVisual.SetActive(!_collected);
            }
            if (_collectedVisual != null)
            {
                _collectedVisual.SetActive(_collected);
            }
        }
        
        void DisableVisual()
        {
            if (_animator != null)
            {
                // With an animator, only the ScaleOut flag changes. The visual objects keep their
                // active state, and the hiding is left to the animation.
                _animator.SetBool("ScaleOut", true);
            }
            else
            {
                if (_notCollectedVisual != null)
                {
                    _notCollectedVisual.SetActive(false);
                }
                if (_collectedVisual != null)
                {
                    _collectedVisual.SetActive(false);
                }
            }
        }

        void OnEnable()
        {
            if(_automaticShow)
            {
                UpdateVisual();
            }
            // This runs after the automatic show, so with both flags set the item ends hidden or
            // scaling out.
            if(_disableVisualOnStart)
            {
                DisableVisual();
            }
        }
    }
}
