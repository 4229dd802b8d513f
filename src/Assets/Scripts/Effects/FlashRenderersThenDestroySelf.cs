/*
 * Blinks the renderers collected at Start off for OffDuration, then back on, and by default
 * destroys the object after TotalDuration. Automatic mode stays solid for InitialSolidDuration,
 * then flashes every SlowFlashInterval and switches to FastFlashInterval for the last FastDuration
 * seconds; ManualFlash instead flashes only when DoFlash is called.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class FlashRenderersThenDestroySelf : MonoBehaviour {

	[Tooltip("If set, this will only flash when DoFlash is called externally, and it will not destroy itself.")]
	public bool ManualFlash;

	public float SlowFlashInterval = 0.5f;
	public float FastFlashInterval = 0.25f;
	public float OffDuration = 0.1f;
	public float InitialSolidDuration = 3;
	public float TotalDuration = 6;
	public float FastDuration = 2;
	float _nextFlash;
	bool _state = true;
	float _spawnTime;

	List<Renderer> _renderers;
	private bool _started;

	void Start() {
		// DoFlash may run setup before Unity's own Start, so this guard keeps the spawn time from
		// resetting and a second Destroy from being scheduled.
		if (_started) {
			return;
		}

		_started = true;
		_nextFlash = Time.time + SlowFlashInterval;
		_spawnTime = Time.time;
		_renderers = HelperFunctions.FindComponentsInChildren<Renderer>(this);
		if (!ManualFlash) {
			Destroy(gameObject, TotalDuration);
		}
	}

	IEnumerator FlashRenderers() {
		for (int i = 0; i < _renderers.Count; i++) {
			Renderer r = _renderers[i];
			if (r != null) {
				r.enabled = false;
			}
		}
		yield return new WaitForSeconds(OffDuration);
		for (int i = 0; i < _renderers.Count; i++) {
			Renderer r = _renderers[i];
			if (r != null) {
				r.enabled = true;
			}
		}
	}

	public void DoFlash() {
		Start();
		StartCoroutine(FlashRenderers());
	}

	void Update() {
		if (ManualFlash) {
			return;
		}

		if (Time.time < _spawnTime + InitialSolidDuration) {
			return;
		}

		if (Time.time > _nextFlash) {
			// With defaults of 6 total and 2 fast, flashes after 4 seconds use the 0.25 interval.
			float next = (Time.time > _spawnTime + TotalDuration - FastDuration) ? (FastFlashInterval) : (SlowFlashInterval);

			_nextFlash = Time.time + next;
			_state = !_state;
			StartCoroutine(FlashRenderers());
		}
	}
}
