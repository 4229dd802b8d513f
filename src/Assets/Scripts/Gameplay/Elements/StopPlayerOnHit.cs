/*
 * When a Player-tagged collider enters, zeroes its rigidbody velocity and turns off gravity. It
 * then snaps the player onto the Default-layer surface hit by a 5-unit downward ray cast from 4
 * units above, so at most 1 unit below; with no hit the player stays put.
 */
using UnityEngine;

[RequireComponent(typeof(KillPlayerOnHit))]
public class StopPlayerOnHit : MonoBehaviour
{
	protected void OnTriggerEnter(Collider other)
	{
		if (other.CompareTag("Player"))
		{
			Rigidbody rigidBody = other.attachedRigidbody;
			if (rigidBody != null)
			{
				rigidBody.useGravity = false;
				rigidBody.velocity = Vector3.zero;

				Vector3 highPoint;
				if (GetCollisionPoint(other.transform.position + Vector3.up * 4f, out highPoint))
				{
					other.transform.position = highPoint;
				}
			}
		}
	}

	private bool GetCollisionPoint(Vector3 seed, out Vector3 collision)
	{
		Ray ray = new Ray(seed, -Vector3.up);
		RaycastHit hit;
		if (Physics.Raycast(ray, out hit, 5f, LayerMask.GetMask("Default")))
		{
			collision = hit.point;
			return true;
		}

		collision = Vector3.zero;
		return false;
	}
}
