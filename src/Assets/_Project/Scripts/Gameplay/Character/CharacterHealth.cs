/*
 * Tracks a character's hit points between zero and MaxHealth and applies healing and damage
 * through a cancellable HealthStateChangeEvent. AddHealth and OnDamageInteraction both funnel into
 * ChangeHealth. ChangeHealth clamps the amount, sends the event on the element's Events, and
 * changes health only if a listener accepts the event. Damage that leaves the character alive
 * starts an invulnerability window, and Start opens one after spawn.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Utility;
using Melbetix.Unity;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine.SceneManagement;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Character
{
    // Communicate with this component using DamageInteractions and PickupInteractions
    public class CharacterHealth : Element
    {
        public int CurrentHealth = 1;
        public int MaxHealth = 1;

        // How long the character is invulnerable after taking damage
        public float InvulnerableTimeAfterDamage;
        public float InvulnerableTimeAfterSpawn;

        private bool _invulnerable;
        /// <summary>
        /// Time.time before which the character ignores ordinary damage; it is set by spawn, by
        /// damage and by MakeInvulnerable.
        /// </summary>
        private float _nextVulnerableTime;

        public bool Invulnerable
        {
            get
            {
                return _invulnerable || Time.time < _nextVulnerableTime;
            }
            set { _invulnerable = value; }
        }

        /// <summary>
        /// Overwrites the current window, so a shorter duration can end an existing one early.
        /// </summary>
        public void MakeInvulnerable(float duration)
        {
            _nextVulnerableTime = Time.time + duration;
        }

        public bool IsDamaged()
        {
            return CurrentHealth != MaxHealth;
        }

        public bool AddHealth(int amount)
        {
            // Zero or negative amounts are refused, so healing can never be used to deal damage.
            if (amount <= 0)
            {
                return false;
            }

            return ChangeHealth( amount );
        }

        public void OnDamageInteraction(DamageInteractionEvent e)
        {
            if (CurrentHealth == 0)
                return;

            // Negative damage means lethal: it takes all remaining health and skips the
            // invulnerability check.
            int damage = e.Damage;
            if (e.Damage < 0)
            {
                damage = CurrentHealth;
            }
            else if (Invulnerable)
            {
                return;
            }

            if (ChangeHealth(-damage, e))
            {
                e.Accept();
            }
        }

        /// <summary>
        /// Clamps the result to [0, MaxHealth] and rewrites amount to the change actually applied.
        /// Example: at health 3 of 5, amount +4 gives new health 5 and amount 2, and amount -5
        /// gives new health 0 and amount -3.
        /// </summary>
        bool ChangeHealth(int amount, DamageInteractionEvent damageInteractionEvent = null)
        {
            if (amount == 0)
            {
                return false;
            }

            if (amount > 0 && CurrentHealth >= MaxHealth)
            {
                return false;
            }

            int newHealth = CurrentHealth + amount;

            if (newHealth > MaxHealth)
            {
                newHealth = MaxHealth;
                amount = MaxHealth - CurrentHealth;
            }
            else if (newHealth < 0)
            {
                newHealth = 0;
                amount = -CurrentHealth;
            }

            // Create event
            var changeEvent = new HealthStateChangeEvent(this, CurrentHealth, newHealth, CurrentHealth > 0, amount < 0 ? InvulnerableTimeAfterDamage : 0f, damageInteractionEvent);

            // Send event and check if it was cancelled
            Events.SendEvent(changeEvent);
            // Nothing changes unless a listener accepts the event. A refused change returns false,
            // so the damage interaction is not accepted either.
            if (changeEvent.IsAccepted)
            {
                // Apply health change
                CurrentHealth += amount;

                if (amount < 0)
                {
                    // Apply invulnerability
                    Events.SendEvent(new TookDamageEvent(this, CurrentHealth));

                    // A fatal hit starts no invulnerability window.
                    if (CurrentHealth != 0)
                    {
                        _nextVulnerableTime = Time.time + InvulnerableTimeAfterDamage;
                    }
                }

                return true;
            }

            return false;
        }

        void Start()
        {
            // Start with invulnerability after spawn
            _nextVulnerableTime = Time.time + InvulnerableTimeAfterSpawn;
        }
    }
}
