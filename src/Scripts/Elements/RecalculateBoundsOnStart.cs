/*
 * On Start, recalculates mesh bounds for the MeshFilters that HelperFunctions.FindComponents
 * returns.
 */
using UnityEngine;

public class RecalculateBoundsOnStart : MonoBehaviour
{
	public void Recalculate()
	{
		// Reading mesh gives each filter its own mesh instance.
		HelperFunctions.FindComponents<MeshFilter>( this ).ForEach( mf => mf.mesh.RecalculateBounds() );
	}

	void Start()
	{
		Recalculate();
	}
}
