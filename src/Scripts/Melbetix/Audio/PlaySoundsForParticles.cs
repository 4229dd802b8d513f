/*
 * Posts a sound at this object's position whenever the monitored particle system's live particle
 * count rises between frames. Start falls back to a particle system on the same object and
 * registers a repeated CheckDistance call. When DoDistanceCheck is on, the cached result of that
 * check gates playback in Update.
 */
using UnityEngine;

namespace Melbetix.Unity.Audio
{
    /// <summary>
    /// Play a sound every time a particle is emitted.
    /// </summary>
    public class PlaySoundsForParticles : MonoBehaviour
    {
        public ParticleSystem ParticleSystemToMonitor;
        public string Sound;
        public bool DoDistanceCheck = true;

        public bool InSimulationRange { get; private set; }

        private int _lastCount;

        /// <summary>
        /// Called when a particle is emitted.
        /// </summary>
        private void OnParticleEmitted()
        {
            // Play the sound (if any)
            if (!string.IsNullOrEmpty(Sound))
            {
                MelbetixAudio.PostEventAt(Sound, this.transform.position, null);
            }
        }

        void Start()
        {
            if (ParticleSystemToMonitor == null)
            {
                ParticleSystemToMonitor = GetComponent<ParticleSystem>();
            }

            DelayedWork.AddRepeated(new DelayedWorkAction(this, CheckDistance, null));
        }

        void CheckDistance()
        {
            InSimulationRange = HelperFunctions.ShouldVisuallySimulate(this);
        }

        void Update()
        {
            if (ParticleSystemToMonitor != null)
            {
                // True when the check is off, or when it is on and the last CheckDistance found
                // the object in range; InSimulationRange stays false until CheckDistance first
                // runs.
                bool dontCheck = !DoDistanceCheck || (DoDistanceCheck && InSimulationRange);
                int currentCount = ParticleSystemToMonitor.particleCount;
                // Only a net rise counts: if 3 particles die and 2 spawn in one frame, the count
                // drops and no sound plays, while several emitted in one frame still post one
                // sound.
                if (dontCheck && (currentCount > _lastCount))
                {
                    OnParticleEmitted();
                }

                // Stored even when gated, so particles emitted while out of range don't register
                // as a rise once back in range.
                _lastCount = currentCount;
            }
        }
    }
}
