/*
 * Reacts to the player and the companion entering or leaving this volume, and to
 * PlayerTriggerEvent broadcasts. CheckTrigger lets at most one enter hook through per frame across
 * all these paths, and only while a PlayerController instance exists. Exit hooks are not gated
 * this way. Stay hooks run only when a subclass calls EvaluateTriggerStay from its own stay
 * handling.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class TriggerOnPlayerTrigger : Element
{
	public bool DoesNotRespondToTriggerVolumes;

	/// <summary>
	/// Frame number of the last accepted enter. The player, companion and event paths all share it.
	/// </summary>
	private int _lastTriggerFrame;

	public bool PlayerIsInside { get; protected set; }

	public bool CompanionIsInside { get; protected set; }

	public bool CurrentTriggerIsTailSwipe { get; private set; }

	public static bool IsPlayerTrigger(Collider other)
	{
		return other.CompareTag("Player");
	}

	public static bool IsCompanionTrigger(Collider other)
	{
		return other.CompareTag("Companion");
	}

	protected virtual void OnPlayerEnter(PlayerController player)
	{
	}

	protected virtual void OnPlayerExit(PlayerController player)
	{
	}

	protected virtual void OnPlayerStay(PlayerController player)
	{
	}

	protected virtual void OnCompanionEnter(PlayerController player, Collider companionCollider)
	{
	}

	protected virtual void OnCompanionExit(PlayerController player, Collider companionCollider)
	{
	}

	protected virtual void OnCompanionStay(PlayerController player, Collider companionCollider)
	{
	}

	private bool CheckTrigger()
	{
		// CheckTrigger records the frame when it succeeds, so calling it uses up the slot. For
		// example, if the player and the companion enter in the same frame, only the first of the
		// two enter hooks runs.
		if (Time.frameCount != _lastTriggerFrame && PlayerController.Instance != null)
		{
			_lastTriggerFrame = Time.frameCount;
			return true;
		}
		return false;
	}

	protected virtual void Awake()
	{
		Events.RegisterEventHandler<PlayerTriggerEvent>(OnPlayerTrigger);
	}

	protected virtual void OnDestroy()
	{
	}

	protected virtual void OnPlayerTrigger(PlayerTriggerEvent e)
	{
		// this != null uses Unity's equality so the check fails once the object is destroyed. A
		// null e.Other applies the event to every listener; otherwise it applies only when e.Other
		// is this transform or one of its descendants.
		if (this != null && base.enabled && !DoesNotRespondToTriggerVolumes && CheckTrigger() && (e.Other == null || e.Other.transform == base.transform || e.Other.transform.IsDeepChildOf(base.transform)))
		{
			CurrentTriggerIsTailSwipe = e.IsTailSwipe;
			OnPlayerEnter(e.Controller);
		}
	}

	protected virtual void OnTriggerEnter(Collider other)
	{
		if (IsPlayerTrigger(other))
		{
			CurrentTriggerIsTailSwipe = false;
			// The inside flag is set before the frame gate, so it stays accurate even when the
			// enter hook is suppressed.
			PlayerIsInside = true;
			if (CheckTrigger())
			{
				OnPlayerEnter(PlayerController.Instance);
			}
		}
		if (IsCompanionTrigger(other))
		{
			CompanionIsInside = true;
			if (CheckTrigger())
			{
				OnCompanionEnter(PlayerController.Instance, other);
			}
		}
	}

	protected void EvaluateTriggerStay(Collider other)
	{
		if (IsPlayerTrigger(other))
		{
			CurrentTriggerIsTailSwipe = false;
			OnPlayerStay(PlayerController.Instance);
		}
		if (IsCompanionTrigger(other))
		{
			OnCompanionStay(PlayerController.Instance, other);
		}
	}

	private void OnTriggerExit(Collider other)
	{
		if (IsPlayerTrigger(other))
		{
			PlayerIsInside = false;
			// Exit is not gated by CheckTrigger, so it can run without a matching enter hook
			// having fired.
			OnPlayerExit(PlayerController.Instance);
		}
		if (IsCompanionTrigger(other))
		{
			CompanionIsInside = false;
			OnCompanionExit(PlayerController.Instance, other);
		}
	}
}
