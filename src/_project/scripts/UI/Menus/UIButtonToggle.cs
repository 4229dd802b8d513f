/*
 * Base for menu buttons that flip a boolean and show an on or off localized label. Derived classes
 * load the value from persistence on every enable and store each change. The base hooks do
 * nothing, so here the state lives only in memory.
 */
using UnityEngine;
using TMPro;
using I2.Loc;

namespace Melbetix.SuperLucky.Ui
{
    public class UIButtonToggle : UIButton
    {
        protected bool _toggleState;

        [SerializeField]
        private TextMeshPro _label;

        [SerializeField]
        private string _onLocTerm;

        [SerializeField]
        private string _offLocTerm;

        private Localize _loc;

        public bool Value
        {
            get { return _toggleState; }
            // Setting Value updates the label and persists the value, like a click but without the
            // base click handling.
            set
            {
                _toggleState = value;
                UpdateLocalizedString();
                ChangePersistentSettings(_toggleState);
            }
        }

        protected override void OnClick()
        {
            const bool invertToggle = true;
            base.OnClick();
            // XOR with true flips the state.
            _toggleState = _toggleState ^ invertToggle;
            UpdateLocalizedString();
            ChangePersistentSettings(_toggleState);
        }

        virtual protected void UpdateToggleStateFromPersistence()
        {
            
        }

        void UpdateLocalizedString()
        {
            // The label may have no Localize component, and _loc is null before the first
            // OnEnable; in either case the text is left as it is.
            if (_loc != null)
            {
                _loc.SetTerm(_toggleState ? _onLocTerm : _offLocTerm);
            }
        }

        void OnEnable()
        {
            UpdateToggleStateFromPersistence();
            _loc = _label.GetComponent<Localize>();
            UpdateLocalizedString();
        }

        void OnDisable()
        {
            
        }

        virtual protected void ChangePersistentSettings(bool value)
        {

        }
    }
}
