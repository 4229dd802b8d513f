/*
 * Drives a light whose radius jumps from a passive size to a blast size when a shared trigger
 * fires, then shrinks back, and tells GhostLightReceiver components when they come into or leave
 * that radius. Start subscribes to the trigger and sets the passive radius, and OnBlast records
 * the blast time. Update shrinks the radius each frame, and every third frame a sphere overlap
 * compares the receivers it finds against the last check. A global light also drives lightning
 * audio and an animator on the SunLight object.
 */
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.PostProcess;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Events;
using Melbetix.Unity.Storage;
using Melbetix.Unity.Utility;
using UnityEngine;

namespace SuperLucky.Gameplay.Platforms
{
    public class GhostLightSource : MonoBehaviour
    {
        
        /// <summary>
        /// Value sent to the lightning telegraph RTPC: 1 while idle, and 0 from a blast until
        /// FadeOutThunder sets it back.
        /// </summary>
        private float _thunderAudioParam = 1;
        private Animator _lightningAnimator;
        
        [SerializeField]
        private bool _isGlobalLight;
        
        [SerializeField]
        private float _passiveLightRadius = 1.0f;
        [SerializeField]
        private float _blastRadius = 7.0f;
        [SerializeField]
        private float _visibilityDecayDelay = 1.0f;
        [SerializeField]
        [Tooltip("Expanded radius will decrease by this amount every second")]
        private float _visibilityDecayRate = 5.0f;
        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger)]
        private string _listenForBlastTrigger;
        
        private float _lastBlastTime;
        private int _layerMask;
        private const float _physicsFrameMod = 3.0f;

        /// <summary>
        /// Holds -1 until Start sets it to the passive radius, so any read before Start returns -1.
        /// </summary>
        private float _currentLightRadius = -1;
        public float CurrentLightRadius
        {
            get {  return _currentLightRadius; }
        }

        public Transform CachedTransform { get; private set; }

        /// <summary>
        /// Reused overlap buffer; a query that hits more than 50 colliders reports only 50, so
        /// receivers beyond that are missed for that check.
        /// </summary>
        private Collider[] _allocatedColliders = new Collider[50];
        
        /// <summary>
        /// Receivers found inside at the last check; comparing them with _currentReceivers produces
        /// the enter and exit calls.
        /// </summary>
        private HashSet<GhostLightReceiver> _previousReceivers = new HashSet<GhostLightReceiver>();
        private HashSet<GhostLightReceiver> _currentReceivers = new HashSet<GhostLightReceiver>();
        
        void Start()
        {
            _layerMask = (1 << LayerMask.NameToLayer("DetailSmall")) |
                         (1 << LayerMask.NameToLayer("DoesNotCollideWithBurrow"));

            CachedTransform = transform;

            SharedTrigger.Listen(this, OnBlast, _listenForBlastTrigger, 0.1f);
            if (_isGlobalLight)
            {
                //  start the lightning here
                MelbetixAudio.PostEvent("Lightning_Telegraph_LP_Play");
                MelbetixAudio.SetRTPC("RTPC_LightningPlatTelegraph", _thunderAudioParam);
                // Adds the Animator that OnBlast fires the Flash trigger on; the next line gives
                // the object's Animator the controller loaded from resources.
                _lightningAnimator = SunLight.Instance.gameObject.AddComponent<Animator>();
                SunLight.Instance.gameObject.GetComponent<Animator>().runtimeAnimatorController = ResourceLoader.Load("LightningController") as RuntimeAnimatorController;
            }
            _currentLightRadius = _passiveLightRadius;
        }
        
        private void OnBlast()
        {
            _lastBlastTime = Time.time;
            _currentLightRadius = _blastRadius;
            if (_isGlobalLight)
            {
                _thunderAudioParam = 0;
                MelbetixAudio.PostEvent("Lightning_Strike");
                MelbetixAudio.SetRTPC("RTPC_LightningPlatTelegraph", _thunderAudioParam);
                // Stopping by name before starting restarts the wait, so back-to-back blasts keep
                // the RTPC at 0 until the last blast's wait ends.
                StopCoroutine("FadeOutThunder");
                StartCoroutine("FadeOutThunder");
                _lightningAnimator.SetTrigger("Flash");
            }
        }

        private IEnumerator FadeOutThunder()
        {
            // Waits a tenth of the decay delay, so with the default of 1 s the RTPC returns to 1
            // after 0.1 s.
            yield return new WaitForSeconds(_visibilityDecayDelay * 0.1f);

            _thunderAudioParam = 1.0f;
            MelbetixAudio.SetRTPC("RTPC_LightningPlatTelegraph", _thunderAudioParam);
        }
        
        void DecayBlastRadius()
        {
            float currTime = Time.time;

            // The radius stays at the blast size for the delay. Mathf.Lerp then shrinks it
            // linearly over _visibilityDecayRate seconds, and because Lerp clamps t to 0..1 it
            // stops at the passive size. With defaults of 7 and 1, a delay of 1 and a rate of 5, a
            // blast at 10 s gives a radius of 4 at 13.5 s and 1 from 16 s.
            if (currTime > _lastBlastTime + _visibilityDecayDelay)
            {
                // Find the delta from the time at the beginning of the decay to the current time
                float fLerp = (currTime - (_lastBlastTime + _visibilityDecayDelay)) / _visibilityDecayRate;
                _currentLightRadius = Mathf.Lerp(_blastRadius, _passiveLightRadius, fLerp);
            }
        }

        void DetermineLightReceivers()
        {
            // Trigger colliders are included, so receivers that have only trigger colliders on the
            // two masked layers are still found.
            int colliderCount = Physics.OverlapSphereNonAlloc(transform.position, _currentLightRadius, this._allocatedColliders, _layerMask, QueryTriggerInteraction.Collide);

            _currentReceivers.Clear();

            for (int i = 0; i < colliderCount; i++)
            {
                Collider col = this._allocatedColliders[i];

                if (col.CompareTag("GhostLightReceiver"))
                {
                    GhostLightReceiver receiver = col.GetComponent<GhostLightReceiver>();

                    if (receiver == null)
                    {
                        continue;
                    }

                    _currentReceivers.Add(receiver);

                    // Removing the receiver from the previous set marks it as still inside; only
                    // receivers that were not there get OnLightSourceEnter.
                    if (_previousReceivers.Remove(receiver))
                    {
                        continue;
                    }

                    receiver.OnLightSourceEnter(this);
                }
            }

            // Receivers left in the previous set were not hit in this check, so they get
            // OnLightSourceExit.
            foreach (GhostLightReceiver receiver in _previousReceivers)
            {
                receiver.OnLightSourceExit(this);
            }
            
            _previousReceivers.Clear();
            // The current set becomes the previous set for the next check; _currentReceivers is
            // cleared at the start of that check.
            _previousReceivers.UnionWith(_currentReceivers);
        }

        void Update()
        {
            // Determine if we need to decay our radius
            DecayBlastRadius();

            // Only check once every three frames
            if (Time.frameCount % _physicsFrameMod == 0f)
            {
                // The frame count is taken modulo 3 as a float, so this runs on frames 0, 3, 6 and
                // so on. Enter and exit calls can therefore lag a radius change by up to two
                // frames.
                DetermineLightReceivers();
            }
        }
    }
}
