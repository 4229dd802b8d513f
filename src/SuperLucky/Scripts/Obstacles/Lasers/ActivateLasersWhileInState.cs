/*
 * Turns lasers on while its animator state is active and off when the state exits. It finds the
 * nearest LaserEmitterSpawner on the animator's object or its parents and does nothing when none
 * exists.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Obstacles.Lasers
{ 
    public class ActivateLasersWhileInState : StateMachineBehaviour
    {
        private void SetLasersActive(Animator animator, bool state)
        {
            LaserEmitterSpawner spawner = animator.GetComponentInParent<LaserEmitterSpawner>();

            if (spawner != null)
            {
                spawner.SetLaserActive(state);
            }
        }

        public override void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            SetLasersActive(animator, true);
        }

        public override void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex)
        {
            SetLasersActive(animator, false);
        }
    }
}
