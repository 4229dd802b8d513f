/*
 * Dialogue box button that shows a localized term and forwards its clicks to the callback given in
 * Init.
 */
using I2.Loc;
using System;
using TMPro;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UiDialogueBoxButton : UIButton
    {
        [SerializeField]
        private Localize _localize = null;

        TextMeshProUGUI                     _textContainer = null;
        System.Action                       _onClickedCb = null;

        public void Init(string text, Action onClickedCb)
        {
            _textContainer = GetComponent<TextMeshProUGUI>();
            if (_textContainer != null)
            {
                // The term is set only when a TextMeshProUGUI sits on the same object; the
                // callback is stored either way.
                _localize.SetTerm(text);
            }
            _onClickedCb = onClickedCb;
        }

        protected override void OnClick()
        {
            if (_onClickedCb != null)
            {
                _onClickedCb();
            }
        }
    }
}
