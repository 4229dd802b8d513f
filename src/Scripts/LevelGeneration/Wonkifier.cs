/*
 * Adds random variation to a spawned object in four independent ways: scale, yaw, position jitter
 * and enabling a random subset of children. Each effect is bound to a WonkPhase, and
 * Wonkify(phase) runs only the effects whose phase matches. It then forwards the phase to every
 * WonkifierExtension on the object. Effects left at the default None run only if Wonkify is called
 * with None.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
    public class Wonkifier : MonoBehaviour
    {
        public enum WonkPhase
        {
            None,
            PrePlacement,
            PostPlacement
        }

        [SerializeField]
        WonkPhase _scaleWonkPhase;

        [SerializeField]
        Vector3 _minScaleMultiplier = Vector3.one;

        [SerializeField]
        Vector3 _maxScaleMultiplier = Vector3.one;

        [SerializeField]
        WonkPhase _rotationWonkPhase;

        [SerializeField]
        float _minWonkYaw = -45f;

        [SerializeField]
        float _maxWonkYaw = 45f;

        [SerializeField, Tooltip("When wonkifying the rotation, this is the thing that we'll rotate around. Uses component's transform if WonkReference is not specified.")]
        Transform _wonkReference;

        [SerializeField]
        WonkPhase _positionWonkPhase;

        [SerializeField]
        Vector3 _positionShiftMagnitude;

        [SerializeField]
        WonkPhase _enablerWonkPhase;

        [SerializeField]
        List<GameObject> _objectsToEnable;

        [SerializeField]
        int _minToEnable = 1;

        [SerializeField]
        int _maxToEnable = 1;

        public WonkPhase PositionWonkPhase { get { return _positionWonkPhase; } }

        public WonkPhase RotationWonkPhase { get { return _rotationWonkPhase; } }

        public WonkPhase EnablerWonkPhase { get { return _enablerWonkPhase; } }

        public void SetPositionWonkPhase(WonkPhase phase)
        {
            _positionWonkPhase = phase;
        }

        public void SetRotationWonkPhase(WonkPhase phase)
        {
            _rotationWonkPhase = phase;
        }

        public void SetEnablerWonkPhase(WonkPhase phase)
        {
            _enablerWonkPhase = phase;
        }

        /// <summary>
        /// Draws the yaw range as two rays and an arc, with about one segment per 4 degrees and at
        /// least 2. For -45..45, 90 × 0.25 = 22.5 rounds to 22 segments.
        /// </summary>
        void OnDrawGizmos()
        {
            var reference = _wonkReference != null ? _wonkReference : transform;

            var min = reference.rotation * Quaternion.AngleAxis(_minWonkYaw, Vector3.up);

            var max = reference.rotation * Quaternion.AngleAxis(_maxWonkYaw, Vector3.up);

            Gizmos.DrawRay(transform.position, min * Vector3.forward);
            Gizmos.DrawRay(transform.position, max * Vector3.forward);

            int steps = Mathf.Max(2, Mathf.RoundToInt(Mathf.Abs(_maxWonkYaw - _minWonkYaw) * 0.25f));

            for(int i = 0; i < steps; i++)
            {
                float t = (float)i / (float)(steps);
                float next = (float)(i + 1) / (float)(steps);

                Gizmos.DrawLine(transform.position + Quaternion.Lerp(min, max, t) * Vector3.forward, transform.position + Quaternion.Lerp(min, max, next) * Vector3.forward);
            }
        }

        /// <summary>
        /// Looked up once on the first Wonkify call, so extensions added after that are not
        /// notified.
        /// </summary>
        WonkifierExtension[] _wonkifierExtensions;

        public void Wonkify(WonkPhase phase)
        {
            if(phase == _scaleWonkPhase)
            {
                WonkifyScale();
            }

            if(phase == _rotationWonkPhase)
            {
                WonkifyRotation();
            }

            if(phase == _positionWonkPhase)
            {
                WonkifyPosition();
            }

            if(phase == _enablerWonkPhase)
            {
                WonkifyEnabler();
            }

            // Extensions receive every phase, including ones with no bound effect, and filter for
            // themselves.
            if(_wonkifierExtensions == null)
                _wonkifierExtensions = GetComponents<WonkifierExtension>();

            for(int i = 0; i < _wonkifierExtensions.Length; i++)
            {
                var ext = _wonkifierExtensions[i];

                if(ext == null)
                    continue;

                ext.OnWonkPhase(phase);
            }
        }

        /// <summary>
        /// Yaw is applied in the reference's frame. When the reference is a child of this object,
        /// rotating moves it, so shifting by its displacement puts it back and the turn pivots on
        /// it.
        /// </summary>
        void WonkifyRotation()
        {
            var wonkRotation = Quaternion.AngleAxis(UnityEngine.Random.Range(_minWonkYaw, _maxWonkYaw), Vector3.up);

            if(_wonkReference != null)
            {
                var startPos = _wonkReference.position;
                // 1: rotation lr to object lr
                var relRotation = Quaternion.Inverse(_wonkReference.rotation) * transform.rotation;

                transform.rotation = _wonkReference.rotation * wonkRotation * relRotation;

                // 2: move to same position
                transform.position += startPos - _wonkReference.position;
            }
            else
            {
                // no wonk reference, rotate from our own position
                transform.rotation = transform.rotation * wonkRotation;
            }
        }

        void WonkifyScale()
        {
            // One random t is used for all axes, so the axes scale together. Min (1,1,1) and max
            // (2,1,2) at t 0.5 give (1.5,1,1.5).
            var scaleMult = Vector3.Lerp(_minScaleMultiplier, _maxScaleMultiplier, UnityEngine.Random.value);

            transform.localScale = Vector3.Scale(transform.localScale, scaleMult);
        }

        void WonkifyPosition()
        {
            // Each axis moves by at most its component of _positionShiftMagnitude, and an axis
            // with zero magnitude does not move.
            transform.position += Vector3.Scale(UnityEngine.Random.insideUnitSphere, _positionShiftMagnitude);
        }

        /// <summary>
        /// Hides every listed object first, then turns on between _minToEnable and _maxToEnable
        /// inclusive, stopping early when the lottery yields nothing.
        /// </summary>
        void WonkifyEnabler()
        {
            Lottery<int> lottery = new Lottery<int>();

            for(int i = 0; i < _objectsToEnable.Count; i++)
            {
                var item = _objectsToEnable[i];

                if(item != null)
                {
                    lottery.Add(i, 1);
                    item.SetActive(false);
                }
            }

            int amount = UnityEngine.Random.Range(_minToEnable, _maxToEnable + 1);

            for(int i = 0; i < amount; i++)
            {
                int ind;
                if(lottery.TryDraw(out ind))
                {
                    var item = _objectsToEnable[ind];
                    item.SetActive(true);
                }
                else
                    break;
            }
        }
    }

    /// <summary>
    /// The required Wonkifier is what calls OnWonkPhase; an extension has no other trigger.
    /// </summary>
    [RequireComponent(typeof(Wonkifier))]
    public abstract class WonkifierExtension : MonoBehaviour
    {
        public abstract void OnWonkPhase(Wonkifier.WonkPhase phase);
    }
}
