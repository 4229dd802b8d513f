/*
 * Acts as a charge receiver that powers up when a battery of matching PolarityColor, or the player
 * carrying one, enters its trigger, and powers down when it leaves. Powering up shows activeMesh,
 * sends a trigger or signal, and passes the charge to other receivers found within
 * chargeTransferDistance, which pass it on in turn. batteryPresent marks receivers powered
 * directly by a battery, so chained on and off calls skip them. The charged flag stops the chain
 * from looping back forever.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Events;
using UnityEngine;

public class chargeBall_Receiver : MonoBehaviour
{
	private bool charged;
	public string PolarityColor = "Gold";
	public bool isSwitch;
	public GameObject activeMesh;
	/// <summary>
	/// True only while a battery, or the player carrying one, is inside this receiver's trigger;
	/// set in OnTriggerEnter and cleared in OnTriggerExit.
	/// </summary>
	private bool batteryPresent;
	public float chargeTransferDistance = 10f;
	public bool canTransferCharge = true;
	[SharedTrigger(VisualLinkType.Trigger, true)]
	public string onTriggerName;
	[SharedTrigger(VisualLinkType.Trigger, true)]
	public string offTriggerName;

	private void Start()
	{
	}

	private void Update()
	{
	}

	private chargeBall_Receiver getChargeScript(GameObject target)
	{
		return target.GetComponent<chargeBall_Receiver>();
	}

	private bool hasChargeScript(GameObject target)
	{
		if (target.GetComponent<chargeBall_Receiver>() != null)
		{
			return true;
		}
		return false;
	}

	private bool hasChargeBallScript(GameObject target)
	{
		// Returns true only for a chargeBall_proximity whose PolarityColor matches this
		// receiver's, so batteries of another colour are ignored.
		if (target.GetComponent<chargeBall_proximity>() != null)
		{
			chargeBall_proximity proximity = target.GetComponent<chargeBall_proximity>();
			if (proximity.PolarityColor == PolarityColor)
			{
				return true;
			}
			return false;
		}
		return false;
	}

	private bool isPlayer(GameObject target)
	{
		if (target.GetComponent<PlayerController>() != null)
		{
			return true;
		}
		return false;
	}

	/// <summary>
	/// Called by neighbouring receivers; a receiver powered by its own battery ignores chained
	/// signals, so it stays on when the chain turns off.
	/// </summary>
	private void chargeTransferOn()
	{
		if (!batteryPresent)
		{
			activateReceiver();
		}
	}

	private void chargeTransferOff()
	{
		if (!batteryPresent)
		{
			disableReceiver();
		}
	}

	private void activateReceiver()
	{
		// The charged check ends the chain: the sphere search also finds receivers that are
		// already charged, including this one, and they return here at once.
		if (!charged)
		{
			charged = true;
			Renderer activeMeshRenderer = activeMesh.GetComponent<Renderer>();
			activeMeshRenderer.enabled = true;
			// In switch mode the same onTriggerName carries a signal value, 1 for on and 0 for
			// off, instead of separate on and off triggers.
			if (!isSwitch)
			{
				SharedTrigger.Send(this, onTriggerName, base.gameObject, ClockworkTriggerType.Manual);
			}
			else
			{
				SharedTrigger.SendSignal(this, onTriggerName, 1f, base.gameObject);
			}
			if (canTransferCharge)
			{
				// Layer mask 19 limits which colliders are found; each receiver found within the
				// radius is asked to charge, and each of those repeats this search from its own
				// position.
				Collider[] nearbyColliders = Physics.OverlapSphere(base.transform.position, chargeTransferDistance, 19);
				for (int i = 0; i < nearbyColliders.Length; i++)
				{
					if (hasChargeScript(nearbyColliders[i].gameObject))
					{
						chargeBall_Receiver chargeScript = getChargeScript(nearbyColliders[i].gameObject);
						chargeScript.chargeTransferOn();
					}
				}
			}
		}
	}

	private void OnTriggerEnter(Collider other)
	{
		if (hasChargeBallScript(other.gameObject))
		{
			batteryPresent = true;
			activateReceiver();
		}
		else if (isPlayer(other.gameObject))
		{
			// Reads the player's PickedUpObject, so a player entering while carrying a matching
			// battery counts the same as the battery itself.
			if (hasChargeBallScript(PlayerController.Instance.PickedUpObject.gameObject))
			{
				batteryPresent = true;
				activateReceiver();
			}
		}
		else if ((hasChargeScript(other.gameObject)) && (canTransferCharge))
		{
			chargeBall_Receiver chargeScript = getChargeScript(other.gameObject);
			// When two receivers touch, the charged one passes its charge to the other, whichever
			// of the two this is.
			if (charged == true)
			{
				chargeScript.chargeTransferOn();
			}
			else if ((chargeScript.charged == true) && (charged == false))
			{
				activateReceiver();
			}
		}
	}

	private void disableReceiver()
	{
		if (charged)
		{
			// charged is cleared before the neighbour search, so when a neighbour calls back into
			// this receiver, the check above stops the recursion.
			charged = false;
			Renderer activeMeshRenderer = activeMesh.GetComponent<Renderer>();
			activeMeshRenderer.enabled = false;
			if (!isSwitch)
			{
				SharedTrigger.Send(this, offTriggerName, base.gameObject, ClockworkTriggerType.Manual);
			}
			else
			{
				// Sends 0 on onTriggerName, not offTriggerName, so listeners in switch mode get on
				// and off on one channel.
				SharedTrigger.SendSignal(this, onTriggerName, 0f, base.gameObject);
			}
			if (canTransferCharge)
			{
				Collider[] nearbyColliders = Physics.OverlapSphere(base.transform.position, chargeTransferDistance, 19);
				for (int i = 0; i < nearbyColliders.Length; i++)
				{
					if (hasChargeScript(nearbyColliders[i].gameObject))
					{
						chargeBall_Receiver chargeScript = getChargeScript(nearbyColliders[i].gameObject);
						chargeScript.chargeTransferOff();
					}
				}
			}
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (hasChargeBallScript(other.gameObject))
		{
			batteryPresent = false;
			disableReceiver();
		}
		else if (isPlayer(other.gameObject))
		{
			if (hasChargeBallScript(PlayerController.Instance.PickedUpObject.gameObject))
			{
				batteryPresent = false;
				disableReceiver();
			}
		}
		else if ((hasChargeScript(other.gameObject)) && (canTransferCharge))
		{
			chargeBall_Receiver chargeScript = getChargeScript(other.gameObject);
			if (charged == true)
			{
				chargeScript.chargeTransferOff();
			}
			else if ((batteryPresent == false) && (chargeScript.charged == true))
			{
				disableReceiver();
			}
		}
	}

	private void OnDrawGizmos()
	{
		VisualLinkManager.DrawOutput(onTriggerName, this, VisualLinkType.Trigger);
	}
}
