/*
 * Turns off physics collisions between every collider under this object and every collider under
 * each object in ToIgnore, once at Start; e.g. 2 own colliders and 3 on one listed object give 6
 * ignored pairs.
 */
using System.Collections.Generic;
using UnityEngine;

public class IgnoreCollision : MonoBehaviour
{
	public List<GameObject> ToIgnore = new List<GameObject>();

	private void Start()
	{
		Collider[] ownColliders = GetComponentsInChildren<Collider>();
		for (int i = 0; i < ToIgnore.Count; i++)
		{
			GameObject ignoredObject = ToIgnore[i];
			if (ignoredObject != null)
			{
				Collider[] otherColliders = ignoredObject.GetComponentsInChildren<Collider>();
				for (int j = 0; j < ownColliders.Length; j++)
				{
					for (int k = 0; k < otherColliders.Length; k++)
					{
						Collider ownCollider = ownColliders[j];
						Collider otherCollider = otherColliders[k];
						// Skips pairing a collider with itself, which happens when a listed object
						// is this object or one of its children.
						if (ownCollider != otherCollider)
						{
							Physics.IgnoreCollision(ownCollider, otherCollider);
						}
					}
				}
			}
		}
	}
}
