/*
 * Stores a serialized list of Vector3 size presets and an index choosing one of them.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.DesignerTools
{
	public class PrefabScaler : MonoBehaviour
	{
		[SerializeField]
		private List<Vector3> _sizePresets;

		[Tooltip("The index of the size preset to use (See Size Presets list below)")]
		[SerializeField]
		private int _currentSizePresetIndex = -1;
	}
}
