/*
 * Holds a polarity color name, "Gold" by default, and has no behaviour of its own.
 */
using UnityEngine;

public class chargeBall_proximity : MonoBehaviour
{
	public string PolarityColor = "Gold";

	private void Start()
	{
	}

	private void Update()
	{
	}
}
