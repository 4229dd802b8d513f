/*
 * Turns player contact into OnPlayerEnter, OnPlayerStay and OnPlayerExit calls for subclasses. The
 * contact can come from a PlayerCollisionEvent registered in Awake, or from Unity collision
 * callbacks on objects tagged Player. Enter and stay calls pass through CheckTrigger, which allows
 * at most one per frame; exit calls are not limited. Each path first stores the hit rigidbody and
 * the contact normal in protected properties, so the hooks can read them.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class TriggerOnPlayerCollision : Element
{
	private int _lastTriggerFrame;

	public bool PlayerIsInside { get; private set; }

	public bool IsTriggerTailSwipe { get; private set; }

	public Collision LastCollisionInfo { get; set; }

	protected Vector3 CollisionNormal { get; set; }

	protected Rigidbody HitBody { get; set; }

	/// <summary>
	/// Returns true only on the first call in a frame. If an event and OnCollisionEnter arrive in
	/// the same frame, the second is dropped, and IsTriggerTailSwipe keeps the first call's value.
	/// </summary>
	private bool CheckTrigger(bool isTailSwipe = false)
	{
		if (Time.frameCount != _lastTriggerFrame)
		{
			IsTriggerTailSwipe = isTailSwipe;
			_lastTriggerFrame = Time.frameCount;
			return true;
		}
		return false;
	}

	protected virtual void Awake()
	{
		Events.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerCollision);
	}

	private void OnPlayerCollision(PlayerCollisionEvent e)
	{
		if (CheckTrigger(e.CollisionType == PlayerCollisionType.TailSwipe))
		{
			HitBody = e.Controller.GetComponent<Rigidbody>();
			CollisionNormal = e.HitNormal;
			OnPlayerEnter(e.Controller);
		}
	}

	protected virtual void OnPlayerEnter(PlayerController player)
	{
	}

	protected virtual void OnPlayerStay(PlayerController player)
	{
	}

	protected virtual void OnPlayerExit(PlayerController player)
	{
	}

	/// <summary>
	/// Unity does not call this by itself; a subclass must call it, for example from
	/// OnCollisionStay. PlayerIsInside is set even when this frame's trigger is already used.
	/// </summary>
	protected void EvaluateCollisionStay(Collision collision)
	{
		if (collision.transform.CompareTag("Player"))
		{
			HitBody = collision.rigidbody;
			PlayerIsInside = true;
			if (CheckTrigger())
			{
				// Only the first contact point's normal is kept.
				CollisionNormal = collision.contacts[0].normal;
				OnPlayerStay(PlayerController.Instance);
			}
		}
	}

	public void OnCollisionEnter(Collision collision)
	{
		if (collision.transform.CompareTag("Player"))
		{
			HitBody = collision.rigidbody;
			PlayerIsInside = true;
			if (CheckTrigger())
			{
				CollisionNormal = collision.contacts[0].normal;
				OnPlayerEnter(PlayerController.Instance);
			}
		}
	}

	public void OnCollisionExit(Collision collision)
	{
		if (collision.transform.CompareTag("Player"))
		{
			HitBody = collision.rigidbody;
			PlayerIsInside = false;
			CollisionNormal = Vector3.zero;
			OnPlayerExit(PlayerController.Instance);
		}
	}
}
