/*
 * Shakes every live ObjectShake object vertically at once. Each object adds itself to a static
 * list on Awake and removes itself on OnDestroy, and DoShake arms every object in that list.
 * Update then moves the object down and back up along a half sine wave.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Random = UnityEngine.Random;

public class ObjectShake : MonoBehaviour
{
	private const float MagnitudeScalar = 0.25f;
	private const float ShakeInterval = 0.1f;
	private const float RandomShakeVariance = 0.1f;

	private static List<ObjectShake> _objectsToShake = new List<ObjectShake>();

	private float _shakeBeginTime;
	private float _shakeEndTime;
	private float _lastY;
	private float _shakeMagnitude;
	private bool _shakeActive;

	public static void DoShake(float magnitude = 1f)
	{
		for (int i = 0; i < _objectsToShake.Count; i++)
		{
			var item = _objectsToShake[i];
			if (item != null)
			{
				item.DoShakeInternal(magnitude);
			}
		}
	}

	private void DoShakeInternal(float magnitude)
	{
		_shakeActive = true;
		_shakeMagnitude = magnitude;
		_shakeBeginTime = Time.time;
		// The shake lasts 0.1 seconds plus up to 0.1 random seconds, so shaking objects finish at
		// slightly different times.
		_shakeEndTime = _shakeBeginTime + ShakeInterval + Random.value * RandomShakeVariance;
		_lastY = 0f;
	}

	private void Awake()
	{
		_objectsToShake.Add(this);
	}

	private void OnDestroy()
	{
		_objectsToShake.Remove(this);
	}

	private void Update()
	{
		if (_shakeActive)
		{
			float t = (Time.time - _shakeBeginTime) / (_shakeEndTime - _shakeBeginTime);
			if (t >= 1f)
				_shakeActive = false;
	
			t = Mathf.Clamp01(t);
			var shakeAmount = Mathf.Sin(t * Mathf.PI) * MagnitudeScalar * _shakeMagnitude;
			// Only the change since the last frame is applied, so other movement during the shake
			// is kept and the object ends where it started, since sin(pi) is 0. For magnitude 1,
			// the peak offset is 0.25 down at t = 0.5.
			var deltaY = shakeAmount - _lastY;
			_lastY = shakeAmount;

			if (deltaY != 0f)
			{
				transform.position += Vector3.down * deltaY;
			}
		}
	}
}
