using UnityEngine;
using UnityEngine.Serialization;

//=============================================================================
//
//	ParticleVortex.cs
// 
//	Applies a whirling motion to particles, can be applied to "LocalSpace" objects only.
//
//
//	Place this on the same object as a PARTICLE SYSTEM (this will NOT move the particle
//	system component, but will allow addition of this behavior and it’s associated parameters).
//
//=============================================================================

namespace Melbetix.SuperLucky.Effects
{
    /// <summary>
    /// With this attribute LateUpdate also reshapes particles in the editor, not only in play mode.
    /// </summary>
    [ExecuteInEditMode()]
    [AddComponentMenu("Particle Extras/Particle Vortex")]
    public class ParticleVortex : MonoBehaviour
    {
        //-------------------------------------------------------------------------
        //
        //	PUBLIC ACCESSORS

        /// <summary>
        /// Speed at which particles turn around "axis" (orthogonal to the "axis."
        /// </summary>
        [SerializeField]
        public float _force = 1.0f;
        /// <summary>
        /// Speed at which particles are pulled toward the object's local start position.
        /// </summary>
        [SerializeField]
        public float _gravity = 1.0f;
        /// <summary>
        /// Define local space vortex. Must be placed on a "localSpace" object for this to work properly.
        /// </summary>
        [SerializeField]
        public bool _localSpace = false;


        //-------------------------------------------------------------------------
        //
        //	PRIVATE VARIABLES
        ParticleSystem _particleSystem;
        ParticleSystem.Particle[] _particles;
        Vector3 _particlePosition = Vector3.zero;
        Vector3 _particleVelocity = Vector3.zero;
        Vector3 _particleDir = Vector3.zero;
        Vector3 _crossDir = Vector3.zero;
        /// <summary>
        /// Center axis of the vortex. Modifies the axis around which the particles will be rotated.
        /// </summary>
        [SerializeField]
        public Vector3 _axis = Vector3.zero;

        //-------------------------------------------------------------------------
        //
        //	PRIVATE METHODS

        void InitializeIfNeeded()
        {
            if (_particleSystem == null)
                _particleSystem = GetComponent<ParticleSystem>();

            // The buffer only grows. It is reallocated when the system allows more particles than
            // it holds.
            if (_particles == null || _particles.Length < _particleSystem.maxParticles)
                _particles = new ParticleSystem.Particle[_particleSystem.maxParticles];
        }

        void LateUpdate()
        {
            InitializeIfNeeded();

            // GetParticles is allocation free because we reuse the _particles buffer between updates
            int numParticlesAlive = _particleSystem.GetParticles(_particles);

            // Change only the particles that are alive
            int i = 0;
            // Scaling by frame time makes force and gravity changes in velocity per second rather
            // than per frame.
            float deltaForce = _force * Time.deltaTime;
            float deltaGravity = _gravity * Time.deltaTime;
            Vector3 axis = _axis;
            Vector3 target = transform.position;

            if (_localSpace)
            {
                // Components map x to forward, y to up and z to right. The target is the origin
                // because local-space particle positions are relative to the system.
                axis = transform.forward * _axis.x + transform.up * _axis.y + transform.right * _axis.z;
                target = Vector3.zero;
            }
            for (; i < numParticlesAlive; i++)
            {
                _particlePosition = _particles[i].position;
                _particleVelocity = _particles[i].velocity;
                // A particle exactly at the target gets a zero direction, so it receives neither
                // pull nor swirl.
                _particleDir = Vector3.Normalize(target - _particlePosition);
                // With the default zero axis, or a direction parallel to it, this is zero and only
                // gravity acts.
                _crossDir = Vector3.Cross(axis, _particleDir).normalized;
                _particles[i].velocity += _crossDir * deltaForce;
                _particles[i].velocity += _particleDir * deltaGravity;
            }

            // Apply the particle changes to the particle system
            _particleSystem.SetParticles(_particles, numParticlesAlive);
        }

    } //	ParticleVortex
}
