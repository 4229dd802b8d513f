/*
 * Deactivates its GameObject once Duration seconds have passed since it was last enabled, and each
 * re-enable restarts the timer.
 */
using UnityEngine;

public class DisableAfterTimerOnEnable : MonoBehaviour
{
	public float Duration = 3f;
	private float _timerEnd;

	private void OnEnable()
	{
		_timerEnd = Time.time + Duration;
	}

	private void Update()
	{
		if (Time.time > _timerEnd)
		{
			gameObject.SetActive(false);
		}
	}
}
