// Small geometry and easing helpers: nearest points on segments and rays, zero tests, sine ease curves.
using UnityEngine;

namespace Melbetix.Unity.Utility
{
    public static class MathUtility
    {
        public enum SineLerpType
        {
            Sine,
            SineStart,
            SineStop
        }

        public static bool IsZero(this float value)
        {
            return Mathf.Abs(value) <= Mathf.Epsilon;
        }

        public static bool Approximately(this float value, float other)
        {
            return Mathf.Approximately(value, other);
        }

        // The point of the segment from start to end nearest to point.
        public static Vector3 GetNearestPoint(Vector3 start, Vector3 end, Vector3 point)
        {
            Vector3 line = end - start;
            float lengthSquared = line.sqrMagnitude;
            if (lengthSquared <= Mathf.Epsilon)
            {
                return start;
            }
            return start + line * Mathf.Clamp01(Vector3.Dot(point - start, line) / lengthSquared);
        }

        // The point of the ray from origin along direction nearest to point (never behind the origin).
        public static Vector3 GetNearestPointOnRay(Vector3 origin, Vector3 direction, Vector3 point)
        {
            Vector3 normal = direction.normalized;
            return origin + normal * Mathf.Max(0f, Vector3.Dot(point - origin, normal));
        }

        // Whether point projects onto the line through start and end outside the segment between them.
        public static bool IsProjectedPointOutsideRay(Vector3 start, Vector3 end, Vector3 point)
        {
            Vector3 line = end - start;
            float t = Vector3.Dot(point - start, line);
            return t < 0f || t > line.sqrMagnitude;
        }

        // Eases in: slow start, full speed at the end.
        public static float SineStartCurve(float ratio)
        {
            return 1f - Mathf.Cos(Mathf.Clamp01(ratio) * Mathf.PI * 0.5f);
        }

        // Eases out: full speed at the start, slow stop.
        public static float SineStopCurve(float ratio)
        {
            return Mathf.Sin(Mathf.Clamp01(ratio) * Mathf.PI * 0.5f);
        }

        public static float SineLerpCurve(float ratio, SineLerpType type)
        {
            switch (type)
            {
                case SineLerpType.SineStart:
                    return SineStartCurve(ratio);
                case SineLerpType.SineStop:
                    return SineStopCurve(ratio);
                default:
                    return 0.5f - 0.5f * Mathf.Cos(Mathf.Clamp01(ratio) * Mathf.PI);
            }
        }
    }
}
