/*
 * Reacts to bodies touching this collider, on first contact and again on every physics step of
 * contact. It can damage them and send a bounce event that launches them upward and optionally
 * outward. Optional filters require the Player tag and require the body's pivot to sit above a
 * height threshold. An optional animator trigger is throttled by Cooldown, measured from its last
 * firing.
 */
using UnityEngine;
using UnityEngine.UI;
using System;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Events;

namespace Melbetix.SuperLucky.Gameplay.Obstacles
{
    public class DisableStanding : MonoBehaviour
    {
        public bool OnlyPlayer;
        public bool OnlyIfAbove = true;
        public float OnlyIfAboveExtraHeight = 0.5f;
        public bool CauseDamage;
        public bool CauseBounce = true;
        public bool BounceAwayFromCenter = true;
        public float BounceSpeed = 10f;

        [Range(0, 1)]
        public float HeightToDirectionRatio = 0.75f;

        public PlayerJumpType JumpType = PlayerJumpType.PlatformBounce;
        public bool SendAnim;
        public Animator Animator;
        public string AnimatorString;
        public float Cooldown;

        private float LastHit;
        private bool CooldownReady = true;
        

        private void OnCollisionEnter(Collision collision)
        {
            if (OnlyPlayer && !collision.collider.CompareTag("Player"))
            {
                return;
            }

            if (OnlyIfAbove)
            {
                // Uses the other collider's transform pivot, not the contact point; with this
                // object at y 2 and extra height 0.5, anything at y 2.5 or lower is ignored.
                if (collision.collider.transform.position.y <=
                    transform.position.y + OnlyIfAboveExtraHeight)
                {
                    return;
                }
            }

            if (CauseDamage)
            {
                collision.collider.SendEvent(new DamageInteractionEvent(this));
            }

            if (CauseBounce)
            {
                Vector3 direction = (collision.collider.transform.position - transform.position);
                // Flattened so only horizontal offset defines outward; a body directly over the
                // center normalizes to zero and so bounces straight up.
                direction.y = 0;

                direction.Normalize();

                if (!BounceAwayFromCenter)
                {
                    direction = Vector3.zero;
                }

                // With ratio 0.75, the horizontal unit shrinks to 0.25 and 0.75 is added upward;
                // renormalizing gives about (0.32 out, 0.95 up), so BounceSpeed 10 launches
                // roughly 3.2 outward and 9.5 up.
                direction *= (BounceAwayFromCenter ? (1f - HeightToDirectionRatio) : 0f);
                direction += Vector3.up * (BounceAwayFromCenter ? HeightToDirectionRatio : 1f);
                direction.Normalize();

                collision.collider.SendEvent(new BounceInteractionEvent(this, direction * BounceSpeed, true, JumpType));
            }
            // The cooldown is re-armed only when a later collision arrives after it has elapsed.
            if (!this.CooldownReady && ((Time.time - this.LastHit) > Cooldown))
            {
                CooldownReady = true;
            }
            if (this.SendAnim && this.CooldownReady)
            {
                this.Animator.SetTrigger(this.AnimatorString);
                this.LastHit = Time.time;
                this.CooldownReady = false;
            }

        }

        /// <summary>
        /// Runs the full handler every physics step of contact, so damage and bounce repeat while
        /// touching and only the animation is throttled.
        /// </summary>
        private void OnCollisionStay(Collision collision)
        {
            OnCollisionEnter(collision);
        }

    }
}
