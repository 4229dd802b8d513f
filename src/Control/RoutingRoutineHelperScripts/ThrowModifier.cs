/*
 * On a ThrownEvent, replaces the rigidbody's velocity: it keeps the horizontal heading, tilts it
 * by Angle and sets its speed to Speed. It also sets a spin about world x of RotationSpeed, by
 * default one turn per second.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay.Pickups;
using Melbetix.Events;

public class ThrowModifier : MonoBehaviour
{
	public float Angle = -45f;
	public float Speed = 10f;
	public float RotationSpeed = -2f * Mathf.PI;

	public void OnThrow(PickupController.ThrownEvent e)
	{
		if (GetComponent<Rigidbody>() != null)
		{
			Vector3 d = GetComponent<Rigidbody>().velocity;
			d.y = 0;
			// Rotating forward by a negative Angle about the right axis tilts it upward, so -45
			// gives a 45° upward throw.
			Quaternion r = Quaternion.LookRotation(d);
			r *= Quaternion.AngleAxis(Angle, Vector3.right);
			GetComponent<Rigidbody>().velocity = r * Vector3.forward * Speed;
			GetComponent<Rigidbody>().angularVelocity = new Vector3(RotationSpeed, 0, 0);
		}
	}
	
	
	void Start()
	{
		this.RegisterEventHandler<PickupController.ThrownEvent>(OnThrow);
	}
}
