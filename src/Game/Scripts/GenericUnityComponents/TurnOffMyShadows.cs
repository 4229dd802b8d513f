/*
 * Turns off shadows on a Light on this object at Start; an object with no Light is left as it is.
 */
using UnityEngine;

public class TurnOffMyShadows : MonoBehaviour
{
	private void Start()
	{
		if (base.GetComponent<Light>() != null)
		{
			base.GetComponent<Light>().shadows = LightShadows.None;
		}
	}
}
