/*
 * Fades a ghost object in and out depending on which GhostLightSource objects currently reach it.
 * Sources call OnLightSourceEnter and OnLightSourceExit to keep _activeSources up to date, and
 * either call starts DoFadeLogic if it is not already running. That loop raises opacity while any
 * source is in range and lowers it otherwise, writing color, ramp and glow through a
 * MaterialPropertyBlock. It ends once no source is left and opacity is back at zero, hiding the
 * renderer and optionally turning the collider into a trigger.
 */
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Events;
using Melbetix.Unity.Utility;
using UnityEngine;
using UnityEngine.Serialization;

namespace SuperLucky.Gameplay.Platforms
{
    public class GhostLightReceiver: MonoBehaviour
    {

        [SerializeField] private float _invisibleRadius;
        [SerializeField] private float _beginAppearingRadius;
        [SerializeField] private float _fullyVisibleRadius;
        private MeshRenderer _meshRenderer;
        private Collider _collider;
        [SerializeField] private bool _shouldToggleCollision;
        /// <summary>
        /// Written by DoFadeLogic; keeps its default of Invisible until that loop first runs.
        /// </summary>
        [HideInInspector] public Visibility CurrentVisibility;
        private float _opacity;
        private MaterialPropertyBlock _mpb;
        private Color _color;
        
        [SerializeField][SharedTrigger(VisualLinkType.Trigger, true)] private string _sendTriggerOnBlasted;
        
        /// <summary>
        /// Non-null while DoFadeLogic runs, which keeps enter and exit calls from starting a second
        /// loop.
        /// </summary>
        private Coroutine _fadeRoutine;

        [SerializeField]
        private bool _shouldChangeAlpha = true;
        
        /// <summary>
        /// Two receivers count as equal when their hash codes match; other is dereferenced, so it
        /// must not be null.
        /// </summary>
        public override bool Equals(object other)
        {
            return GetHashCode() == other.GetHashCode();
        }

        public enum Visibility
        {
            Invisible,
            Fading,
            Visible
        }

        /// <summary>
        /// Runs as a coroutine and polls each frame until PlayerController.Instance exists.
        /// DoFadeLogic uses the renderer and property block set up here, so it expects this setup
        /// to be finished.
        /// </summary>
        private IEnumerator Start()
        {
            _transform = transform;
            
            while (PlayerController.Instance == null)
            {
                yield return null;
            }

            _colorId = Shader.PropertyToID("_Color");
            _rampId = Shader.PropertyToID("_Ramp");
            _glowId = Shader.PropertyToID("_GlowRamp");

            _meshRenderer = this.FindComponentInChildren<MeshRenderer>();

            if (_meshRenderer != null)
            {
                _mpb = new MaterialPropertyBlock();
                _color = _meshRenderer.sharedMaterial.color;
                _mpb.SetColor(_colorId, _color);
                // Gives each instance its own random _Seed between 0 and 10.
                _mpb.SetFloat("_Seed", Random.Range(0f, 10f));
                _mpb.SetFloat(_rampId, 0f);
                _mpb.SetFloat(_glowId, 0f);

                _meshRenderer.SetPropertyBlock(_mpb);
            }
            _collider = this.FindComponentInChildren<Collider>();
        }

        public void OnLightSourceEnter(GhostLightSource source)
        {
            // List.Add keeps duplicates, so balanced enter and exit calls are needed to empty the
            // list; each Remove takes out one occurrence.
            _activeSources.Add(source);

            if(_fadeRoutine == null)
            {
                _fadeRoutine = StartCoroutine(DoFadeLogic());
            }
        }

        public void OnLightSourceExit(GhostLightSource source)
        {
            _activeSources.Remove(source);

            if(_fadeRoutine == null)
            {
                _fadeRoutine = StartCoroutine(DoFadeLogic());
            }
        }

        private List<GhostLightSourceEvent> _activeGhostLightSources = new List<GhostLightSourceEvent>();
        private List<Transform> _activeGhostLightSourceTransforms = new List<Transform>();
        private List<float> _activeGhostLightSourceBlastTimes = new List<float>();
        private List<float> _activeGhostLightSourceCurrentRadius = new List<float>();
        private List<int> _activeGhostLightSourceIDs = new List<int>();
        private List<GhostLightSource> _activeSources = new List<GhostLightSource>();
        
        private Transform _transform;

        private bool AreLightsInRange()
        {
            return _activeSources.Count > 0;
        }

        private int _colorId;
        private int _rampId;
        private int _glowId;
        
        private IEnumerator DoFadeLogic()
        {
            while (true)
            {
                Color currColor = _color;
                // This is the only exit from the loop: no source is left and the fade-out has
                // reached zero.
                if(!AreLightsInRange() && Mathf.Approximately(_opacity, 0.0f))
                {
                    if (_shouldChangeAlpha)
                    {
                        _meshRenderer.enabled = false;
                    }

                    if (_collider != null && _shouldToggleCollision)
                    {
                        _collider.isTrigger = true;
                    }

                    CurrentVisibility = Visibility.Invisible;
                    StopCoroutine(DoFadeLogic());
                    // Clearing the handle lets the next enter or exit call start a fresh loop.
                    _fadeRoutine = null;
                    yield break;
                }
                else if(AreLightsInRange())
                {
                    // Opacity moves by one per second of frame time, e.g. about 0.0167 per frame
                    // at 60 fps, so a full fade takes about one second.
                    _opacity = Mathf.Clamp01(_opacity + Time.deltaTime);
                }
                else
                {
                    _opacity = Mathf.Clamp01(_opacity - Time.deltaTime);
                }

                currColor.a = _opacity;
                CurrentVisibility = Visibility.Fading;
                
                if (currColor.a.Approximately(1.0f))
                {
                    CurrentVisibility = Visibility.Visible;
                }

                if (_shouldChangeAlpha)
                {
                    // Despite its name, this ends up as the smallest ratio of squared distance to
                    // squared light radius over all sources. For example a source with radius 7 at
                    // distance 3.5 gives 12.25 / 49 = 0.25 and a glow of 0.75; with no sources,
                    // 10000 clamps to 1 and the glow is 0.
                    float maxGlow = 10000.0f;
                    // Walks backwards so that RemoveAt on destroyed sources leaves the indices
                    // still to be visited unchanged.
                    for(int i = _activeSources.Count - 1; i >= 0; --i)
                    {
                        GhostLightSource src = _activeSources[i];

                        if (src == null)
                        {
                            _activeSources.RemoveAt(i);
                            continue;
                        }

                        float dist = (_transform.position - src.CachedTransform.position).sqrMagnitude;
                        float rad = src.CurrentLightRadius * src.CurrentLightRadius;

                        float glow = dist / rad;
                        if (glow < maxGlow)
                        {
                            maxGlow = glow;
                        }
                    }

                    if(!_meshRenderer.enabled)
                        _meshRenderer.enabled = true;

                    _color = currColor;
                    _mpb.SetColor(_colorId, currColor);
                    _mpb.SetFloat(_rampId, currColor.a);
                    _mpb.SetFloat(_glowId, 1 - Mathf.Clamp01(maxGlow));
                    _meshRenderer.SetPropertyBlock(_mpb);
                }
                
                // The collider becomes solid again on every frame the loop runs, including during
                // a fade-out.
                if (_collider != null && _shouldToggleCollision)
                {
                    _collider.isTrigger = false;
                }

                yield return null;
            }
        }
    }
}
