/*
 * Stands in for another laser emitter, set through SetEmitter. Calls made on the proxy are
 * forwarded to that emitter. When _useAnimationControls is on, Update pushes the serialized
 * small-projectile, meta and active flags to it every frame, so an Animator or the inspector can
 * drive it. Visibility is applied by enabling or disabling the Renderers cached from under the
 * emitter, and each change of _beVisible also plays the appear or disappear effect at this
 * transform. Until an emitter is set, forwarding and Update do nothing.
 */
using Melbetix.SuperLucky.Effects;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Obstacles.Lasers
{
    public class LaserEmitterProxy : BaseLaserEmitter
    {
        [SerializeField] private bool _useAnimationControls;
        [Header("Animation Controls")]
        [SerializeField] private bool _beActive;
        [SerializeField] private bool _metaState;
        [SerializeField] private bool _useSmallProjectile;
        [SerializeField] private bool _beVisible;
        
        [SerializeField] private EffectData _appearEffect;
        [SerializeField] private EffectData _disappearEffect;

        private Renderer[] _emitterVisuals;
        /// <summary>
        /// The visibility Update last acted on. It starts false, so the first Update with
        /// _beVisible true counts as a change and plays the appear effect.
        /// </summary>
        private bool _wasVisible;

        private BaseLaserEmitter _activeEmitter;
        
        public bool UseAnimationControls => _useAnimationControls;

        public bool BeActive
        {
            get { return _beActive; }
            set { _beActive = value; }
        }
        
        public bool MetaState => _metaState;
        
        public bool BeVisible => _beVisible;

        public void SetEmitter(BaseLaserEmitter emitter)
        {
            _activeEmitter = emitter;
            if (_activeEmitter != null)
            {
                // Renderers are cached only here, so renderers added under the emitter later are
                // not toggled; a cached renderer that has been destroyed becomes null and is
                // skipped in RefreshVisuals.
                _emitterVisuals = _activeEmitter.GetComponentsInChildren<Renderer>();
                RefreshVisuals();
            }
        }
        
        private void RefreshVisuals()
        {
            if (_emitterVisuals == null)
            {
                return;
            }

            for (int i = 0; i < _emitterVisuals.Length; ++i)
            {
                var visual = _emitterVisuals[i];
                if (visual == null)
                    continue;

                visual.enabled = _beVisible;
            }
        }

        public override void SetLaserActive(bool state)
        {
            // Both the proxy's own base state and the target emitter are updated.
            base.SetLaserActive(state);
            if (_activeEmitter != null)
            {
                _activeEmitter.SetLaserActive(state);
            }
        }

        /// <summary>
        /// Only the target emitter receives the meta state; the base class is not called here.
        /// </summary>
        public override void SetMetaState(bool state)
        {
            if (_activeEmitter != null)
            {
                _activeEmitter.SetMetaState(state);
            }
        }

        private void Update()
        {
            if (!_useAnimationControls || _activeEmitter == null)
                return;

            _activeEmitter.SetUseSmallVariant(_useSmallProjectile);
            _activeEmitter.SetMetaState(_metaState);
            _activeEmitter.SetLaserActive(_beActive);
            if (_wasVisible != _beVisible)
            {
                _wasVisible = _beVisible;
                var effectToApply = _beVisible ? _appearEffect : _disappearEffect;
                if (effectToApply != null)
                {
                    effectToApply.DoEffects(transform.position, transform.rotation, true);
                }

                RefreshVisuals();
            }
        }
    }
}
