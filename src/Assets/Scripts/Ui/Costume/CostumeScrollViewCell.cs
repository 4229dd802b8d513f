/*
 * Draws one costume carousel cell. UpdateContent shows the cell's price, puts its preview on four
 * images and triggers its unlock-state animation. UpdatePosition poses the cell by freezing a
 * scroll animation at the carousel position.
 */
using Melbetix.SuperLucky.Player;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

namespace Melbetix.SuperLucky.Ui.Costume
{
    public class CostumeScrollViewCell : FancyScrollViewCell<CostumeCellDto>
    {
        [SerializeField] private Animator _scrollAnimator = null;
        [SerializeField] private TextMeshProUGUI _price = null;
        [SerializeField] private RawImage _previewImage = null;
        [SerializeField] private RawImage _previewImageBg = null;
        [SerializeField] private RawImage _previewImageLocked = null;
        [SerializeField] private RawImage _previewImageLockedBg = null;
        [SerializeField] private Animator _stateAnimator = null;

        private readonly int _scrollTriggerHash = Animator.StringToHash("scroll");

        private void Start()
        {
            // Stretches the cell to fill its parent and clears its offset before the first pose at
            // position 0.
            var t = transform as RectTransform;
            t.anchorMax = Vector2.one;
            t.anchorMin = Vector2.zero;
            t.anchoredPosition3D = Vector3.zero;
            UpdatePosition(0);
            // Each of these images gets its own copy of its material, because UpdateContent sets
            // mainTexture on the material and a shared one would show the same texture in every
            // cell.
            _previewImageBg.material = new Material(_previewImageBg.material);
            _previewImageLocked.material = new Material(_previewImageLocked.material);
            _previewImageLockedBg.material = new Material(_previewImageLockedBg.material);
        }

        public override void UpdateContent(CostumeCellDto itemData)
        {
            // A price of 0 leaves the label blank; for example, 25 shows "x25".
            if (itemData.Price == 0)
            {
                _price.text = string.Empty;
            }
            else
            {
                _price.text = "x" + itemData.Price;
            }

            _previewImage.texture = itemData.PreviewImage;
            _previewImage.SetAllDirty();

            _previewImageBg.material.mainTexture = itemData.PreviewImage;
            _previewImageBg.SetAllDirty();
            _previewImageLocked.material.mainTexture = itemData.PreviewImage;
            _previewImageLocked.SetAllDirty();
            _previewImageLockedBg.material.mainTexture = itemData.PreviewImage;
            _previewImageLockedBg.SetAllDirty();

            _stateAnimator.SetTrigger(itemData.CurrentStateAnimTrigger);
        }

        public override void UpdatePosition(float position)
        {
            // Plays the state at normalized time position (0 start, 1 end) on every layer. Speed
            // is set to 0 so the pose holds at that time until the next call.
            _scrollAnimator.Play(_scrollTriggerHash, -1, position);
            _scrollAnimator.speed = 0;
        }
    }
}
