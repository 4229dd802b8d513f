/*
 * Static entry points for initializing a debug overlay and for registering or removing
 * IDebugOverlayProvider instances.
 */
using UnityEngine;
using UnityEngine.UI;

namespace Melbetix.SuperLucky.Debug
{
	public class DebugOverlay : MonoBehaviour
	{
		public static void Initialize()
		{
		}

		public static void RegisterDebugOverlayProvider(IDebugOverlayProvider provider)
		{
		}

		public static void RemoveDebugOverlayProvider(IDebugOverlayProvider provider)
		{
		}
	}
}
