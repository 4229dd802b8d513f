/*
 * Spins this object about its local forward axis while running, and carries a list of objects
 * around the wheel so they keep their offset from it but take their rotation from a reference
 * instead of spinning. Start caches the wheel's starting local rotation, subscribes the two
 * triggers, optionally spawns evenly spaced prefab copies on a circle, then calls PositionOn once
 * per entry to record its offset. Each Simulate step advances the angle, rebuilds the wheel's
 * rotation from the cached start pose, and calls PositionOn again to move every entry to its
 * recorded local point.
 */
using System.Collections.Generic;
using LT;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Platforms
{
    using Platform = LT.Platform;
    public class FerrisWheelController : Platform
    {
        [Tooltip("Receiving this trigger sets IsRunning to true.")]
        [SharedTrigger(VisualLinkType.Trigger)]
        public string StartTrigger;
        [Tooltip("Receiving this trigger sets IsRunning to false.")]
        [SharedTrigger(VisualLinkType.Trigger)]
        public string StopTrigger;
        [Tooltip("The effect to play when we receive the StartTrigger we're not running.")]
        public string StartEffect;
        [Tooltip("The effect to play when we receive the StopTrigger and we're ")]
        public string StopEffect;
        
        [Tooltip("If specified, platforms will use this as their rotation around the wheel. If not specified, the platforms will use the look forward of the ferris wheel as their base rotation.")]
        public Transform PlatformRotationReference;
        [Tooltip("Prefab for platforms to spawn around the wheel.")]
        public GameObject SpawnedPlatformPrefab;
        [Tooltip("How many instances of the SpawnedPlatformPrefab to spawn around the wheel.")]
        public int SpawnedPlatformCount;
        [Tooltip("Whether or not we should be applying our rotation speed.")]
        public bool IsRunning = true;
        [Tooltip("Rotation per second on our forward axis while IsRunning is true.")]
        public float RotationSpeed = 45f;
        [Tooltip("Instances of objects to move around as if they're attached to the wheel.")]
        public List<FerrisWheelPlatformInfo> Platforms = new List<FerrisWheelPlatformInfo>();
        [Tooltip("Radius for spawning SpawnedPlatormPrefab")]
        public float SpawnRadius = 4.0f;
        
        /// <summary>
        /// Accumulated spin in degrees; Simulate wraps it by one 360 step per call.
        /// </summary>
        private float _currentRotation;
        /// <summary>
        /// Simulate always composes from this cached pose, so the spin never stacks on top of
        /// earlier frames.
        /// </summary>
        private Quaternion _initialLocalRotation;

        private void OnStartTrigger()
        {
            // Only an actual change of state plays the effect, so repeated start triggers do
            // nothing.
            if (IsRunning)
            {
                return;
            }

            IsRunning = true;
            
            EffectUtil.PlayEffect(this, StartEffect);
        }

        private void OnStopTrigger()
        {
            if (!IsRunning)
            {
                return;
            }

            IsRunning = false;
            EffectUtil.PlayEffect(this, StopEffect);
        }

        protected override void Start()
        {
            // Cached first so every later rotation is built from the pose the wheel had at start.
            _initialLocalRotation = transform.localRotation;
            
            base.Start();
            
            SharedTrigger.Listen(this, OnStartTrigger, StartTrigger); 
            SharedTrigger.Listen(this, OnStopTrigger, StopTrigger);
            
            // Without a reference, LookRotation faces the wheel's forward with world up, so riders
            // stay upright whatever the spin.
            Quaternion rotationReference = PlatformRotationReference != null ? PlatformRotationReference.rotation : Quaternion.LookRotation(transform.forward);

            if (SpawnedPlatformPrefab != null)
            {
                for (int i = 0; i < SpawnedPlatformCount; i++)
                {
                    // Even spacing: a count of 4 gives 0, 90, 180 and 270 degrees; a count of zero
                    // or less skips the loop.
                    float angle = (i / (float) SpawnedPlatformCount) * 360;
                    // Turns local up by the angle about the wheel's forward axis, so angle 0 puts
                    // the copy SpawnRadius straight above the centre in the wheel's frame.
                    Vector3 start = transform.position + transform.rotation * Quaternion.AngleAxis(angle, Vector3.forward) * Vector3.up * SpawnRadius;
                    GameObject go = Instantiate(SpawnedPlatformPrefab, start, rotationReference);
                    this.Platforms.Add(new FerrisWheelPlatformInfo {ToMove = go.transform});
                }
            }
           
            // On this first pass PositionOn only records each entry's offset without moving it,
            // covering both spawned and pre-assigned entries.
            for (int i = 0; i < this.Platforms.Count; i++)
            {
                FerrisWheelPlatformInfo info = this.Platforms[i];

                if (info == null)
                {
                    continue;
                }
                
                info.PositionOn(transform, rotationReference);
            }
        }

        protected override void Simulate(float deltaTime)
        {
            if (!IsRunning)
            {
                return;
            }
            
            // A negative RotationSpeed turns the wheel backwards, and the lower wrap below handles
            // that.
            _currentRotation += RotationSpeed * deltaTime;

            // Example: 350 plus 45 * 0.5 gives 372.5, which wraps to 12.5.
            if (_currentRotation > 360)
            {
                _currentRotation -= 360;
            }
            else if (_currentRotation < 0)
            {
                _currentRotation += 360;
            }

            this.transform.localRotation = this._initialLocalRotation * Quaternion.AngleAxis(_currentRotation, Vector3.forward);

            // Recomputed every step so a moving reference transform is followed.
            Quaternion rotationReference = PlatformRotationReference != null ? PlatformRotationReference.rotation : Quaternion.LookRotation(transform.forward);
            
            for (int i = 0; i < this.Platforms.Count; i++)
            {
                FerrisWheelPlatformInfo info = this.Platforms[i];

                if (info == null)
                {
                    continue;
                }
              
                info.PositionOn(transform, rotationReference);
            }
        }

        private void OnDrawGizmos()
        {
            // Shows the spawn circle in the editor at SpawnRadius around the wheel.
            HelperFunctions.DrawGizmoWireCircle(transform.position, SpawnRadius, transform.rotation * Quaternion.AngleAxis(90.0f, Vector3.right));
            
            VisualLinkManager.DrawInputTrigger(StartTrigger, this);
            VisualLinkManager.DrawInputTrigger(StopTrigger, this);
        }

        /// <summary>
        /// Serializable so entries can be filled in the inspector as well as added by Start.
        /// </summary>
        [System.Serializable]
        public class FerrisWheelPlatformInfo
        {
            public Transform ToMove;

            public bool IsInitialized { get; private set; }
            
            private Vector3 _initialLocalPosition;
            private Quaternion _initialLocalRotation;

            /// <summary>
            /// The first call with both transforms present only records state. Later calls place
            /// ToMove at that recorded local point under the current wheel transform.
            /// </summary>
            public void PositionOn(Transform other, Quaternion desiredRotation)
            {
                if (other == null || ToMove == null)
                {
                    return;
                }
                
                if (IsInitialized)
                {
                    ToMove.position = other.TransformPoint(_initialLocalPosition);
                    ToMove.rotation = desiredRotation * _initialLocalRotation;
                }
                else
                {
                    IsInitialized = true;
                    _initialLocalPosition = other.InverseTransformPoint(ToMove.position);
                    // Stores the offset that satisfies desiredRotation * offset == current
                    // rotation. With this offset, ToMove keeps its own tilt relative to whatever
                    // reference rotation later calls pass in.
                    _initialLocalRotation = Quaternion.Inverse(desiredRotation) * ToMove.rotation;
                }
            }
        }
    }
}
