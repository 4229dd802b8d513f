/*
 * Plays eyelid blinks at random intervals through an Idle, Closing, Opening state machine driven
 * by Update. Each lid rotates about its local X axis from the pose captured at Start to
 * BlinkRotationAngle and back, over BlinkDuration.
 */
using UnityEngine;

public class PlayerBlink : MonoBehaviour
{
	private enum eBlinkState
	{
		Idle,
		Closing,
		Opening
	}

	public Transform[] EyeLids;

	public float MinBlinkInterval = 2f;

	public float MaxBlinkInterval = 5f;

	public float BlinkDuration = 0.15f;

	public float BlinkRotationAngle = 90f;

	/// <summary>
	/// Must keep the same length as EyeLids, since Update indexes both with the same counter.
	/// </summary>
	private Quaternion[] _initialLocalRotations;

	private float _nextBlinkInterval;

	private float _blinkElapsed;

	private eBlinkState _state;

	private void Start()
	{
		_nextBlinkInterval = ComputeNextBlinkInterval();
		_state = eBlinkState.Idle;
		_blinkElapsed = 0f;
		_initialLocalRotations = new Quaternion[EyeLids.Length];
		for (int i = 0; i < EyeLids.Length; i++)
		{
			_initialLocalRotations[i] = EyeLids[i].localRotation;
		}
	}

	private void Update()
	{
		switch (_state)
		{
		case eBlinkState.Idle:
			if (Time.time >= _nextBlinkInterval)
			{
				_state = eBlinkState.Closing;
				// The next blink time is taken from when this blink starts, so the interval
				// includes the blink itself.
				_nextBlinkInterval = ComputeNextBlinkInterval();
			}
			break;
		case eBlinkState.Closing:
		{
			_blinkElapsed += Time.deltaTime;
			// Closing covers the first half; e.g. duration 0.15 closes in 0.075 s, and at 0.0375 s
			// closedAmount is 0.5, a 45° turn with the default angle.
			float closedAmount = Mathf.Clamp01(_blinkElapsed / (BlinkDuration * 0.5f));
			for (int j = 0; j < EyeLids.Length; j++)
			{
				// Starting from the stored rotation each frame keeps Rotate from accumulating.
				EyeLids[j].localRotation = _initialLocalRotations[j];
				EyeLids[j].Rotate(Vector3.right, closedAmount * (0f - BlinkRotationAngle), Space.Self);
			}
			if (_blinkElapsed >= BlinkDuration * 0.5f)
			{
				_state = eBlinkState.Opening;
			}
			break;
		}
		case eBlinkState.Opening:
		{
			_blinkElapsed += Time.deltaTime;
			// Mirrors closing over the second half; at 0.1125 s closedAmount is 1 - 0.0375/0.075 =
			// 0.5.
			float closedAmount = Mathf.Clamp01(1f - (_blinkElapsed - BlinkDuration * 0.5f) / (BlinkDuration * 0.5f));
			for (int i = 0; i < EyeLids.Length; i++)
			{
				EyeLids[i].localRotation = _initialLocalRotations[i];
				EyeLids[i].Rotate(Vector3.right, closedAmount * (0f - BlinkRotationAngle), Space.Self);
			}
			if (_blinkElapsed >= BlinkDuration)
			{
				for (int k = 0; k < EyeLids.Length; k++)
				{
					// Snaps lids exactly back to rest so no leftover angle remains.
					EyeLids[k].localRotation = _initialLocalRotations[k];
				}
				_blinkElapsed = 0f;
				_state = eBlinkState.Idle;
			}
			break;
		}
		}
	}

	private float ComputeNextBlinkInterval()
	{
		return Time.time + Random.Range(MinBlinkInterval, MaxBlinkInterval);
	}
}
