/*
 * Stuns the NPCElement found from a colliding rigidbody for StunDuration; collisions without a
 * rigidbody are ignored.
 */
using UnityEngine;

public class StunNPCOnHit : MonoBehaviour
{
	public float StunDuration = -1;

	private void OnCollisionEnter(Collision collision)
	{
		if (collision.rigidbody != null)
		{
			//Stun all NPCs that collide with this.
			NPCElement element = HelperFunctions.FindComponentUpwards<NPCElement>(collision.rigidbody);
			if (element != null)
			{
				element.StunFor(StunDuration);
			}
		}
	}
}
