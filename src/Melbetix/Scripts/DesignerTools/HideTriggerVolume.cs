/*
 * Hides the object at Start by disabling its MeshRenderer, while its colliders stay active.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.DesignerTools
{
	public class HideTriggerVolume : MonoBehaviour
	{
		void Start()
		{
			GetComponent<MeshRenderer>().enabled = false;
		}
	}
}
