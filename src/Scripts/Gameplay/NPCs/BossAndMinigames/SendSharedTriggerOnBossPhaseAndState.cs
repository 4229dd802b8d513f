/*
 * Sends a shared trigger when the BossBattleManager on the same GameObject reports a phase or
 * state change and both its current phase and state equal the configured ones. Both events run the
 * same check, so the trigger can be sent once per event for as long as the pair keeps matching.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;

using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public class SendSharedTriggerOnBossPhaseAndState : MonoBehaviour
    {
        #region Inspector

        [SerializeField][SharedTrigger(VisualLinkType.Trigger, true)]
        private string _triggerToSend;

        [SerializeField]
        private BossBattleManager.BossPhase _phase;

        [SerializeField]
        private string _state;


        #endregion
        private BossBattleManager _battleManager;

        private void Start()
        {
            // The manager must be on this same GameObject; if it is absent, the registration below
            // fails with a null reference in Start.
            this._battleManager = this.GetComponent<BossBattleManager>();
            this._battleManager.Events.RegisterEventHandler<BossBattleManager.BossPhaseChangedEvent>(this.OnBossPhaseChangedEvent);
            this._battleManager.Events.RegisterEventHandler<BossBattleManager.BossStateChangedEvent>(this.OnBossStateChangedEvent);
        }

        private void OnBossPhaseChangedEvent(BossBattleManager.BossPhaseChangedEvent e)
        {
            CheckBossState();
        }
        
        private void OnBossStateChangedEvent(BossBattleManager.BossStateChangedEvent e)
        {
            CheckBossState();
        }

        private void CheckBossState()
        {
            // The state is compared as an exact, case-sensitive string.
            if( this._battleManager.GetCurrentPhase() == this._phase && this._battleManager.GetCurrentState() == this._state)
            { 
                SharedTrigger.Send(this._triggerToSend, this.gameObject);
            }
        }

    }
}
