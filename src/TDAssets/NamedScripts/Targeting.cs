/*
 * Assigns target and source on each ITargetable MonoBehaviour; omitting source sets it to null.
 */
using UnityEngine;

public static class Targeting
{
	public static void Set(GameObject obj, GameObject target, GameObject source = null)
	{
		// Only components on obj itself are checked, not its children.
		MonoBehaviour[] components = obj.GetComponents<MonoBehaviour>();
		foreach (MonoBehaviour monoBehaviour in components)
		{
			if (monoBehaviour is ITargetable)
			{
				ITargetable targetable = (ITargetable)(object)monoBehaviour;
				targetable.Target = target;
				targetable.Source = source;
			}
		}
	}
}
