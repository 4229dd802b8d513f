/*
 * Registers DestroyMe with SharedTrigger in Start for the trigger named in _trigger; DestroyMe
 * destroys this GameObject.
 */
using UnityEngine;
using Melbetix.Unity.Events;

namespace Melbetix.SuperLucky.Triggerable
{
	public class DestroyOnTrigger : MonoBehaviour
	{
		[SerializeField] string _trigger;

		void Start ()
		{
			SharedTrigger.Listen (this, DestroyMe, _trigger);
		}

		void DestroyMe ()
		{
			Destroy (gameObject);
		}
	}
}
