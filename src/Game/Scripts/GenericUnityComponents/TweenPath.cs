/*
 * Copies a list of points into an array and returns a position for a progress value, using
 * iTween's path interpolation when there are two or more points.
 */
using System.Collections.Generic;
using UnityEngine;

public class PathTweener
{
	public Vector3[] Points;

	public PathTweener(List<Vector3> points)
	{
		Points = points.ToArray();
	}

	public Vector3 GetPoint(float progress)
	{
		if (Points != null)
		{
			if (Points.Length > 1)
			{
				return iTween.PointOnPath(Points, progress);
			}
			if (Points.Length == 1)
			{
				return Points[0];
			}
		}
		// A null or empty array gives Vector3.zero.
		return default(Vector3);
	}
}
