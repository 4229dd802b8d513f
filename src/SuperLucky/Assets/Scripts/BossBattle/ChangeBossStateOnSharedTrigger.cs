/*
 * Switches the BossBattleManager on the same GameObject to a configured state whenever the
 * configured shared trigger fires.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public class ChangeBossStateOnSharedTrigger : MonoBehaviour
    {
        [SerializeField]
        [SharedTrigger(linkType: VisualLinkType.Trigger)]
        private string _triggerToListenerFor;
        [SerializeField]
        private string _stateToChangeTo;
        BossBattleManager _battleManager;

        void Start()
        {
            SharedTrigger.Listen(this, OnTrigger, _triggerToListenerFor);
            _battleManager = GetComponent<BossBattleManager>();
        }

        void OnTrigger()
        {
            // Without a manager on this GameObject, the trigger is ignored.
            if (_battleManager != null)
            {
                _battleManager.GoToState(_stateToChangeTo);
            }
        }
    }
}
