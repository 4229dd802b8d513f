/*
 * Reads the totemPosition flag from the RegisteringTailSwipes component on each of three totem
 * tiers. When all three are set, it fires the shared trigger named by TotemSolvedTrigger.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;

public class TotemLogic : Element
{
	[SharedTrigger(VisualLinkType.Trigger, true)]
	public string TotemSolvedTrigger;
	public GameObject totemTier1;
	public GameObject totemTier2;
	public GameObject totemTier3;
	public bool totemStatus1;
	public bool totemStatus2;
	public bool totemStatus3;

	private void Start()
	{
	}

	private void Update()
	{
	}

	/// <summary>
	/// Another object must call this whenever a tier may have changed. The trigger is sent again on
	/// every call while all three flags are true.
	/// </summary>
	public void TotemCompleteCheck()
	{
		totemStatus1 = totemTier1.GetComponent<RegisteringTailSwipes>().totemPosition;
		totemStatus2 = totemTier2.GetComponent<RegisteringTailSwipes>().totemPosition;
		totemStatus3 = totemTier3.GetComponent<RegisteringTailSwipes>().totemPosition;
		if (totemStatus1 && totemStatus2 && totemStatus3)
		{
			SharedTrigger.Send(TotemSolvedTrigger, base.gameObject, ClockworkTriggerType.Manual);
		}
	}
}
