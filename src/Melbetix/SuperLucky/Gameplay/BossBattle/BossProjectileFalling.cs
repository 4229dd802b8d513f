/*
 * Moves a projectile along a parabolic arc from where it stood when given a target to that target,
 * then plays the impact effect and destroys itself; Fizzle plays the fizzle effect and destroys it
 * at once instead. Nothing moves until SetTargetPosition records the start point and resets
 * progress.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.BossBattle
{
    // A boss barrage shot: arcs up and falls onto its target point, bursts there; fizzles when the barrage is called off.
    public class BossProjectileFalling : MonoBehaviour
    {
        public float Speed = 10f;
        public float ArcHeight = 4f;
        public string ImpactEffect;
        public string FizzleEffect;
        private Vector3 _start;
        private Vector3 _target;
        private float _speedOverride;
        private Transform _returnTarget;
        private float _t;
        private bool _hasTarget;

        public void SetTargetPosition(Vector3 target)
        {
            _start = transform.position;
            _target = target;
            _t = 0f;
            _hasTarget = true;
        }

        public void SetSpeedOverride(float speed)
        {
            _speedOverride = speed;
        }

        public void SetReturnTarget(Transform returnTarget)
        {
            _returnTarget = returnTarget;
        }

        public void Fizzle()
        {
            if (!string.IsNullOrEmpty(FizzleEffect))
                EffectUtil.PlayEffect(this, FizzleEffect, false);
            Destroy(gameObject);
        }

        private void Update()
        {
            if (!_hasTarget)
                return;
            // The override is used only when positive, so its default of 0 falls back to Speed.
            var speed = _speedOverride > 0f ? _speedOverride : Speed;
            // The 0.01 floor keeps the division finite when start and target coincide; the shot
            // then lands almost at once.
            var distance = Mathf.Max(0.01f, Vector3.Distance(_start, _target));
            // Progress grows by distance covered over straight-line distance, so speed is in
            // ground units per second: speed 10, distance 20, dt 0.1 adds 0.05.
            _t = Mathf.Min(1f, _t + speed * Time.deltaTime / distance);
            // The lift 4·ArcHeight·t·(1−t) is zero at both ends and peaks at ArcHeight when t is
            // 0.5, so ArcHeight 4 puts the midpoint 4 units above the straight line.
            transform.position = Vector3.Lerp(_start, _target, _t) + Vector3.up * (ArcHeight * 4f * _t * (1f - _t));
            if (_t >= 1f)
            {
                _hasTarget = false;
                if (!string.IsNullOrEmpty(ImpactEffect))
                    EffectUtil.PlayEffect(this, ImpactEffect, false);
                Destroy(gameObject);
            }
        }
    }
}
