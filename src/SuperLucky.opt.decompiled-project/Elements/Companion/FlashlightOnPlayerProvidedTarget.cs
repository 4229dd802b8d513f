/*
 * Runs a companion's two lights: a spotlight that fades in while the companion's reticle is
 * active, and a point light that otherwise serves as a dim lantern. A player fire event puts a
 * helper object a set distance back from the aim point, fades to the point light and sends a go-to
 * event toward that object. When an end-of-movement platform event arrives, the point light ramps
 * up to its glow range and intensity, holds, then ramps back and clears lantern mode. While
 * lantern mode is set, Update ignores the reticle. Start records the original light values that
 * every later transition returns to.
 */
using System.Collections;
using Melbetix.SuperLucky.Gameplay.Npc.Companion;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

namespace Melbetix.SuperLucky.Elements.Companion
{

public class FlashlightOnPlayerProvidedTarget : NPCModifier
{
	[SerializeField]
	private float _lightTransitionDuration = 0.5f;

	/// <summary>
	/// Not serialized; used as the SmoothDamp smooth time in Update.
	/// </summary>
	private float _flashlightRangeLerpDuration = 0.5f;

	[Tooltip("The aimed flashlight activated by alt-action trigger")]
	[SerializeField]
	private Light _spotLight;

	[Tooltip("The passive dim 'lantern' light when trigger isn't held")]
	[SerializeField]
	private Light _pointLight;

	private bool _isAiming;

	private float _distanceToAimTarget;

	/// <summary>
	/// Velocity that SmoothDamp updates by reference, so it must persist between frames.
	/// </summary>
	private float _flashlightRangeMeasuredLerpSpeed;

	private float _originalIntensitySpotLight;

	private float _originalIntensityPointLight;

	private float _originalRangePointLight;

	[SerializeField]
	private float _glowLampIntensityPointLight = 1.5f;

	[SerializeField]
	private float _glowLampRangePointLight = 30f;

	[SerializeField]
	private float _glowDurationRampUp = 0.5f;

	[SerializeField]
	private float _glowDurationBeforeReturning = 3.5f;

	private GameObject _glowTarget;

	private bool _isGlowLanternMode;

	private CompanionFollowPlayerElement _followElement;

	private CompanionElement _companion;

	[SerializeField]
	private float _offsetFromSurfaceGlowLantern = 15f;

	/// <summary>
	/// Added to the reticle distance so the spotlight range ends three units beyond the aimed
	/// point.
	/// </summary>
	private const float _spotLightRangeExtension = 3f;

	private void Start()
	{
		PlayerController.Instance.Events.RegisterEventHandler<PlayerCompanionFireEvent>(OnFirePressedEvent);
		Events.RegisterEventHandler<PlatformActionEvent>(OnArrivedAtGoToDestination);
		_followElement = base.transform.parent.GetComponent<CompanionFollowPlayerElement>();
		_companion = HelperFunctions.FindComponentUpwards<CompanionElement>(this, false);
		// Originals are read before the spotlight is zeroed, so fading the spotlight back in
		// restores its designed intensity.
		_originalIntensitySpotLight = _spotLight.intensity;
		_originalIntensityPointLight = _pointLight.intensity;
		_originalRangePointLight = _pointLight.range;
		_spotLight.intensity = 0f;
	}

	private void OnArrivedAtGoToDestination(PlatformActionEvent e)
	{
		if (e.ActionType == PlatformActionType.OnEndMovement)
		{
			StartCoroutine(GlowAtDestination());
		}
	}

	private IEnumerator GlowAtDestination()
	{
		NPC.Target = base.gameObject;
		float timer = Time.time;
		// Example: with a 0.5 s ramp, at 0.25 s t is 0.5, so the range is midway between the
		// original range and the glow range (30 by default).
		while (Time.time - timer < _glowDurationRampUp)
		{
			float t = (Time.time - timer) / _glowDurationRampUp;
			_pointLight.range = Mathf.Lerp(_originalRangePointLight, _glowLampRangePointLight, t);
			_pointLight.intensity = Mathf.Lerp(_originalIntensityPointLight, _glowLampIntensityPointLight, t);
			yield return null;
		}
		if (_followElement != null)
		{
			// The follow element pauses for the hold plus one ramp, 3.5 + 0.5 = 4 s by default.
			yield return StartCoroutine(_followElement.PauseThenReturn(_glowDurationBeforeReturning + _glowDurationRampUp));
		}
		else
		{
			yield return new WaitForSeconds(_glowDurationBeforeReturning);
		}
		timer = Time.time;
		while (Time.time - timer < _glowDurationRampUp)
		{
			float t = (Time.time - timer) / _glowDurationRampUp;
			_pointLight.range = Mathf.Lerp(_glowLampRangePointLight, _originalRangePointLight, t);
			_pointLight.intensity = Mathf.Lerp(_glowLampIntensityPointLight, _originalIntensityPointLight, t);
			yield return null;
		}
		// Lantern mode is only cleared here, so further fire presses are ignored until the whole
		// glow sequence ends.
		_isGlowLanternMode = false;
	}

	private void OnFirePressedEvent(PlayerCompanionFireEvent e)
	{
		if (!_isGlowLanternMode && _companion != null)
		{
			_isGlowLanternMode = true;
			// The helper object is created once and reused for later presses.
			if (_glowTarget == null)
			{
				_glowTarget = new GameObject("LanternTarget");
			}
			// Example: companion at (0,0,10) and aim point at origin gives direction (0,0,1), so
			// the target lands at (0,0,15).
			Vector3 directionFromTarget = (base.transform.position - e.PlayerAimTarget).normalized;
			Vector3 offsetFromTarget = directionFromTarget * _offsetFromSurfaceGlowLantern;
			_glowTarget.transform.position = e.PlayerAimTarget + offsetFromTarget;
			_glowTarget.transform.rotation = base.transform.localRotation;
			// Fades the spotlight to zero and the point light to its original intensity.
			StartCoroutine(TransitionBetweenLights(isFlashlightOn: false));
			PlayerController.Instance.Events.SendEvent(new PlayerCompanionGoToEvent(_glowTarget.transform));
		}
	}

	private IEnumerator TransitionBetweenLights(bool isFlashlightOn)
	{
		float spotLightLerpTarget = (isFlashlightOn ? _originalIntensitySpotLight : 0f);
		float pointLightLerpTarget = (isFlashlightOn ? 0f : _originalIntensityPointLight);
		// Starting values are read now rather than taken from the originals, so a transition
		// continues from wherever an earlier one left the lights.
		float startingPointLightIntensity = _pointLight.intensity;
		float startingSpotLightIntensity = _spotLight.intensity;
		float timer = Time.time;
		while (Time.time - timer < _lightTransitionDuration)
		{
			// Outside lantern mode, stops fading once the aim state no longer matches the
			// requested direction.
			if (isFlashlightOn != _isAiming && !_isGlowLanternMode)
			{
				break;
			}
			float t = (Time.time - timer) / _lightTransitionDuration;
			_spotLight.intensity = Mathf.Lerp(startingSpotLightIntensity, spotLightLerpTarget, t);
			_pointLight.intensity = Mathf.Lerp(startingPointLightIntensity, pointLightLerpTarget, t);
			yield return null;
		}
	}

	private void Update()
	{
		if (!_isGlowLanternMode && _companion != null && _companion.ReticleState != null)
		{
			if (_isAiming)
			{
				// Damps toward the distance stored on the previous frame, because it is only
				// refreshed at the end of Update.
				_spotLight.GetComponent<Light>().range = Mathf.SmoothDamp(_spotLight.GetComponent<Light>().range, _distanceToAimTarget, ref _flashlightRangeMeasuredLerpSpeed, _flashlightRangeLerpDuration);
			}
			// A transition starts only when the reticle state changes, not on every frame.
			if (_isAiming != _companion.ReticleState.IsReticleActive)
			{
				_isAiming = _companion.ReticleState.IsReticleActive;
				StartCoroutine(TransitionBetweenLights(_companion.ReticleState.IsReticleActive));
			}
			_distanceToAimTarget = Vector3.Distance(_companion.ReticleState.ReticleWorldPosition, _spotLight.transform.position) + _spotLightRangeExtension;
		}
	}
}
}
