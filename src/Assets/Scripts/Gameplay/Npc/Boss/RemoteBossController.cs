/*
 * Forwards NextPhase to an assigned BossController and does nothing when none is set. With
 * NextPhaseOnEnable set, every activation advances a phase, not just the first.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Boss
{
    /// <summary>
    /// Delegates NextPhase to the Boss Controller
    /// </summary>
    public class RemoteBossController : MonoBehaviour
    {
        public BossController BossController;
        public bool NextPhaseOnEnable;

        void OnEnable()
        {
            if (NextPhaseOnEnable)
                NextPhase();
        }

        public void NextPhase()
        {
            if (BossController != null)
            {
                BossController.NextPhase();
            }
        }
    }
}
