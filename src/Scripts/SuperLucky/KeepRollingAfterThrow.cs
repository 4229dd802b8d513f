/*
 * Keeps a thrown rigidbody rolling at a fixed horizontal speed and bounces its heading off
 * near-vertical surfaces. OnThrow, subscribed in Start, sets Thrown and flattens the throw
 * velocity into the heading. FixedUpdate then replaces the horizontal velocity each physics step
 * while keeping the vertical one, unless the body is kinematic.
 */
using System;
using Melbetix.Unity;
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Pickups;

[RequireComponent(typeof(Rigidbody))]
public class KeepRollingAfterThrow : Element {
	public float TargetSpeed = 10f;
	public bool Thrown;

	public bool ReflectsOffRigidbodies;

	Vector3 _targetDirection;

	/// <summary>
	/// A contact counts as a wall only when its normal y lies strictly between -0.2 and 0.2; a
	/// normal with y 0.5, for example, is floor-like and ignored.
	/// </summary>
	public const float MagicHorizontalYNormal = 0.2f;

	// Use this for initialization
	void Start () {
		_targetDirection = Vector3.forward;
		Events.RegisterEventHandler<PickupController.ThrownEvent>(OnThrow);
	}

	void FixedUpdate () {

		if(Thrown && GetComponent<Rigidbody>().isKinematic == false){
			Vector3 rollSpeed = _targetDirection * TargetSpeed;

			rollSpeed.y = GetComponent<Rigidbody>().velocity.y;

			GetComponent<Rigidbody>().velocity = rollSpeed;
			
		}
	}

	void HandleCollision(Collision collision)
	{
		if(ReflectsOffRigidbodies || (collision.rigidbody == null))
		{
			bool hit = false;
			
			var normal = Vector3.forward;
			for(int i = 0; i < collision.contacts.Length; ++i)
			{
				ContactPoint cp = collision.contacts[i];
				
				if(cp.normal.y > -MagicHorizontalYNormal)
				{
					if(cp.normal.y < MagicHorizontalYNormal)
					{
						hit = true;
						
						normal = cp.normal;
						
						break;
					}
				}
			}
			
			// Reflects only when the heading points into the wall, so OnCollisionStay on the same
			// wall does not flip it back.
			if(hit && (Vector3.Dot(_targetDirection, normal) < 0f))
			{
				_targetDirection = Vector3.Reflect(_targetDirection, normal);
				_targetDirection.y = 0f;
				_targetDirection.Normalize();
			}
		}
	}

	void OnCollisionEnter(Collision collision)
	{
		HandleCollision(collision);
	}

	void OnCollisionStay(Collision collision)
	{
		HandleCollision(collision);
	}

	void OnThrow(PickupController.ThrownEvent e)
	{
		Thrown = true;
		// A purely vertical throw flattens to a zero vector, and Normalize leaves it zero, so the
		// object gets no horizontal roll.
		_targetDirection = e.Velocity;
		_targetDirection.y = 0f;
		_targetDirection.Normalize();
	}
}
