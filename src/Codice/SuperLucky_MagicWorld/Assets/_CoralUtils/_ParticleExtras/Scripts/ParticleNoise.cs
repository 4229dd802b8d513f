using UnityEngine;

//=============================================================================
//
//	ParticleNoise.cs
// 
//	Adds noise to particle velocities for cool and organic motion!
//
//	Place this on the same object as a PARTICLE SYSTEM (this will NOT move the particle
//	system component, but will allow addition of this behavior and it’s associated parameters).
//
//=============================================================================

namespace Melbetix.SuperLucky.Effects
{
    [ExecuteInEditMode()]
    [AddComponentMenu("Particle Extras/Particle Noise")]
    public class ParticleNoise : MonoBehaviour
    {
        //-------------------------------------------------------------------------
        //
        //	PUBLIC ACCESSORS

        /// <summary>
        /// Frequency of the noise vector. The higher the value, the more turbulent the motion of the particles will become.
        /// </summary>
        [SerializeField]
        public float _frequency;
        /// <summary>
        /// Overall power applied to the particles (the larger the value, the higher the particles’ corresponding velocities will get.)
        /// </summary>
        [SerializeField]
        public float _power;
        /// <summary>
        /// Speed at which the noise vector turbulence oscillates.
        /// </summary>
        [SerializeField]
        public float _turbulence;

        public static bool DisableAllParticleNoise = false;

        //-------------------------------------------------------------------------
        //
        //	PRIVATE VARIABLESS

        ParticleSystem _particleSystem;
        ParticleSystem.Particle[] _particles;
        float _noiseX;
        float _noiseY;
        float _noiseZ;
        Vector3 _particlePosition = new Vector3(0, 0, 0);

        //-------------------------------------------------------------------------
        //
        //	PRIVATE METHODS
        void InitializeIfNeeded()
        {
            if (_particleSystem == null)
                _particleSystem = GetComponent<ParticleSystem>();

            if (_particles == null || _particles.Length < _particleSystem.maxParticles)
                _particles = new ParticleSystem.Particle[_particleSystem.maxParticles];
        }

        void LateUpdate()
        {
            if (DisableAllParticleNoise)
                return;

            InitializeIfNeeded();

            // GetParticles is allocation free because we reuse the _particles buffer between updates
            int numParticlesAlive = _particleSystem.GetParticles(_particles);

            // Change only the particles that are alive
            for (int i = 0; i < numParticlesAlive; i++)
            {
                _particlePosition = _particles[i].position;
                float t = Time.fixedTime * _turbulence;

                _particlePosition.x += t;
                _particlePosition.y += t * 1.3f;
                _particlePosition.z += t * 0.7f;

                float f = _frequency * 0.3f;

                _noiseX = Mathf.PerlinNoise(_particlePosition.y * f, _particlePosition.z * f) * 6f - 3f;
                _noiseY = Mathf.PerlinNoise(_particlePosition.x * f, _particlePosition.z * f) * 6f - 3f;
                _noiseZ = Mathf.PerlinNoise(_particlePosition.x * f, _particlePosition.y * f) * 6f - 3f;

                _particles[i].velocity += new Vector3(_noiseX * _power, _noiseY * _power, _noiseZ * _power);
            }

            // Apply the particle changes to the particle system
            _particleSystem.SetParticles(_particles, numParticlesAlive);
        }

        
    } //	ParticleNoise
}
