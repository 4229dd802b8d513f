/*
 * Makes environment geometry near the camera fade, using a shader keyword and per-material float
 * properties. Each LateUpdate it publishes the player's screen position and the fade ranges as
 * global shader values, then queries a box volume for colliders. Tracked colliders that the query
 * hits again are revalidated. Tracked colliders it no longer hits have their materials' fade
 * lowered until the keyword can be switched off, and colliders it does hit have their fade raised.
 * A collider set and a list of RendererClippingInstance records hold this tracking state, and a
 * scene-load event clears both.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Melbetix.Unity.Utility;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Global;

namespace Melbetix.SuperLucky.Camera
{
	using Physics = UnityEngine.Physics;
	public class CameraClippingMaterialController : MonoBehaviour
    {
        /// <summary>
        /// Marks a material as being in fade mode; the fade-out pass only touches materials that
        /// have it enabled.
        /// </summary>
        private const string _fadeKeyword = "USE_CAMERA_FADE";
		[SerializeField] private Shader _normalEnvironmentShader;
		[SerializeField] private float _fadeStart = 100;
		[SerializeField] private float _fadeEnd = 300f;
		[SerializeField] private float _fade = 0.86f;
		[SerializeField] private float _fadeDistStart = 1f;
		[SerializeField] private float _FadeDistEnd = 3f;
		[SerializeField] private float _fadeOutSpeed = 2f;
		[SerializeField]private BoxCollider _colliderDetector;

        private int _fadeProperty;
        private int _cullProperty;

        /// <summary>
        /// Only half is used, so the projected point sits 0.875 units above the player's transform
        /// position.
        /// </summary>
        private const float _playerCapsuleHeight = 1.75f;
		private Vector3 _playerHeightDitherRadiusOffset;
		/// <summary>
		/// Holds each collider at most once; Add returning true is what decides that a new
		/// RendererClippingInstance record is created.
		/// </summary>
		private HashSet<UnityEngine.Collider> _colliderRenderersToTurnOn = new HashSet<UnityEngine.Collider>();
        /// <summary>
        /// At most 128 colliders are considered per frame, and entries past the returned count can
        /// be left over from earlier frames.
        /// </summary>
        private UnityEngine.Collider[] _clippingColliders = new UnityEngine.Collider[128];
        /// <summary>
        /// Every tracked collider; a record stays until none of its materials still has the fade
        /// keyword.
        /// </summary>
        private List<RendererClippingInstance> _toRemove = new List<RendererClippingInstance>();

		// Use this for initialization
		private void Start()
		{
            _fadeProperty = Shader.PropertyToID("_Fade");
            _cullProperty = Shader.PropertyToID("_Cull");

			GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
			_camera = GetComponent<UnityEngine.Camera>();
			_player = PlayerController.Instance;
			_playerHeightDitherRadiusOffset = Vector3.up * _playerCapsuleHeight * 0.5f;

			//fade distance tolerance
			Shader.SetGlobalFloat("_FadeDistTolerance", 0);
		}

		private void OnDestroy()
		{
			GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
		}

		private void OnAllScenesLoaded()
		{
			// Clears tracking without restoring any materials, so the previous level's records are
			// dropped rather than faded out.
			_toRemove.Clear();
			_colliderRenderersToTurnOn.Clear();
		}

		private UnityEngine.Camera _camera;
		private PlayerController _player;
        private void LateUpdate()
		{
			if(_player == null)
				_player = PlayerController.Instance;

			if(_player != null && _camera != null) {
				//update the player's position on screen for use in the shader
				float heightModifier = Screen.height / 1080f;
				// Thresholds are authored for a 1080-pixel-high screen: at 2160 pixels the
				// modifier is 2, so 100 and 300 become 200 and 600.
				float fadeStart = _fadeStart * heightModifier;
				float fadeEnd = _fadeEnd * heightModifier;
                Shader.SetGlobalVector("_PlayerScreenPos", _camera.WorldToScreenPoint(_player.transform.position + _playerHeightDitherRadiusOffset));
                Shader.SetGlobalFloat("_FadeStart", fadeStart);
                // The shader gets the reciprocal of the range, e.g. 1/(600-200) = 0.0025; _fadeEnd
                // must differ from _fadeStart for this to be finite.
                Shader.SetGlobalFloat("_FadeEnd", 1/(fadeEnd - fadeStart));
                Shader.SetGlobalFloat("_FadeDistStart", _fadeDistStart);
                Shader.SetGlobalFloat("_FadeDistEnd", 1/(_FadeDistEnd - _fadeDistStart));
            }

            // Every record is marked stale before the query, so only those the box hits again are
            // flagged valid by FindActiveClippingInstance.
            for (int i = 0; i < _toRemove.Count; i++)
            {
                _toRemove[i].IsStillValid = false;
            }

            if (_colliderDetector != null)
            {
                // Extents are half the detector's size, and the box is rotated to the camera's
                // forward direction rather than the collider's own rotation.
                int collidersFound = Physics.OverlapBoxNonAlloc(_colliderDetector.transform.position + _colliderDetector.center, (_colliderDetector.size * 0.5f), _clippingColliders, Quaternion.LookRotation(transform.forward));
                
                for(int i = 0; i < collidersFound; i++)
                {
                    FindActiveClippingInstance(_clippingColliders[i], true);
                }

                //fade out not found
                for(int i = _toRemove.Count - 1; i >= 0; --i)
                {
                    // Walks backwards because entries are removed inside the loop. found also
                    // stays false for records still overlapping, so those are removed too and
                    // recreated by ApplyFadeToAssociatedRenderers later this frame.
                    bool found = false;
                    if (!_toRemove[i].IsStillValid)
                    {
                        UnityEngine.Renderer[] associatedRenderers = GameConfiguration.Instance.ActiveLevelColliderRendererMap.GetAssociatedRenderersForCollider(_toRemove[i].ClipCollider);
                        for(int j = 0; j < associatedRenderers.Length; ++j)
                        {
                            UnityEngine.Renderer rend = associatedRenderers[j];
                            //--
                            for(int l = 0; l < rend.materials.Length; ++l)
                            {
                                // Renderer.materials returns per-renderer instances, so these
                                // changes affect only this renderer.
                                UnityEngine.Material mat = rend.materials[l];
                                if (mat.IsKeywordEnabled(_fadeKeyword))
                                {
                                    found = true;
                                    if (mat.HasProperty(_fadeProperty))
                                    {
                                        float currentFade = mat.GetFloat(_fadeProperty);
                                        // Falls 2 per second: from 1 it reaches 0 in half a
                                        // second, about 30 frames at 60 fps.
                                        float newFade = Mathf.Clamp01(currentFade - (2f * Time.deltaTime));
                                        mat.SetFloat(_fadeProperty, newFade);

                                        //turn off keyword and cull
                                        if (newFade.Approximately(0))
                                        {
                                            // Once the keyword is off, found stays false for this
                                            // material on later frames, letting the record be
                                            // dropped.
                                            mat.DisableKeyword(_fadeKeyword);
                                            mat.SetFloat(_cullProperty, 2);
                                        }
                                    }
                                    else //simply disable the keyword and front-cull after time is up
                                    {
                                        mat.DisableKeyword(_fadeKeyword);
                                        mat.SetFloat(_cullProperty, 2);
                                    }
                                }
                            }
                        }
                    }
                        
                    //remove the instance when done with the transition
                    if (!found)
                    {
                        // Removing from the set lets a later overlap register the collider again.
                        _colliderRenderersToTurnOn.Remove(_toRemove[i].ClipCollider);
                        _toRemove.Remove(_toRemove[i]);
                    }
                }

                //fade in / keep rendering the ones found
                for (int i = 0; i < collidersFound; i++)
                {
                    // Runs after the removal pass, so records dropped above are recreated from
                    // this frame's query.
                    var c = _clippingColliders[i];
                    if (c != null)
                    {
                        ApplyFadeToAssociatedRenderers(c);
                    }
                }
            }
        }
        
        /// <summary>
        /// Raises the fade of each material using _normalEnvironmentShader on the collider's
        /// renderers and registers the collider once. Materials with other shaders are skipped.
        /// </summary>
        private void ApplyFadeToAssociatedRenderers(UnityEngine.Collider col)
        {
            UnityEngine.Renderer[] rends = GameConfiguration.Instance.ActiveLevelColliderRendererMap.GetAssociatedRenderersForCollider(col);
            if (rends == null)
                return;
            
            for (int j = 0; j < rends.Length; j++)
            {
                UnityEngine.Renderer rend = rends[j];
                //--
                for(int k = 0; k < rend.materials.Length; ++k)
                {
                    UnityEngine.Material mat = rend.materials[k];
                    bool isEnvMat = mat.shader.Equals(_normalEnvironmentShader);
                    if (!mat.IsKeywordEnabled(_fadeKeyword) && isEnvMat)
                    {
                        //start faded in if coming into dither clipping, keep going slowly if already been faded
                        
                        if (_colliderRenderersToTurnOn.Add(col))
                        {
                            // The set Add succeeds only for the first qualifying material of this
                            // collider in a frame. Only that material starts at 0.1; later ones
                            // take the else branch and rise from their current value.
                            var fadeInfo = new RendererClippingInstance(col);
                            _toRemove.Add(fadeInfo);
                            //
                            mat.EnableKeyword(_fadeKeyword);
                            mat.SetFloat(_cullProperty, 0);
                            mat.SetFloat(_fadeProperty, 0.1f);
                        }
                        else
                        {
                            mat.EnableKeyword(_fadeKeyword);
                            mat.SetFloat(_cullProperty, 0);
                            
                                //fade in quickly
                                float currentFade = mat.GetFloat(_fadeProperty);
                                // At 60 fps each frame adds about 0.033, so going from 0.1 to 1
                                // takes about 27 frames.
                                float newFade = Mathf.Clamp01(currentFade + (2f * Time.deltaTime));
                                mat.SetFloat(_fadeProperty, newFade);
                        }
                    }
                    else if (isEnvMat)
                    {
                        // When the collider was just dropped from tracking, this re-registers it
                        // and resets _Cull to 0; the fade keeps rising either way.
                        if (_colliderRenderersToTurnOn.Add(col))
                        {
                            var fadeInfo = new RendererClippingInstance(col);
                            _toRemove.Add(fadeInfo);
                            mat.SetFloat(_cullProperty, 0);
                        }

                        //fade in quickly
                        float currentFade = mat.GetFloat(_fadeProperty);
                        float newFade = Mathf.Clamp01(currentFade + (2f * Time.deltaTime));
                        mat.SetFloat(_fadeProperty, newFade);
                    }
                }
            }
        }

		/// <summary>
		/// Linear search by collider equality; with validate set, it flags the match as still
		/// overlapping. Returns false for null or no match.
		/// </summary>
		private bool FindActiveClippingInstance(UnityEngine.Collider toFind, bool validate = false)
        {
            if (toFind == null)
                return false;
            //--
            for(int i = 0; i < _toRemove.Count; ++i)
            {
                if (_toRemove[i].ClipCollider.Equals(toFind))
                {
                    if (validate)
                    {
                        _toRemove[i].IsStillValid = true;
                    }

                    return true;
                }
            }
            //--
            return false;
        }
    }
}
