/*
 * Fills one action-bar cell. It sets the cell's anchored x and its localized action label, adds
 * one cloned icon per binding that has an image, then forces a layout rebuild so Width reflects
 * the new content. Awake hides the template icon, and each SetData destroys the previous clones
 * first.
 */
using UnityEngine;
using I2.Loc;
using System.Collections.Generic;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using Melbetix.SuperLucky.Input;

namespace Melbetix.SuperLucky.UI
{
    public class UIActionBarCell : MonoBehaviour
    {
        [SerializeField]
        Localize _actionText;

        [SerializeField]
        RawImage _actionIcon;

        RectTransform _rectTransform;
        const float MultiIconPadding = 0f;
        List<RawImage> _actionIcons = new List<RawImage>();

        public float Width
        {
            get
            {
                // Sums the cell's own rect width and the width of every icon clone.
                return _rectTransform.sizeDelta.x + _actionIcons.Sum(icon => icon.rectTransform.sizeDelta.x);
            }
        }

        public void SetData(float offsetX, string term, List<InControlExtensions.InControlBindingMetaData> metaDatas, bool showSingleIcon)
        {
            _actionIcons.ForEach(x => Destroy(x.gameObject));
            _actionIcons.Clear();

            // With no metadata, the old icons are already destroyed, and the label, position and
            // layout are left untouched.
            if (metaDatas.Count == 0)
            {
                Melbetix.Unity.Debug.DebugMelbetix.LogError("Failed to SetData because metaData is null");
                return;
            }

            bool isFirstIcon = true;
            float iconOffsetX = 0f;
            foreach (var metaData in metaDatas)
            {
                // Bindings without an image are skipped and do not count as the first icon.
                if (metaData.BindingImage == null)
                {
                    continue;
                }

                GameObject iconObject = Instantiate(_actionIcon.gameObject, _actionIcon.transform.parent);
                iconObject.SetActive(true);
                RawImage icon = iconObject.GetComponent<RawImage>();
                _actionIcons.Add(icon);
                // Icons are placed leftward from x 0: widths 32 then 24 put them at 0 and -32.
                icon.rectTransform.anchoredPosition = new Vector2(iconOffsetX, icon.rectTransform.anchoredPosition.y);
                icon.texture = metaData.BindingImage;
                icon.rectTransform.sizeDelta = metaData.DesiredIconSize;

                // An empty key term blanks the icon's text; otherwise the icon's Localize shows
                // that term.
                if (string.IsNullOrEmpty(metaData.KeyTerm))
                {
                    TextMeshProUGUI textMesh = icon.FindComponent<TextMeshProUGUI>();
                    textMesh.text = string.Empty;
                }
                else
                {
                    Localize localize = icon.FindComponent<Localize>();
                    localize.SetTerm(metaData.KeyTerm,null);
                }

                iconOffsetX -= icon.rectTransform.sizeDelta.x;
                if(isFirstIcon)
                {
                    // The action label is set only once an icon is shown, and it keeps its
                    // secondary term. If no binding has an image, the label keeps its old term.
                    _actionText.SetTerm(term, _actionText.mTermSecondary);
                    isFirstIcon = false;
                    // With showSingleIcon, only the first binding that has an image is shown.
                    if(showSingleIcon)
                    {
                        break;
                    }
                }
            }

            _rectTransform.anchoredPosition = new Vector2(offsetX, _rectTransform.anchoredPosition.y);
            LayoutRebuilder.ForceRebuildLayoutImmediate(_rectTransform);
        }

        void Awake()
        {
            _rectTransform = GetComponent<RectTransform>();
            _actionIcon.gameObject.SetActive(false);
        }
    }
}
