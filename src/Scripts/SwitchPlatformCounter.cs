/*
 * Keeps a running total of switched-on platforms. When the total equals CountValue, it reveals the
 * reward, enables the animator and the hit object, and sets Revealed. It then stops every listed
 * platform's pending flash and repaints it green. The reward starts hidden and the animator
 * disabled.
 */
using System.Collections.Generic;
using UnityEngine;

public class SwitchPlatformCounter : MonoBehaviour
{
	public List<SwitchPlatform> Platforms = new List<SwitchPlatform>();
	private int Counter;
	public int CountValue;
	public GameObject Reward;
	public GameObject CounterHitObject;
	public Animator AnimationToPlay;
	public bool Revealed;

	private void Start()
	{
		if (Reward != null)
		{
			Reward.SetActive(false);
		}
		Revealed = false;
		if (AnimationToPlay != null)
		{
			AnimationToPlay.enabled = false;
		}
	}

	public void IncreaseCounter()
	{
		Counter++;
		print("Counter = " + Counter);
		CheckForSpawn();
	}

	public void DecreaseCounter()
	{
		Counter--;
		print("Counter = " + Counter);
		CheckForSpawn();
	}

	private void CheckForSpawn()
	{
		// The check is for exact equality after each change of one. It therefore also fires on the
		// way down, for example when CountValue is 2 and the count falls from 3 to 2.
		if (Counter == CountValue)
		{
			if (Reward != null)
			{
				Reward.SetActive(true);
				print("Spawning Reward!");
			}
			Revealed = true;
			if (AnimationToPlay != null)
			{
				AnimationToPlay.enabled = true;
			}
			if (CounterHitObject != null)
			{
				CounterHitObject.SetActive(true);
			}
			ResetPlatforms();
		}
	}

	private void ResetPlatforms()
	{
		Debug.Log("SWP - Reset Platforms");
		// Only platforms in the Platforms list are reset, and their On flags are left as they are.
		for (int i = 0; i < Platforms.Count; i++)
		{
			Debug.Log("Resetting platform # " + i);
			Platforms[i].KillResetPlatform();
			Platforms[i].rend.material.color = Color.green;
		}
	}

	private void Update()
	{
	}
}
