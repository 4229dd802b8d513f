/*
 * Keeps an object disguised behind a copied "hidden" material until the player finds it, and
 * tracks every live instance in a static list. Start swaps each renderer's materials, hides the
 * renderers and schedules RevealCheck repeatedly plus DoUpdate per step. Reveal (proximity, camera
 * cone or a nearby stomp) shows the disguised renderers and fades the _Refraction value in over
 * ShowDuration. FullReveal, reached from the cone check, player contact or a forced call, restores
 * the original materials for good.
 */
using System.Collections;
using System.Collections.Generic;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Events;
using UnityEngine;
using UnityEngine.Rendering;

public class HiddenObject : TriggerOnPlayerTrigger
{
	/// <summary>
	/// Remembers a renderer's shared materials and shadow settings so the disguise can be undone
	/// exactly.
	/// </summary>
	private class RendererMaterialInfo
	{
		public Renderer ReplacedRenderer;

		public Material[] ReplacedMaterials;

		public ShadowCastingMode CastShadows;

		public bool ReceiveShadows;

		public RendererMaterialInfo(Renderer toReplace)
		{
			ReplacedRenderer = toReplace;
			ReplacedMaterials = toReplace.sharedMaterials;
			CastShadows = ReplacedRenderer.shadowCastingMode;
			ReceiveShadows = ReplacedRenderer.receiveShadows;
		}

		public void ReplaceMaterials(Material newMaterial)
		{
			if (ReplacedRenderer != null)
			{
				// One slot per original material, so every submesh draws with the hidden material.
				Material[] materials = new Material[ReplacedMaterials.Length];
				for (int i = 0; i < materials.Length; i++)
				{
					materials[i] = newMaterial;
				}
				ReplacedRenderer.sharedMaterials = materials;
				ReplacedRenderer.shadowCastingMode = ShadowCastingMode.Off;
			}
		}

		public void ResetMaterials()
		{
			if (ReplacedRenderer != null)
			{
				ReplacedRenderer.sharedMaterials = ReplacedMaterials;
				ReplacedRenderer.shadowCastingMode = CastShadows;
				ReplacedRenderer.receiveShadows = ReceiveShadows;
			}
		}
	}

	public const float ShowDuration = 0.35f;

	public const float HiddenRefraction = 0f;

	public const string RefractionPropertyName = "_Refraction";

	public const float StompRevealRange = 10f;

	/// <summary>
	/// Shared by all instances; GetCopyObjectList prunes destroyed entries before copying.
	/// </summary>
	private static TypedObjectTracker<HiddenObject> _hiddenObjects = new TypedObjectTracker<HiddenObject>();

	public bool CanDoFullReveal;

	public Material HiddenObjectMaterial;

	private List<RendererMaterialInfo> _replacedMaterials;

	private float _revealedRefraction = 0.05f;

	private float _showRemaining;

	private float _visibleRemaining;

	private float _hideRemaining;

	public float ProximityRevealRange = 20f;

	public float ConeHalfAngle = 15f;

	public string PartialRevealEffect = "CoinAppear_Secret";

	public bool DestroyIfNoResettable = true;

	public const float ConeRange = 20f;

	private bool _started;

	public bool StartsHidden = true;

	private bool _hidden = true;

	public bool Hidden
	{
		get
		{
			return _hidden;
		}
	}

	/// <summary>
	/// Returns a snapshot, so callers can iterate it while instances are tracked or destroyed.
	/// </summary>
	public static List<HiddenObject> GetCopyObjectList()
	{
		_hiddenObjects.BringOutTheDead();
		List<HiddenObject> objects = _hiddenObjects.Objects;
		List<HiddenObject> copy = new List<HiddenObject>(objects.Count);
		for (int i = 0; i < objects.Count; i++)
		{
			copy.Add(objects[i]);
		}
		return copy;
	}

	private IEnumerator Start()
	{
		_hiddenObjects.Track(this);
		_started = true;
		// A per-instance copy lets this object change _Refraction without touching the shared
		// asset; the asset's value is then kept as the fully revealed refraction.
		HiddenObjectMaterial = new Material(HiddenObjectMaterial);
		_revealedRefraction = HiddenObjectMaterial.GetFloat("_Refraction");
		List<Renderer> renderers = HelperFunctions.FindComponentsInChildren<Renderer>(this);
		_replacedMaterials = new List<RendererMaterialInfo>(renderers.Count);
		for (int s = 0; s < renderers.Count; s++)
		{
			Renderer renderer = renderers[s];
			// Particle and trail renderers are switched off instead of disguised.
			if (renderer is ParticleSystemRenderer || renderer is TrailRenderer)
			{
				renderer.enabled = false;
				continue;
			}
			RendererMaterialInfo rendererMaterialInfo = new RendererMaterialInfo(renderer);
			_replacedMaterials.Add(rendererMaterialInfo);
			rendererMaterialInfo.ReplaceMaterials(HiddenObjectMaterial);
		}
		HiddenObjectMaterial.SetFloat("_Refraction", HiddenRefraction);
		GlobalEvents.Node.RegisterEventHandler<PlayerControllerActionStateChangeEvent>(OnPlayerActionStateChanged);
		if (StartsHidden)
		{
			SetRendererState(false);
		}
		else
		{
			Reveal();
		}
		DelayedWork.AddRepeated(new DelayedWorkAction(this, RevealCheck, null), 10);
		DelayedWork.AddDynamicallyStepped(PlayerController.Instance.gameObject, this, DoUpdate);
		// Projector-related components and projectors are removed from the hidden object.
		DisableProjectorAtRange[] projectorDisablers = GetComponentsInChildren<DisableProjectorAtRange>(true);
		for (int i = 0; i < projectorDisablers.Length; i++)
		{
			Object.Destroy(projectorDisablers[i]);
		}
		ReplaceProjectorWithDecal[] decalReplacers = GetComponentsInChildren<ReplaceProjectorWithDecal>(true);
		for (int j = 0; j < decalReplacers.Length; j++)
		{
			Object.Destroy(decalReplacers[j]);
		}
		Projector[] projectors = GetComponentsInChildren<Projector>(true);
		for (int k = 0; k < projectors.Length; k++)
		{
			Object.Destroy(projectors[k]);
		}
		// After the end of the frame, an object left with no children is destroyed.
		if (DestroyIfNoResettable)
		{
			yield return new WaitForEndOfFrame();
			if (base.transform.childCount == 0)
			{
				Object.Destroy(base.gameObject);
			}
		}
	}

	private void RevealCheck()
	{
		if (_hidden && PlayerController.Instance != null)
		{
			float sqrDistance = (PlayerController.Instance.transform.position - base.transform.position).sqrMagnitude;
			// When CanDoFullReveal is set, being in range alone already gives a partial reveal;
			// the camera cone then upgrades it to a full one.
			if (sqrDistance < ProximityRevealRange * ProximityRevealRange)
			{
				if (CanDoFullReveal)
				{
					Reveal();
				}
				if (CameraMotor.Instance == null)
				{
					return;
				}
				Camera main = Camera.main;
				if (main == null)
				{
					return;
				}
				// Distance comes from the CameraMotor transform while the view direction comes
				// from Camera.main.
				Vector3 cameraPosition = CameraMotor.Instance.CameraTransform.position;
				Vector3 dir = base.transform.position - cameraPosition;
				// 400 is ConeRange squared, so the cone test only applies within 20 units of the
				// camera.
				if (dir.sqrMagnitude < 400f)
				{
					float angleToCamera = Vector3.Angle(main.transform.forward, dir);
					if (angleToCamera < ConeHalfAngle)
					{
						if (CanDoFullReveal)
						{
							FullReveal();
						}
						else
						{
							Reveal();
						}
					}
				}
			}
		}
	}

	private void SetRendererState(bool state)
	{
		for (int i = 0; i < _replacedMaterials.Count; i++)
		{
			RendererMaterialInfo rendererMaterialInfo = _replacedMaterials[i];
			if (rendererMaterialInfo.ReplacedRenderer != null)
			{
				rendererMaterialInfo.ReplacedRenderer.enabled = state;
			}
		}
	}

	private void DoUpdate(float deltaTime)
	{
		if (_hidden && _showRemaining > 0f)
		{
			// _showRemaining runs from 1 down to 0 over ShowDuration; e.g. a 0.0175 s step removes
			// 0.05.
			_showRemaining -= deltaTime / ShowDuration;
			if (_showRemaining <= 0f)
			{
				_showRemaining = 0f;
				_visibleRemaining = 1f;
			}
			// Lerp at t = _showRemaining gives HiddenRefraction at 1 and the material's original
			// refraction at 0; halfway with a revealed value of 0.05 gives 0.025.
			HiddenObjectMaterial.SetFloat("_Refraction", Mathf.Lerp(_revealedRefraction, HiddenRefraction, _showRemaining));
		}
	}

	public void Reveal()
	{
		if (_hidden)
		{
			if (_hideRemaining <= 0f && _showRemaining <= 0f && _visibleRemaining <= 0f)
			{
				// The partial reveal effect plays only when no show, visible or hide counter is
				// running.
				EffectUtil.PlayEffect(this, PartialRevealEffect, false, false);
			}
			if (_visibleRemaining > 0f)
			{
				// Already shown: refresh the visible counter instead of restarting the fade.
				_visibleRemaining = 1f;
			}
			else if (_hideRemaining > 0f)
			{
				// Picks the fade up from the hide counter's value instead of starting over.
				_showRemaining = _hideRemaining;
			}
			else if (_showRemaining <= 0f)
			{
				_showRemaining = 1f;
			}
			SetRendererState(true);
		}
	}

	public void FullReveal(bool force = false)
	{
		// A non-forced call does nothing unless CanDoFullReveal is set; _hidden turning false also
		// stops every later Reveal, DoUpdate fade and RevealCheck.
		if (!_hidden || (!force && !CanDoFullReveal))
		{
			return;
		}
		_hidden = false;
		SetRendererState(true);
		for (int i = 0; i < _replacedMaterials.Count; i++)
		{
			RendererMaterialInfo rendererMaterialInfo = _replacedMaterials[i];
			rendererMaterialInfo.ResetMaterials();
		}
		PlayEffectOnEnable.PrimeAndPlay(base.gameObject);
	}

	protected override void OnPlayerEnter(PlayerController player)
	{
		FullReveal();
	}

	private void OnPlayerActionStateChanged(PlayerControllerActionStateChangeEvent e)
	{
		// The `this != null` check drops events that arrive after Unity has destroyed this object.
		if (this != null && e.CurrentState == PlayerActionState.Stomping)
		{
			float sqrDistance = (e.Controller.transform.position - base.transform.position).sqrMagnitude;
			// 100 is StompRevealRange squared: a stomp within 10 units reveals the object.
			if (sqrDistance < 100f)
			{
				Reveal();
			}
		}
	}

	protected override void OnDestroy()
	{
		// Before Start, HiddenObjectMaterial still refers to the shared asset, so only the copy
		// made in Start is destroyed.
		if (_started && HiddenObjectMaterial != null)
		{
			Object.DestroyImmediate(HiddenObjectMaterial);
		}
		if (GlobalEvents.HasInstance)
		{
			GlobalEvents.Node.RemoveEventHandler<PlayerControllerActionStateChangeEvent>(OnPlayerActionStateChanged);
		}
	}
}
