/*
 * Tracks the disco ball boss's health across rounds and reacts to a tail-swipe shared trigger. The
 * public state setters only record the state. TryDescend plays the descend animation only from
 * Ascended, and SetStateToAttacking fires a laser animation chosen by remaining boss health. While
 * the boss is vulnerable, each tail swipe plays the hit animation on the disco ball and meowmalade
 * animators and lowers round health. Losing a round costs one boss health and sends the defeat
 * triggers.
 */
using System.Collections.Generic;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    public class DiscoBallController : MonoBehaviour
    {
        private enum DiscoBallState
        {
            Ascended,
            Descending,
            Attacking,
            Vulnerable,
            Ascending
        }

        [SerializeField]
        private List<string> _attackTriggersForBossHealth = new List<string>();
        [SerializeField]
        private string _discoBallTailswipeTrigger;
        [SerializeField]
        private string _defeatedForRoundSharedTrigger = "defeated_for_round";
        [SerializeField]
        private string _defeatedBossSharedTrigger = "defeated_boss";

        [SerializeField]
        private Animator _discoBallAnimator;

        [SerializeField]
        private Animator _laserAttackAnimator;
        [SerializeField]
        private Animator _meowmaladeAnimator;

        [SerializeField]
        private string _triggerToSendOnDamageTaken;

        private bool _isVulnerable;
        private DiscoBallState _discoBallState;
        /// <summary>
        /// Three tail swipes end a round: the hits report 2, 1, then 0 to the animators, and the
        /// count then drops below zero.
        /// </summary>
        private int _roundHealth = 2;
        /// <summary>
        /// Rounds left; the third lost round sends the boss defeat trigger.
        /// </summary>
        private int _bossHealth = 3;
        private string _discoBallDamageTrigger = "Hit";
        private string _discoBallHealthInt = "Health";
        private string _discoBallDescendTrigger = "Down";
        private string _discoBallAscendTrigger = "Up";

        void Start()
        {
            _discoBallState = DiscoBallState.Ascended;
            SharedTrigger.Listen(this, TryTailswipe, _discoBallTailswipeTrigger);
        }

        public void SetStateToVulnerable()
        {
            _isVulnerable = true;
            _discoBallState = DiscoBallState.Vulnerable;
        }

        public void BecomeInvulnerable()
        {
            _isVulnerable = false;
            _roundHealth = 2;
        }

        public void SetStateToAscending()
        {
            _discoBallState = DiscoBallState.Ascending;
        }

        public void SetStateToAscended()
        {
            _discoBallState = DiscoBallState.Ascended;
        }

        public void SetStateToAttacking()
        {
            _discoBallState = DiscoBallState.Attacking;
            if (_attackTriggersForBossHealth.Count > 0 && _laserAttackAnimator != null)
            {
                // Boss health 3, 2 and 1 select triggers 2, 1 and 0. The clamp falls back to the
                // last or first trigger if the list is shorter or health is out of range.
                _laserAttackAnimator.SetTrigger(_attackTriggersForBossHealth[Mathf.Clamp(_bossHealth - 1, 0, _attackTriggersForBossHealth.Count - 1)]);
            }
        }

        public void SetStateToDescending()
        {
            _discoBallState = DiscoBallState.Descending;
        }

        public void TryDescend()
        {
            if(_discoBallState == DiscoBallState.Ascended)
            {
                _discoBallAnimator.SetTrigger(_discoBallDescendTrigger);
            }
        }

        private void TryTailswipe()
        {
            if(_isVulnerable)
            {
                // The animators see the health value before this hit is subtracted.
                _roundHealth = Mathf.Clamp(_roundHealth, 0, 2);
                if (!string.IsNullOrEmpty(_discoBallDamageTrigger))
                {
                    _discoBallAnimator.SetInteger(_discoBallHealthInt, _roundHealth);
                    _discoBallAnimator.SetTrigger(_discoBallDamageTrigger);
                    _meowmaladeAnimator.SetInteger(_discoBallHealthInt, _roundHealth);
                    _meowmaladeAnimator.SetTrigger(_discoBallDamageTrigger);
                }
                _roundHealth--;
                SharedTrigger.Send(_triggerToSendOnDamageTaken, gameObject);

                // When a round is lost, the round defeat trigger is always sent, and the boss
                // defeat trigger is added once boss health reaches 0.
                if (_roundHealth < 0)
                {
                    SetStateToAscending();
                    _bossHealth--;
                    if (_bossHealth > 0)
                    {
                        SharedTrigger.Send(this, _defeatedForRoundSharedTrigger, gameObject);
                    }
                    else
                    {
                        SharedTrigger.Send(this, _defeatedForRoundSharedTrigger, gameObject);
                        SharedTrigger.Send(this, _defeatedBossSharedTrigger, gameObject);
                    }
                    // Clears vulnerability, so further swipes do nothing until
                    // SetStateToVulnerable, and refills round health to 2 for the next round.
                    BecomeInvulnerable();
                }
            }
        }
    }
}
