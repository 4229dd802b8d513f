/*
 * Moves a Rigidbody along a quadratic Bézier arc from its current position to a target point.
 * CreateLaunchWithFalloff samples the arc into points, sets the duration from their summed length,
 * and registers DoTween with GenericTween. DoTween then places the body at the PathTweener point
 * for each progress value.
 */
using System.Collections.Generic;
using UnityEngine;

public class VelocityTween
{
    public const float PointsPerUnitOfDistance = 0.75f;
    private PathTweener _pathTweener;
    private Rigidbody _target;

	public VelocityTween(Rigidbody target, List<Vector3> points)
	{
        _target = target;
		_pathTweener = new PathTweener(points);
	}

	public static Vector3 CalculateBezier(Vector3 p0, Vector3 p1, Vector3 p2, float t)
	{
		return (1 - t) * (1 - t) * p0 + 2 * (1 - t) * t * p1 + t * t * p2;
	}

	public static GenericTween.TweenInstance CreateLaunchWithFalloff(Rigidbody target, Vector3 endPosition, float durationPerUnitOfDistance = 0.1f)
	{
		var startPosition = target.position;

		//determine the peak of the bezier, with the point faking like the point is like a kinematic projectile.
		var peak = Vector3.Lerp(startPosition, endPosition, 0.5f);
		var xzDistance = endPosition - startPosition;
		xzDistance.y = 0;
		// The peak rises by half the horizontal distance. For example, a start of (0,0,0) and an
		// end of (4,0,0) give a peak of (2,2,0).
		peak.y += xzDistance.magnitude * 0.5f;

		// pre-calculate the points along this bezier
		//approximate the distance this will travel from the control points
		var bezierDistance = (peak - startPosition).magnitude + (endPosition - peak).magnitude;
		// The control-polygon length is about 5.66 in that example, so 0.75 × 5.66 rounds to 4
		// points. The count is never below 3.
		var segmentCount = Mathf.Max(Mathf.RoundToInt(VelocityTween.PointsPerUnitOfDistance * bezierDistance), 3);
		var totalArcLength = 0.0f;

		var points = new List<Vector3>(segmentCount);
		for (var bezierIndex = 0; bezierIndex < segmentCount; ++bezierIndex)
		{
			// t runs from 0 to exactly 1, so the first and last samples are the start and end
			// positions.
			var t = (float)bezierIndex / (segmentCount - 1);
			points.Add(CalculateBezier(startPosition, peak, endPosition, t));
			if (bezierIndex > 0)
			{
				totalArcLength += (points[bezierIndex] - points[bezierIndex - 1]).magnitude;
			}
		}

		//calculate the exact time needed to tween
		var overallDuration = totalArcLength * durationPerUnitOfDistance;

		//create the tween
		VelocityTween velocityTween = new VelocityTween(target, points);
		GenericTween.TweenInstance tween = GenericTween.Create(target, velocityTween.DoTween, overallDuration);
		tween.ProgressConverter = delegate(float ratio)
		{
			// Ratio 0 maps to 0 and ratio 1 maps to 0.75 + 0.25 = 1. The sine term pushes progress
			// ahead early, so 0.5 maps to about 0.55.
			return ratio * VelocityTween.PointsPerUnitOfDistance + Mathf.Sin(90 * Mathf.Deg2Rad * ratio) * 0.25f;
		};
		return tween;
	}

    public void DoTween(float progress)
    {
        // Frames where no time passed are skipped, because the velocity below divides by
        // Time.deltaTime.
        if (Time.deltaTime <= 0)
        {
            return;
        }
        if (_target != null)
        {
            var position = _pathTweener.GetPoint(progress);
            _target.transform.position = position;
            if (!_target.isKinematic)
            {
                _target.velocity = Vector3.zero;
            }
            if (!_target.isKinematic)
            {
                var velocity = position - _target.position;
                _target.velocity = velocity / Time.deltaTime;
            }
        }
    }
}
