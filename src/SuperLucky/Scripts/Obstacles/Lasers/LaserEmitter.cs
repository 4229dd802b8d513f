/*
 * Drives a laser that grows from the emitter along its forward axis. It shows a warning visual
 * first, then a full ray that damages non-kinematic rigidbodies it hits, and it retracts when
 * switched off. SetLaserActive steps a four-state machine, and SetLaserState runs OnStateChange
 * only on a real change; that method plays effects, resets lengths and toggles visuals. Each frame
 * Update advances the length, then raycasts from the origin to the current tip. DoRaycastUpdate
 * places the hit particle and applies damage, and SetVisualPositions scales the visuals and writes
 * their _Ramp value. Start builds the damage event and caches the materials that
 * SetVisualPositions needs.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Obstacles.Lasers
{
    using Physics = UnityEngine.Physics;
    public class LaserEmitter : BaseLaserEmitter
    {
        /// <summary>
        /// Extending becomes Extended only once the laser reaches full length and the warning hold
        /// has elapsed; Hiding becomes Hidden when the length reaches zero.
        /// </summary>
        public enum LaserState
        {
            Hidden,
            Extending,
            Extended,
            Hiding
        }

        [SerializeField]
        private LayerMask _layerMask;

        [SerializeField]
        private bool _useLayerMask;

        [Header("Ray")]
        [SerializeField]
        private float _rayDistance = 30f;

        [SerializeField]
        private float _lengthChangeSpeed = 60f;

        /// <summary>
        /// OnStateChange restarts the warning only when extension begins from a length shorter than
        /// this.
        /// </summary>
        [SerializeField]
        private float _warningLength = 4f;

        /// <summary>
        /// Seconds the warning visual is shown in place of the ray; it also has to elapse before
        /// Extending can become Extended.
        /// </summary>
        [SerializeField]
        private float _warningLengthHoldDuration = 0.5f;

        [SerializeField]
        private float _zScale = 0.5f;

        [SerializeField]
        private float _warningRadius = 0.1f;

        [SerializeField]
        private float _activeRadius = 1f;

        [Header("Effects")]

        [SerializeField]
        private GameObject _hitParticle = null;
        [SerializeField]
        private GameObject _emitParticle = null;


        [SerializeField]
        private GameObject _rayVisual;

        [SerializeField]
        private GameObject _warningVisual;

        /// <summary>
        /// Renderer.materials returns per-renderer material instances; Start fills these arrays and
        /// SetVisualPositions writes _Ramp to them every frame.
        /// </summary>
        private Material[] rayMaterials;
        private Material[] warningMaterials;
        [SerializeField]
        private EffectData _activationEffect;

        [SerializeField]
        private EffectData _deactivationEffect;

        [SerializeField]
        private bool _startActive;

        [SerializeField]
        private GameObject _shadowGameObject;

        /// <summary>
        /// Created once in Start and reused for every hit.
        /// </summary>
        private DamageInteractionEvent _damageInteraction;

        private float _currentLength;
        private float _currentWarnTime;

        public LaserState State { get; private set; }

        public float LaserDistance
        {
            get
            {
                return _rayDistance;
            }
        }

        public bool IsLaserActive { get; private set; }

        private void SetLaserState(LaserState state)
        {
            // Guard so calls with the current state do not replay activation or deactivation
            // effects.
            if(State != state)
            {
                State = state;
                OnStateChange();
            }
        }

        public override void SetLaserActive(bool beActive)
        {
            base.SetLaserActive(beActive);

            //Extend laser
            if (beActive)
            {
                // Switching from Hiding keeps _currentLength, so the laser grows again from where
                // it was, not from zero.
                if(State == LaserState.Hidden || State == LaserState.Hiding)
                {
                    SetLaserState(LaserState.Extending);
                }
            }
            //Hide laser
            else
            {
                if (State == LaserState.Extended || State == LaserState.Extending)
                {
                    SetLaserState(LaserState.Hiding);
                }
            }

            // The shadow follows the requested flag at once, while the beam still extends or
            // retracts over several frames.
            if (_shadowGameObject != null) _shadowGameObject.SetActive(beActive);
        }

        private Vector3 GetOrigin()
        {
            return transform.position;
        }

        private Vector3 GetForward()
        {
            return transform.forward;
        }

        private void OnStateChange(bool playEffects = true)
        {
            if (State == LaserState.Extending)
            {
                // Re-extending from a longer length keeps _currentWarnTime at its earlier value,
                // which is already at or past the hold, so no warning phase plays.
                if (_currentLength < _warningLength)
                {
                    _currentWarnTime = 0f;
                }

                if (playEffects)
                {
                    if (_activationEffect != null)
                        _activationEffect.DoEffects(GetOrigin(), Quaternion.LookRotation(GetForward()), true);
                }
            }
            else if (State == LaserState.Extended)
            {
                // Snaps to full length so a frame's overshoot is removed.
                _currentLength = _rayDistance;
            }
            else if (State == LaserState.Hidden)
            {
                _currentLength = 0;

                if (playEffects)
                {
                    if (_deactivationEffect != null)
                        _deactivationEffect.DoEffects(GetOrigin(), Quaternion.LookRotation(GetForward()), true);
                }

                HideHitParticle();

                if (_warningVisual != null)
                {
                    _warningVisual.SetActive(false);
                }
            }

            if (_rayVisual != null)
            {
                // The ray visual is on for every state except Hidden; SetVisualPositions may still
                // swap it for the warning visual during the hold.
                _rayVisual.SetActive(State != LaserState.Hidden);
            }
            
        }

        private void ShowHitParticle(Vector3 position)
        {
            if(_hitParticle != null)
            {
                _hitParticle.SetActive(true);
                _hitParticle.transform.position = position;
            }

            if (_emitParticle != null)
            {
                _emitParticle.SetActive(true);
            }
        }

        private void HideHitParticle()
        {
            if (_hitParticle != null)
            {
                _hitParticle.SetActive(false);
            }

            if (_emitParticle != null)
            {
                _emitParticle.SetActive(false);
            }
        }

        private bool DoRaycast(Vector3 start, Vector3 end, out RaycastHit hit)
        {
            // -1 sets every bit, so all layers are tested; trigger colliders are always ignored.
            int layerMask = _useLayerMask ? _layerMask.value : -1;

            return Physics.Raycast(start,
                                   end - start,
                                   out hit,
                                   (end - start).magnitude,
                                   layerMask,
                                   QueryTriggerInteraction.Ignore);
        }

        private void SetVisualPositions(Vector3 start, Vector3 end)
        {
            if(_rayVisual != null)
            {
                // We use the inverse of the scale to make the scale of the line look
                // consistent regardless of distance.
                float scaleInverse = 1f / (_rayVisual.transform.parent.TransformPoint(Vector3.forward) - _rayVisual.transform.parent.position).magnitude;

                var delta = end - start;
                var scale = Vector3.one;

                //Do a warning thing instead of using the ray flare thing
                if (_currentWarnTime < _warningLengthHoldDuration)
                {
                    _rayVisual.SetActive(false);
                    _warningVisual.SetActive(true);
                }
                else
                {
                    _rayVisual.SetActive(true);
                    _warningVisual.SetActive(false);
                }

                //Scale z by delta
                scale.x = scale.y = 1;
                // The visuals stretch along z to the beam end, which is the hit point when
                // something blocks the ray.
                scale.z = delta.magnitude * scaleInverse;

                _rayVisual.transform.localScale = scale;
                _warningVisual.transform.localScale = scale;

                // Ramp rises from 0 to 1 with extension and ignores any hit; for example, length
                // 15 of 30 gives 0.5.
                float ramp = _currentLength / _rayDistance;

                for (int i = 0; i < rayMaterials.Length; i++)
                {
                    rayMaterials[i].SetFloat("_Ramp", ramp);
                }
                for (int i = 0; i < warningMaterials.Length; i++)
                {
                    warningMaterials[i].SetFloat("_Ramp", ramp);
                }
            }
        }

        private void DoRaycastUpdate(Vector3 start, Vector3 end)
        {
            RaycastHit hit;

            if(DoRaycast(start, end, out hit))
            {
                ShowHitParticle(hit.point);

                // Damage is dealt only while Extended; while extending or hiding, the beam still
                // stops at hits and shows particles but deals no damage.
                if(State == LaserState.Extended)
                {
                    Rigidbody rb = hit.rigidbody;

                    if (rb != null && !rb.isKinematic)
                    {
                        // Sent on every frame the rigidbody stays in the beam.
                        rb.transform.SendEvent(_damageInteraction);
                    }
                }

                SetVisualPositions(start, hit.point);

            }
            else
            {
                // On a miss the hit particle sits at the beam tip.
                ShowHitParticle(end);
                SetVisualPositions(start, end);
            }
        }

        private void Start()
        {
            _damageInteraction = new DamageInteractionEvent(this);

            // Starting active enters Extending, so the warning and growth from zero still play.
            if (_startActive)
            {
                SetLaserActive(true);
            }

            // Hidden is the default state, so SetLaserState never fires for it; calling
            // OnStateChange directly sets the initial visuals without playing effects.
            if (State == LaserState.Hidden)
            {
                OnStateChange(false);
            }

            // Cached here because Update's first call to SetVisualPositions reads these arrays.
            rayMaterials = _rayVisual.GetComponent<MeshRenderer>().materials;
            warningMaterials = _warningVisual.GetComponent<MeshRenderer>().materials;
        }

        private void Update()
        {
            if(State == LaserState.Extending)
            {
                // Example: at speed 60 a 30-unit laser reaches full length in 0.5 s, matching the
                // default warning hold, so both conditions are met together.
                _currentLength += _lengthChangeSpeed * Time.deltaTime;

                if (_currentWarnTime < _warningLengthHoldDuration)
                {
                    _currentWarnTime += Time.deltaTime;
                }

                if(_currentLength >= _rayDistance)
                {
                    _currentLength = _rayDistance;
                    
                    // If full length comes first, the laser stays Extending at full length until
                    // the warning hold ends.
                    if(_currentWarnTime >= _warningLengthHoldDuration)
                    {
                        SetLaserState(LaserState.Extended);
                    }
                }


            }
            else if(State == LaserState.Hiding)
            {
                _currentLength -= _lengthChangeSpeed * Time.deltaTime;

                // The length can overshoot below zero here; OnStateChange resets it to 0 on
                // entering Hidden.
                if(_currentLength <= 0)
                {
                    SetLaserState(LaserState.Hidden);
                }
            }

            if(State != LaserState.Hidden)
            {
                var start = GetOrigin();
                var forward = GetForward();

                // The ray ends at the current tip, so the raycast reach grows and shrinks with the
                // beam.
                DoRaycastUpdate(start, start + (forward * _currentLength));
            }
        }
    }
}
