/*
 * An empty MonoBehaviour with no fields or methods of its own.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Interactables
{
	public class DisableLedgeGrab : MonoBehaviour
	{

	}
}
