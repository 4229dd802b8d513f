/*
 * A platform that toggles on each collision and shows its state by color, green for on and red for
 * off. Every switch on or off is reported to a shared SwitchPlatformCounter. With Reset and
 * FlashOnReset set, switching on also starts a timed coroutine that flashes the platform and then
 * switches it off. That coroutine is held in currentCoroutine so that a later hit, or the counter,
 * can stop it. Once the counter reports Revealed, collisions still play the animation but no
 * longer change state.
 */
using System.Collections;
using UnityEngine;

public class SwitchPlatform : MonoBehaviour
{
	public Renderer rend;
	private bool On;
	public bool StartOn;
	public bool Reset;
	public bool FlashOnReset;
	public bool AnimateOnReset;
	private bool resetting;
	public float TimeBeforeReset = 4f;
	public float ResetTime = 0.5f;
	private Coroutine currentCoroutine;
	private IEnumerator coroutine_resetflash;
	public SwitchPlatformCounter CounterObject;

	private void Start()
	{
		this.On = false;
		this.rend = base.GetComponent<Renderer>();
		// StartOn is applied before any collision, so a platform that starts on already counts
		// toward the counter's total.
		this.CheckStartOnState(this.StartOn);
		this.coroutine_resetflash = this.ResetPlatformFlash(this.TimeBeforeReset, this.ResetTime);
	}

	private void CheckStartOnState(bool state)
	{
		print("CheckStartOnState");
		if (state)
		{
			this.rend.material.color = Color.green;
			this.On = true;
			print("CheckStartOnState = " + On);
			this.CounterObject.IncreaseCounter();
		}
		else if (!state)
		{
			this.rend.material.color = Color.red;
			this.On = false;
		}
	}

	/// <summary>
	/// Stops the tracked flash coroutine, if there is one, and forgets it, so each platform has at
	/// most one reset sequence running.
	/// </summary>
	private void StopReset()
	{
		if (currentCoroutine != null)
		{
			Debug.Log("Current Coroutine is not NULL - Stopping Current Coroutine");
			base.StopCoroutine(currentCoroutine);
		}
		currentCoroutine = null;
	}

	/// <summary>
	/// The previous sequence is stopped first. Otherwise two coroutines could flip the color and
	/// each decrement the counter.
	/// </summary>
	private void StartReset(IEnumerator iCoroutine)
	{
		StopReset();
		currentCoroutine = StartCoroutine(iCoroutine);
		Debug.Log("Starting Current Coroutine to Reset");
	}

	private void ClearReset()
	{
		Debug.Log("Clearing Coroutine Reset");
		if (currentCoroutine != null)
		{
			return;
		}
		currentCoroutine = null;
	}

	/// <summary>
	/// An off platform turns on and increments the counter. An on platform turns off, decrements
	/// the counter and cancels any pending flash. Example with FlashOnReset, TimeBeforeReset 4 and
	/// ResetTime 0.5: the platform goes green at once, turns red at 4 s, then alternates after each
	/// of eight 0.5 s waits and ends red and off at 8 s.
	/// </summary>
	private void OnCollisionEnter(Collision collision)
	{
		GetComponent<Animator>().Play("switchplatform");
		resetting = false;
		// After the reveal, platforms keep whatever state they have, and the counter has already
		// painted them green.
		if (!CounterObject.Revealed)
		{
			ClearReset();
			print("On State = " + On);
			if (!On)
			{
				if (Reset)
				{
					if (FlashOnReset)
					{
						resetting = true;
						StartReset(ResetPlatformFlash(TimeBeforeReset, ResetTime));
					}
					else if (AnimateOnReset)
					{
					}
					// The on state and count are set at once; the flash coroutine, if started,
					// undoes them when it finishes.
					rend.material.color = Color.green;
					On = true;
					CounterObject.IncreaseCounter();
				}
				else
				{
					rend.material.color = Color.green;
					On = true;
					CounterObject.IncreaseCounter();
				}
			}
			else if (On)
			{
				resetting = false;
				StopReset();
				rend.material.color = Color.red;
				On = false;
				CounterObject.DecreaseCounter();
			}
		}
	}

	private void Update()
	{
	}

	/// <summary>
	/// The counter calls this when its goal is met, so that a pending flash cannot later turn the
	/// platform red and lower the count.
	/// </summary>
	public void KillResetPlatform()
	{
		if (currentCoroutine != null)
		{
			Debug.Log("Stopping the reset coroutine");
			base.StopCoroutine(currentCoroutine);
		}
	}

	/// <summary>
	/// The flash ends with the same off state and decrement that a second hit would apply. Because
	/// a hit stops the coroutine, only one of the two ever runs for a given on period.
	/// </summary>
	private IEnumerator ResetPlatformFlash(float time, float resetTime)
	{
		Debug.Log("Inside IEnumerator ResetPlatformFlash");
		yield return new WaitForSeconds(time);
		rend.material.color = Color.red;
		yield return new WaitForSeconds(resetTime);
		rend.material.color = Color.green;
		yield return new WaitForSeconds(resetTime);
		rend.material.color = Color.red;
		yield return new WaitForSeconds(resetTime);
		rend.material.color = Color.green;
		yield return new WaitForSeconds(resetTime);
		rend.material.color = Color.red;
		yield return new WaitForSeconds(resetTime);
		rend.material.color = Color.green;
		yield return new WaitForSeconds(resetTime);
		rend.material.color = Color.red;
		yield return new WaitForSeconds(resetTime);
		rend.material.color = Color.green;
		yield return new WaitForSeconds(resetTime);
		rend.material.color = Color.red;
		On = false;
		CounterObject.DecreaseCounter();
	}
}
