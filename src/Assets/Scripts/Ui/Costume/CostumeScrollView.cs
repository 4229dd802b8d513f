/*
 * Shows player costumes in a scrolling carousel and reports the costume the carousel settles on.
 * UpdateData sorts the costumes, sizes the cell data and scroll controller, then RefreshData fills
 * each cell with image, price and unlock state. UpdateData must run before RefreshData or
 * SelectedCostume are used. Selection changes are requested through ScrollTo, and _selectedIndex
 * only changes when the controller's OnItemSelected callback arrives, which also raises
 * OnCostumeChanged.
 */
using System;
using System.Linq;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.DownloadableContent;
using Melbetix.SuperLucky.Player;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI.Extensions;

namespace Melbetix.SuperLucky.Ui.Costume
{
    public class CostumeScrollView : FancyScrollView<CostumeCellDto>
    {
        const float ScrollSpeed = 0.5f;

        [Tooltip("Event that fires when selected costume changes")]
        public CostumeSelectionChangedEvent OnCostumeChanged;

        [SerializeField] private ScrollPositionController _scrollPositionController;

        private int _selectedIndex;

        private Melbetix.SuperLucky.Player.PlayerCostume[] _availableCostumes;

        public PlayerCostume SelectedCostume
        {
            get
            {
                return _availableCostumes[_selectedIndex];
            }
            set
            {
                // Array.IndexOf gives -1 for a costume not in the array, and a duration of 0 makes
                // the scroll jump without animating.
                _selectedIndex = Array.IndexOf(_availableCostumes, value);
                SelectItem(_selectedIndex, true);
            }
        }

        public void MoveSelection(int delta)
        {
            // This builds on the last index the controller reported, so a call made before
            // OnItemSelected fires moves from the old index.
            SelectItem(_selectedIndex + delta, false);
        }

        private void SelectItem(int i, bool instant)
        {
            _scrollPositionController.ScrollTo(i, instant ? 0 : ScrollSpeed);
        }

        public void UpdateData(PlayerCostume[] costumes)
        {
            // OrderBy on a bool puts false first, so costumes with a secret blackboard requirement
            // come before those without. Ties are then sorted by DLC requirement and then by
            // hub-index requirement.
            _availableCostumes = costumes.OrderBy(x => string.IsNullOrEmpty(x.BlackboardSecretRequirement))
                                         .ThenBy(x => x.DlcUnlockedRequirement)
                                         .ThenBy(x => x.HubIndexUnlockedRequirement)
                                         .ToArray();

            // Starts from default cell values, one per costume, which RefreshData then fills; this
            // keeps its loop bounds matching the costume array.
            cellData = new System.Collections.Generic.List<CostumeCellDto>(new CostumeCellDto[_availableCostumes.Length]);
            _scrollPositionController.SetDataCount(cellData.Count);
            RefreshData();
        }

        public void RefreshData()
        {
            for (int i = 0; i < cellData.Count; i++)
            {
                var raw = _availableCostumes[i];
                var cell = cellData[i];
                cell.PreviewImage = raw.PreviewImage;
                cell.Price = raw.Price;
                cell.CurrentState = GetUnlockState(raw);
                cellData[i] = cell;
            }
            UpdateContents();
        }

        private void Awake()
        {
            base.Awake();
            _scrollPositionController.OnUpdatePosition.AddListener(UpdatePosition);
            _scrollPositionController.OnItemSelected.AddListener(UpdateItemSelected);
        }

        private void UpdateItemSelected(int index)
        {
            _selectedIndex = index;
            if (OnCostumeChanged != null)
            {
                OnCostumeChanged.Invoke(_availableCostumes[index]);
            }
        }

        private CostumeCellDto.State GetUnlockState(PlayerCostume costume)
        {
            // A costume is Undiscovered when not unlocked, Locked when unlocked but not owned, and
            // Owned otherwise.
            if (costume.UnlockStatus.Result != UnlockTracking.UnlockableContentManager.UnlockResultType.Unlocked)
            {
                return CostumeCellDto.State.Undiscovered;
            }
            else if (!PlayerCostumeManager.Instance.DoesPlayerOwnCostume(costume))
            {
                return CostumeCellDto.State.Locked;
            }
            else
            {
                return CostumeCellDto.State.Owned;
            }
        }

        [Serializable]
        public class CostumeSelectionChangedEvent : UnityEvent<PlayerCostume>
        {
        }
    }
}
