/*
 * Shows a pre-level screen when a shared trigger fires, then arms or disarms the door's
 * level-loading sequence once the player answers. Start copies the sequence's target level as the
 * default name to show and begins listening. UpdatePreScreenLevelString can replace that name
 * before the trigger fires.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Sequences;
using Melbetix.SuperLucky.WorldMap;
using Melbetix.Unity.Events;
using System.Collections;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
    public class ShowPreLevelScreen : MonoBehaviour
    {
        [SerializeField, SharedTrigger(VisualLinkType.Trigger, false)]
        private string _screenTrigger;

        [SerializeField]
        private LoadLevelSequence _doorPortalLoadLevelSequence;

        private string _levelToTransitionTo;

        private void OnShowScreenTrigger()
        {
            // The screen is only shown while a hub doors manager exists; otherwise the trigger is
            // ignored.
            if (HubDoorsManager.Instance != null)
            {
                StartCoroutine(DisplayScreen());
            }
        }

        private IEnumerator DisplayScreen()
        {
            UiPreLevelScreen.ShowLevel(_levelToTransitionTo);

            // Polls once per frame, so if the result stays None the coroutine keeps waiting.
            while (UiPreLevelScreen.GetLastShowResult() == UiPreLevelScreen.ShowLevelResult.None)
            {
                yield return null;
            }

            // Cancel disables the load sequence and StartLevel enables it; any other result leaves
            // it as it was.
            if (UiPreLevelScreen.GetLastShowResult() == UiPreLevelScreen.ShowLevelResult.Cancel)
            {
                _doorPortalLoadLevelSequence.enabled = false;
                yield break;
            }
            else if(UiPreLevelScreen.GetLastShowResult() == UiPreLevelScreen.ShowLevelResult.StartLevel)
            {
                _doorPortalLoadLevelSequence.enabled = true;
            }
        }

        public void UpdatePreScreenLevelString(string levelName)
        {
            _levelToTransitionTo = levelName;
        }

        private void Start()
        {
            _levelToTransitionTo = _doorPortalLoadLevelSequence.TransitionToLevel;

            Melbetix.Unity.Events.SharedTrigger.Listen(this, OnShowScreenTrigger, _screenTrigger, -1f);
        }
    }
}
