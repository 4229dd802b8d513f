using UnityEngine;

namespace Melbetix.Unity.Extensions
{
	public static class Vector3Extensions
	{
		public static bool ExceedsNominalMagnitude(this Vector3 vec)
		{
			return vec.sqrMagnitude > 0.1f;
		}

		/// <summary>
		/// Returns this vector with x, y, and z each rounded to the nearest whole number.
		/// </summary>
		public static Vector3 Rounded(this Vector3 vec)
		{
			return new Vector3(Mathf.Round(vec.x), Mathf.Round(vec.y), Mathf.Round(vec.z));
		}
	}
}
