/*
 * Gizmo helpers that draw a circle outline and an arrow.
 */
using UnityEngine;

namespace MeltaRa.Utillities
{
	public static class GizmosExtra {
	    public static void GizmosDrawCircle(Vector3 position, Vector3 up, float size, int divisions)
	    {
	        // The circle is a polygon: each of the divisions steps rotates the radius by
	        // 360/divisions degrees around up, so 4 divisions draw a square.
	        var prevPos = Quaternion.Euler(90, 0, 0) * (up * size);

	        for (int i = 0; i < divisions; ++i)
	        {
	            var newPos = Quaternion.AngleAxis(360f / divisions, up) * prevPos;
	            
	            Gizmos.DrawLine(position + prevPos, position + newPos);

	            prevPos = newPos;
	        }
	    }

	    public static void GizmosDrawArrow(Vector3 from, Vector3 to, float arrowSize)
	    {
	        Gizmos.DrawLine(from, to);

	        var diff = to - from;
	        diff = diff.normalized * arrowSize;

	        // Each arrowhead line is the direction scaled to arrowSize, rotated ±45° about the
	        // world Z axis and drawn back from the tip.
	        Gizmos.DrawLine(to, to - Quaternion.Euler(0, 0, 45) * diff);
	        Gizmos.DrawLine(to, to - Quaternion.Euler(0, 0, -45) * diff);
	    }
	}	
}
