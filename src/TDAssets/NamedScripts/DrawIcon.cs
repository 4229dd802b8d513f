/*
 * Draws the assigned texture, looked up by name only, as a distance-scaled scene gizmo icon.
 */
using UnityEngine;

public class DrawIcon : MonoBehaviour
{
	public Texture2D Icon;

	private void OnDrawGizmos()
	{
		if (Icon != null)
		{
			Gizmos.DrawIcon(base.transform.position, Icon.name, true);
		}
	}
}
