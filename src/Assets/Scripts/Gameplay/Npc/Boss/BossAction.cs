/*
 * Base for boss actions that are chosen by name. In Start it subscribes to BossRequestActionEvent.
 * When a request's ActionName matches its own, it marks the request received, remembers the
 * requesting boss and runs the subclass's DoAction. ActionCompleted reports back to that boss, or
 * on this element's own Events if no request has arrived yet.
 */
using Melbetix.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Boss
{
    public abstract class BossAction : Element
    {
        public string ActionName = string.Empty;

        protected BossController _bossController;

        protected abstract void DoAction();

        private void Start()
        {
            Events.RegisterEventHandler<BossRequestActionEvent>(OnBossRequestAction);
        }

        private void OnBossRequestAction(BossRequestActionEvent e)
        {
            // Only an action whose ActionName equals the requested one responds. Any actions that
            // share a name would all run.
            if (ActionName != e.ActionName) return;
            
            e.MarkReceived();
            
            // Kept so that ActionCompleted can answer the boss that made the most recent request.
            _bossController = e.Boss;
            DoAction();
        }

        public void ActionCompleted()
        {
            if (_bossController != null)
            {
                _bossController.SendEvent(new BossActionCompletedEvent(null, ActionName));
            }
            else
            {
                Events.SendEvent(new BossActionCompletedEvent(null, ActionName));
            }
        }
    }
}
