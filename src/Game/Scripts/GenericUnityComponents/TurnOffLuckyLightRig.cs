/*
 * Dims the lights found on the player object and its active children as this object's own Light
 * grows brighter, and restores them as it fades. Until a player exists, the lookup is retried
 * every frame. The original intensities are captured at lookup and used as the full-brightness
 * targets.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class TurnOffLuckyLightRig : MonoBehaviour
{
	private Light _myLight;

	private float _maxIntensity;

	private Light[] _lights;

	private float[] _lightIntensity;

	private PlayerController _player;

	private void Start()
	{
		TryAndFindLights();
	}

	private void TryAndFindLights()
	{
		_player = PlayerController.Instance;
		if (_player == null)
		{
			return;
		}
		_myLight = GetComponent<Light>();
		_maxIntensity = _myLight.intensity;
		_lights = _player.gameObject.GetComponentsInChildren<Light>();
		_lightIntensity = new float[_lights.Length];
		for (int i = 0; i < _lights.Length; i++)
		{
			_lightIntensity[i] = _lights[i].intensity;
		}
	}

	private void Update()
	{
		if (_player == null || _lights.Length == 0)
		{
			TryAndFindLights();
			return;
		}
		// Factor is the inverse of this light's share of its starting intensity. At half strength
		// the factor is 0.5, at full strength 0, and at zero 1, which gives the player lights
		// their original values.
		float factor = Mathf.Clamp01(1f - _myLight.intensity / _maxIntensity);
		SetIntensity(factor);
	}

	private void SetIntensity(float factor)
	{
		// Each frame covers 8×deltaTime of the remaining gap, about 13% at 60 fps. The clamp makes
		// a long frame jump straight to the target.
		float lerpAmount = Time.deltaTime * 8f;
		lerpAmount = Mathf.Clamp01(lerpAmount);
		for (int i = 0; i < _lights.Length; i++)
		{
			Light light = _lights[i];
			light.intensity = Mathf.Lerp(light.intensity, _lightIntensity[i] * factor, Mathf.Clamp01(lerpAmount));
		}
	}
}
