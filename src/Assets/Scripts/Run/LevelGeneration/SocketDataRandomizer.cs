/*
 * Base for components that randomize socket data for a selection and slot.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.LevelGeneration
{
	public abstract class SocketDataRandomizer : MonoBehaviour
	{
		public abstract void Randomize(GenerationSelection selection, string slot);
	}
}
