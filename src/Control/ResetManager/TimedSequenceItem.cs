/*
 * Assigns one material from MaterialsByIndex as the shared material of every child MeshRenderer.
 * The index is made non-negative and wrapped, so with 3 materials index -5 selects element 2.
 */
using UnityEngine;
using System.Collections.Generic;

public class TimedSequenceItem : MonoBehaviour
{
	public List<Material> MaterialsByIndex = new List<Material>();

	public void ApplyMaterials(int index)
	{
		if(MaterialsByIndex.Count == 0)
			return;

		if(index < 0)
			index = -index;

		Material m = MaterialsByIndex[index % MaterialsByIndex.Count];
		foreach(MeshRenderer renderer in GetComponentsInChildren<MeshRenderer>())
		{
			renderer.sharedMaterial = m;
		}
	}
}
