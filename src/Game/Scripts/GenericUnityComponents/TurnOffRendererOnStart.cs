/*
 * Hides this object's Renderer at Start, if it has one, while the object itself stays active.
 */
using UnityEngine;

public class TurnOffRendererOnStart : MonoBehaviour
{
	private void Start()
	{
		Renderer component = GetComponent<Renderer>();
		if (component != null)
		{
			component.enabled = false;
		}
	}
}
