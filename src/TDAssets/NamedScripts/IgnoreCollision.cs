using System.Collections.Generic;
using UnityEngine;

public class IgnoreCollision : MonoBehaviour
{
	public List<GameObject> ToIgnore = new List<GameObject>();

	private void Start()
	{
		Collider[] componentsInChildren = GetComponentsInChildren<Collider>();
		for (int i = 0; i < ToIgnore.Count; i++)
		{
			GameObject gameObject = ToIgnore[i];
			if (gameObject != null)
			{
				Collider[] componentsInChildren2 = gameObject.GetComponentsInChildren<Collider>();
				for (int j = 0; j < componentsInChildren.Length; j++)
				{
					for (int k = 0; k < componentsInChildren2.Length; k++)
					{
						Collider collider = componentsInChildren[j];
						Collider collider2 = componentsInChildren2[k];
						if (collider != collider2)
						{
							Physics.IgnoreCollision(collider, collider2);
						}
					}
				}
			}
		}
	}
}
