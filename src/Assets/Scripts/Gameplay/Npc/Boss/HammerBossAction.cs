/*
 * Hammer action that fires the animator trigger named after ActionName. SpawnDamageRing places an
 * unrotated copy of DamageRing at the hammer contact point.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Boss
{
    public class HammerBossAction : BossAction
    {
        public Animator Animator;
        public Transform HammerContactTransform;
        public GameObject DamageRing;
        
        protected override void DoAction()
        {
            Animator.SetTrigger(ActionName);
        }

        public void SpawnDamageRing()
        {
            Instantiate(DamageRing, HammerContactTransform.position, Quaternion.identity);
        }
    }
}
