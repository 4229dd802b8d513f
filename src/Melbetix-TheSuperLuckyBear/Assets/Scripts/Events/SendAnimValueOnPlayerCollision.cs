using UnityEngine;

namespace Melbetix.SuperLucky.Events
{
    public class SendAnimValueOnPlayerCollision : Element
    {
        public Animator Animator;
        public string AnimatorString;

        public bool SendOnlyIfAbove = false;
        public bool SendOnlyOnce = true;
        private bool _sent = false;

        private void OnCollisionEnter(Collision collision)
        {
            if (SendOnlyIfAbove && collision.collider.transform.position.y <= transform.position.y)
            {
                return;
            }

            if ((!_sent && SendOnlyOnce) ||                 // If set to send only once, ensure that it hasn't sent yet
                (!SendOnlyOnce))                            // OR    If set to be able to send multiple times...
            {
                if (collision.collider != null &&
                    collision.collider.transform != null &&
                    collision.collider.transform.parent != null &&
                    collision.collider.transform.parent.gameObject.CompareTag("Player"))
                {
                    Animator.SetTrigger(AnimatorString);
                    _sent = true;
                }
            }
        }
    }
}
