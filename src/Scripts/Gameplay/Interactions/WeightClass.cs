/*
 * Maps a weight category to multipliers and reads an object's category from its WeightClass
 * component, falling back to a default when none is found.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.Interactions
{
	public static class WeightClassHelpers
	{
		/// <summary>
		/// Ratio and scalar are reciprocals: Light gives 0.5 and 2.0, Heavy 2.0 and 0.5, and Medium
		/// or any other value 1.0.
		/// </summary>
		public static float GetWeightRatio(this WeightClass.Value value)
		{
			switch(value)
			{
				case WeightClass.Value.Light:
					return 0.5f;
				case WeightClass.Value.Heavy:
					return 2.0f;
			}

			// Default
			return 1.0f;
		}
		
		public static float GetWeightScalar(this WeightClass.Value value)
		{
			switch(value)
			{
				case WeightClass.Value.Light:
					return 2.0f;
				case WeightClass.Value.Heavy:
					return 0.5f;
			}
			
			// Default
			return 1.0f;
		}
	}

	public class WeightClass : Element
	{
		public enum Value
		{
			Light = 0,
			Medium = 1,
			Heavy = 2
		}
		
		public Value Weight = Value.Medium;

		public static Value Get(GameObject go, Value defaultValue = Value.Medium)
		{
			if(go == null)
				return defaultValue;
			
			// Forwards the transform so both overloads share one component lookup.
			return Get(go.transform, defaultValue);
		}
		
		public static Value Get(Component comp, Value defaultValue = Value.Medium)
		{
			if(comp == null)
				return defaultValue;
			
			// Only this object's own component is checked; without one, the caller's default is
			// returned.
			var weightClass = comp.GetComponent<WeightClass>();
			if(weightClass != null)
				return weightClass.Weight;
			
			return defaultValue;
		}
	}
}
