/*
 * Shows or hides ToActivate while the player is inside the trigger, and forces it into the
 * opposite state at Start. Entry applies after an optional Delay; exit applies at once.
 */
using UnityEngine;

public class ToggleOnPlayerPresence : TriggerOnPlayerTrigger
{
	public GameObject ToActivate;
	public float Delay = 0f;
	public bool ActiveWhilePlayerIsHere = true;
	private bool playerPresent;

	void Start()
	{
		if(ToActivate == null)
			return;

		if(ToActivate.activeSelf == ActiveWhilePlayerIsHere)
		{
			ToActivate.SetActive(!ActiveWhilePlayerIsHere);
		}
	}

	void TriggerOn()
    {
		// Checking playerPresent drops a delayed activation if the player left during the delay.
		if (ToActivate != null && playerPresent) {
			ToActivate.SetActive (ActiveWhilePlayerIsHere);
		}
	}

	protected override void OnPlayerEnter(Melbetix.SuperLucky.Gameplay.Player.PlayerController player)
	{
        playerPresent = true;
        if(Delay > 0f)
        {
            HelperFunctions.DelayAction(this, TriggerOn, Delay);
        }
        else
        {
            TriggerOn();
        }
	}

	protected override void OnPlayerExit(Melbetix.SuperLucky.Gameplay.Player.PlayerController player)
    {
        playerPresent = false;
        if(ToActivate != null) {
            ToActivate.SetActive (!ActiveWhilePlayerIsHere);
        }
	}


}
