/*
 * Serializable min/max pair that defaults to 0..1.
 */
using UnityEngine;

[System.Serializable]
public class RangeValue
{
	public float MinValue;
	public float MaxValue = 1.0f;

	public RangeValue( float minValue, float maxValue )
	{
		MinValue = minValue;
		MaxValue = maxValue;
	}

	public RangeValue() : this( 0.0f, 1.0f ) { }

	public float RandomInRange
	{
		// Each read draws a fresh value, and both ends can be returned.
		get { return UnityEngine.Random.Range( MinValue, MaxValue ); }
	}
}
