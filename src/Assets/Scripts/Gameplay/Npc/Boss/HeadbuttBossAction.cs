/*
 * Chooses one of three headbutt animations from where the player stands beside the boss: centre,
 * left or right.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Boss
{
    public class HeadbuttBossAction : BossAction
    {
        public Animator HeadButtAnimator;
        public float HeadbuttWidth = 10f;
        
        protected override void DoAction()
        {
            Vector3 toPlayer = PlayerController.Instance.transform.position - transform.position;
            // Height is dropped so a player above or below the boss is judged only by horizontal
            // position.
            toPlayer.y = 0;
            // Removing the forward component leaves only the sideways offset, so how far ahead of
            // the boss the player stands does not affect the choice.
            toPlayer = Vector3.ProjectOnPlane(toPlayer, transform.forward);
            
            
            var bossRight = transform.right;
            var dot = Vector3.Dot(toPlayer, bossRight);
            var dist = toPlayer.magnitude;
            
            // With the default width of 10, the centre band is 5 units to each side. A player 3
            // units to the right gets HeadbuttCenter.
            if (dist < HeadbuttWidth * 0.5f)
            {
                HeadButtAnimator.SetTrigger("HeadbuttCenter");
                return;
            }

            // A negative dot with the boss's right axis puts the player on its left.
            switch (dot < 0)
            {
                case true:
                    HeadButtAnimator.SetTrigger("HeadbuttLeft");
                    break;
                case false:
                    HeadButtAnimator.SetTrigger("HeadbuttRight");
                    break;
            }
        }
    }
}
