/*
 * Gives the player a timed speed boost. A PlayerBoostTrigger sends a PlayerBoostEvent on the
 * player's event node. The modifier records the time, and Update then sets WalkSpeed to
 * BoostWalkSpeed for DefaultBoostDuration seconds, otherwise to BaseWalkSpeed. Collecting again
 * restarts the window.
 */
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.Gameplay.Player;
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.Player
{
    /// <summary>
    /// Carries no data; the event type alone signals a boost.
    /// </summary>
    public class PlayerBoostEvent
    {
    }

    public class PlayerBoostModifier : PlayerModifier
    {
        public ParticleSystem BoostTrail;
        public float BaseWalkSpeed = 7f;
        private float _lastBoost;
        /// <summary>
        /// Stays -1 until Start reads the trail's configured rate; the fade is applied only once
        /// this value is positive.
        /// </summary>
        private float _maxEmission = -1f;
        public float DefaultBoostDuration = 3f;
        public float BoostWalkSpeed = 10f;
        public float BoostTrailLostDuration = 1f;

        private void OnBoost(PlayerBoostEvent e)
        {
            this._lastBoost = Time.time;
        }

        private void Update()
        {
            // _lastBoost starts at 0, so this is true during the first DefaultBoostDuration
            // seconds of game time.
            bool isBoosting = Time.time < (this._lastBoost + this.DefaultBoostDuration);
            if (base.Player != null)
            {
                // Assigned every frame, so other writes to WalkSpeed are replaced.
                base.Player.WalkSpeed = !isBoosting ? this.BaseWalkSpeed : this.BoostWalkSpeed;
            }
            if (this.BoostTrail != null)
            {
                ParticleSystem.EmissionModule emission = this.BoostTrail.emission;
                emission.enabled = isBoosting;
                if (isBoosting && (this._maxEmission > 0f))
                {
                    float fadeStart = (this._lastBoost + this.DefaultBoostDuration) - this.BoostTrailLostDuration;
                    // Example: a boost at 10 with duration 3 and lost duration 1 gives fadeStart
                    // 12. At 12.5, t is 0.5 and the rate is half the maximum. At 13 boosting ends
                    // and emission is switched off.
                    float t = (Time.time >= fadeStart) ? ((Time.time - fadeStart) / this.BoostTrailLostDuration) : 0f;
                    float emissionRate = (Time.time >= fadeStart) ? Mathf.Lerp(this._maxEmission, 0f, t) : this._maxEmission;
                    ParticleSystem.MinMaxCurve rate = emission.rate;
                    rate.constantMin = rate.constantMax = emissionRate;
                    emission.rate = rate;
                }
            }
        }
        private void Start()
        {
            this.Events.RegisterEventHandler<PlayerBoostEvent>(new Action<PlayerBoostEvent>(this.OnBoost));
            if (this.BoostTrail != null)
            {
                // Read before any fade rewrites the rate, so this is the trail's full configured
                // rate.
                this._maxEmission = this.BoostTrail.emission.rate.constantMax;
            }
        }
    }
}

namespace Melbetix.SuperLucky.Player
{
    public class PlayerBoostTrigger : TriggerOnPlayerTrigger
    {
        public string CollectEffect;
        /// <summary>
        /// Destroy takes effect only at the end of the frame, so this flag stops a second enter in
        /// the same frame from boosting twice.
        /// </summary>
        private bool _hasAppliedBoost;

        protected override void OnPlayerEnter(PlayerController player)
        {
            if (!this._hasAppliedBoost)
            {
                this._hasAppliedBoost = true;
                player.Events.SendEvent(new PlayerBoostEvent());
                EffectUtil.PlayEffect(this, this.CollectEffect, false, false);
                UnityEngine.Object.Destroy(this.gameObject);
            }
        }
    }
}
