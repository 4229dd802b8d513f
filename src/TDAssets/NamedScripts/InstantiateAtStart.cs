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
		GameObject gameObject = Object.Instantiate(ObjectToInstantiate);
		gameObject.transform.parent = base.transform;
		gameObject.transform.localPosition = Vector3.zero;
		gameObject.transform.localRotation = Quaternion.identity;
		gameObject.transform.localScale = Vector3.one;
	}
}
