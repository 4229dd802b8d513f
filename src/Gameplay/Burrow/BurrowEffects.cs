/*
 * Plays the named effects for the start and end of a burrow and for a boost, skipping each one
 * whose name is empty. On begin it starts a looping visual and a looping sound and keeps handles
 * to both. On end it detaches the looping visual for SelfDestruct, plays the end effect, and stops
 * and destroys the sound. Calling begin twice without an end between them overwrites the handles,
 * so end only cleans up the later loop.
 */
using LevelSettings = Melbetix.SuperLucky.Config.LevelSettings;

using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Burrow
{
    /// <summary>
    ///     Governs burrow-begin, burrow-end and boost effects.
    /// </summary>
    public class BurrowEffects : MonoBehaviour
    {
        [SerializeField]
        private LevelSettings.LevelFXType _requiredLevelFx;

        /// <summary>
        /// This exposes the inspector-set level FX type for reading; nothing in this class uses it
        /// itself.
        /// </summary>
        public LevelSettings.LevelFXType RequiredLevelFX
        {
            get { return _requiredLevelFx; }
        }

        [SerializeField]
        private string _beginBurrowFx;
        [SerializeField]
        private string _endBurrowFx;
        [SerializeField]
        private string _loopBurrowFx;
        [SerializeField]
        private string _loopBurrowSfx;

        /// <summary>
        /// This has a non-empty default, so boost plays an effect unless the name is cleared in the
        /// inspector.
        /// </summary>
        [SerializeField]
        private string _boostBeginFx = "Burrow_Pickup";

        /// <summary>
        /// These handles are filled by OnBurrowBegin and consumed by OnBurrowEnd; they stay null
        /// when the matching name is empty.
        /// </summary>
        private GameObject _loopingFx;
        private LoopingEffect _loopSound;

        public void OnBurrowBegin(bool IsPlayerDiving = false)
        {
            // With IsPlayerDiving set, the spawn point is one unit along this transform's forward
            // axis; otherwise it is the object's own position.
            if (!string.IsNullOrEmpty(_loopBurrowFx))
            {
                //position the burrow looping effect under the player during a dive at the height of the players chest
                _loopingFx = Effect.Play(_loopBurrowFx, transform, IsPlayerDiving ? transform.position + transform.forward * 1.0f : transform.position);
            }

            if (!string.IsNullOrEmpty(_beginBurrowFx))
            {
                //position the burrow autoeffect under the player during a dive at the height of the players chest
                var autoEffect = Effect.Play(_beginBurrowFx, transform, IsPlayerDiving ? transform.position + transform.forward * 1.0f : transform.position);
            }

            if (!string.IsNullOrEmpty(_loopBurrowSfx))
            {
                _loopSound = LoopingEffect.Play(_loopBurrowSfx, transform);
            }
        }

        public void OnBurrowEnd()
        {
            if (_loopingFx != null)
            {
                // Unparenting first means the loop stops following this transform and is removed
                // by SelfDestruct rather than destroyed here.
                _loopingFx.transform.parent = null;
                _loopingFx.EnsureComponent<SelfDestruct>().enabled = true;
            }

            if (!string.IsNullOrEmpty(_endBurrowFx))
            {
                Effect.Play(_endBurrowFx, transform, transform.position);
            }

            if (_loopSound != null)
            {
                // The sound is stopped before its component is destroyed so it does not keep
                // playing.
                _loopSound.Stop();
                Destroy(_loopSound);
            }
        }

        public void OnBoostBegin()
        {
            if (!string.IsNullOrEmpty(_boostBeginFx))
            {
                Effect.Play(_boostBeginFx, transform, transform.position, true, false);
            }
        }
    }
}
