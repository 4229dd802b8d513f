/*
 * Button that asks for confirmation and, on yes, deletes the save, unloads the record manager and
 * broadcasts a SaveDeleted event.
 */
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Storage;
using static Melbetix.SuperLucky.UserManagement.TitleScreen;
using Melbetix.Unity.Config;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class UiDeleteSaveFile : UIButton
    {
        [SerializeField]
        private string _descriptionLocTerm = "TitleScreen_Warning_Message";
        [SerializeField]
        private string _cancelLocTerm = "dialog_no";
        [SerializeField]
        private string _confirmLocTerm = "dialog_yes";

        protected override void OnClick()
        {
            base.OnClick();

            // Showing again would reuse an open dialog and replace its callbacks, so clicks are
            // ignored while any dialog is active, including one still shrinking closed.
            if (UiDialogueBox.IsDialogueActive())
            {
                // Dialog already active, don't do anything.
                return;
            }
            UiDialogueBox.ShowDialogue(_descriptionLocTerm, _confirmLocTerm, _cancelLocTerm, OnConfirm, OnCancel);
        }

        void OnConfirm()
        {
            var storageMgr = TypeRegistry.Resolve<IStorageManager>();
            if (storageMgr != null)
            {
                // The event is sent after the records are unloaded, so its handlers run with the
                // records already unloaded. If there is no storage manager, all three steps are
                // skipped.
                storageMgr.DeleteSave();
                SuperLuckyRecordManager.Instance.Unload();
                ApplicationEvents.Node.SendExplicitEvent(new SaveDeleted());
            }
        }

        void OnCancel()
        {
        }
    }
}
