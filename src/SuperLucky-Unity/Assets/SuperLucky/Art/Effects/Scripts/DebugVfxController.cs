using UnityEngine;

namespace Melbetix.SuperLucky.Effects
{
    using Input = UnityEngine.Input;
    /// <summary>
    /// Debug Vfx Controller.
    /// </summary>
    public class DebugVfxController : MonoBehaviour
    {
        //An array of particle emitters
        public ParticleSystem[] emitters;

        #region Methods

        /// <summary>
        /// Starts the specified particle emitter.
        /// </summary>
        /// <param name="emitterIndex">Index to particle emitter component object.</param>
        public void EmitParticle(int emitterIndex)
        {
            if (emitterIndex >= 0 && emitterIndex < emitters.Length) { emitters[emitterIndex].Play(); }
        }//end of method EmitParticle

        /// <summary>
        /// Stops the particle emitter.
        /// </summary>
        /// <param name="emitterIndex">Index to particle emitter component object.</param>
        public void StopParticle(int emitterIndex)
        {
            if (emitterIndex >= 0 && emitterIndex < emitters.Length) { emitters[emitterIndex].Stop(); }
        }//end of method StopParticle

        /// <summary>
        /// Stops the all particles.
        /// </summary>
        public void StopAllParticles()
        {
            for (int i = 0; i < emitters.Length; i++) { emitters[i].Stop(); }
        }//end of method StopAllParticles

        #endregion Methods

        #region Lifecycle

        void Update()
        {
            if (Input.GetKeyDown(KeyCode.Q)) { EmitParticle(0); }
            if (Input.GetKeyDown(KeyCode.W)) { EmitParticle(1); }
            if (Input.GetKeyDown(KeyCode.S)) { StopAllParticles(); }
        }//end of method Update

        #endregion Lifecycle
    }//end of class DebugVfxController
}
