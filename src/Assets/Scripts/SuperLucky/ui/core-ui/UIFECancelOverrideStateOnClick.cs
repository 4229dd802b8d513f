using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Input;
using static Melbetix.SuperLucky.UserManagement.TitleScreen;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UIFECancelOverrideStateOnClick : UIButton
    {
        [SerializeField]
        private UIWorldPreviewer _uiWorldPreviewer;

        protected override void Start()
        {
            base.Start();
            Events.RegisterEventHandler<UISelectEvent>(OnSelectEvent);
        }

        private void OnDisable()
        {
            // Force the level preview to not be showing if this button goes away.
            if(_uiWorldPreviewer != null)
            {
                _uiWorldPreviewer.ChangeToDefault();
            }
        }

        private void OnSelectEvent(UISelectEvent e)
        {
            // We may have just been selected without focus.
            if(!GlobalInputManager.HasFocus(this))
            {
                return;
            }
            
            // When exiting, make sure we exit to the default level.
            if(e.Selected && _uiWorldPreviewer != null)
            {
                _uiWorldPreviewer.ChangeToDefault();
            }
        }

        protected override void OnClick()
        {
            base.OnClick();
            
            ApplicationEvents.Node.SendExplicitEvent<CancelOverrideStateEvent>(new CancelOverrideStateEvent());
        }
    }
}
