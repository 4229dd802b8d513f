/*
 * On Awake, destroys this component itself, leaving its GameObject in place.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Debug
{
	public class DevModeObjectToggler : MonoBehaviour
	{
		private void Awake()
		{
			Destroy(this);
		}
	}
}
