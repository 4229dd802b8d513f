/*
 * At Start, spawns a copy of ObjectToInstantiate as a child and snaps it to the parent's origin
 * with identity rotation and unit scale.
 */
using UnityEngine;

public class InstantiateAtStart : MonoBehaviour
{
	public GameObject ObjectToInstantiate;

	private void Start()
	{
		if (ObjectToInstantiate == null)
		{
			return;
		}
		GameObject instance = Object.Instantiate(ObjectToInstantiate);
		// Setting parent keeps the world transform, so the local values are reset afterwards.
		instance.transform.parent = base.transform;
		instance.transform.localPosition = Vector3.zero;
		instance.transform.localRotation = Quaternion.identity;
		instance.transform.localScale = Vector3.one;
	}
}
