// A smooth path (Catmull-Rom) through its nodes: the listed transforms, else its children in order. A parameter from 0 to 1
// walks it evenly along its length; each node may carry a custom value that is blended along the way.
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix
{
    public class Spline : MonoBehaviour
    {
        /// <summary>
        /// Each span between two neighbouring nodes gets 16 length samples. For example, 4 nodes
        /// make 3 spans, which gives 48 samples and 49 entries in _distances. Within one sample the
        /// even parameter is only interpolated linearly.
        /// </summary>
        private const int SamplesPerSegment = 16;

        public List<Transform> Nodes = new List<Transform>();
        /// <summary>
        /// Indexed by node position in _nodes. CustomValue gives an index past the end the last
        /// entry, or 0 when the list is empty.
        /// </summary>
        public List<float> CustomValues = new List<float>();

        /// <summary>
        /// The nodes resolved by the last Build: the non-null entries of Nodes, or the children
        /// when Nodes is empty.
        /// </summary>
        private readonly List<Transform> _nodes = new List<Transform>();
        /// <summary>
        /// _distances[s] is the arc length from the start to sample s, so the last entry is the
        /// total length. Segment lengths are never negative, so the list never decreases, which
        /// BinarySearch in ToCurve needs.
        /// </summary>
        private readonly List<float> _distances = new List<float>();
        /// <summary>
        /// Frame of the last Build. A value of -1 forces the next Build to run.
        /// </summary>
        private int _builtFrame = -1;

        public float Length
        {
            get
            {
                Build();
                return _distances.Count > 0 ? _distances[_distances.Count - 1] : 0f;
            }
        }

        public void AddSplineNode(GameObject node)
        {
            Nodes.Add(node.transform);
            UpdateSpline();
        }

        public void UpdateSpline()
        {
            // Clearing the frame stamp makes Build rerun even if it already ran this frame, so a
            // node added or moved earlier in the frame is picked up.
            _builtFrame = -1;
            Build();
        }

        public Vector3 GetPositionOnSpline(float param)
        {
            return Point(ToCurve(param));
        }

        public Vector3 GetTangentToSpline(float param)
        {
            float u = ToCurve(param);
            // h is half a sample step in curve units (1/32). The central difference is clamped to
            // 0..nodeCount-1, so at the ends it becomes one-sided.
            float h = 0.5f / SamplesPerSegment;
            Vector3 tangent = Point(Mathf.Min(u + h, _nodes.Count - 1)) - Point(Mathf.Max(u - h, 0f));
            return tangent.sqrMagnitude > 0f ? tangent.normalized : transform.forward;
        }

        public Quaternion GetOrientationOnSpline(float param)
        {
            float u = ToCurve(param);
            int i;
            float t;
            Segment(u, out i, out t);
            // Blends the up vectors of the segment's two end nodes by t. With one node both
            // indices are 0, and with none world up is used.
            Vector3 up = _nodes.Count == 0 ? Vector3.up : Vector3.Lerp(_nodes[i].up, _nodes[Mathf.Min(i + 1, _nodes.Count - 1)].up, t);
            return Quaternion.LookRotation(GetTangentToSpline(param), up);
        }

        public float GetCustomValueOnSpline(float param)
        {
            float u = ToCurve(param);
            int i;
            float t;
            Segment(u, out i, out t);
            // For example, CustomValues {2, 6} and a curve position of 0.25 give i = 0 and t =
            // 0.25, so the result is 3.
            return Mathf.Lerp(CustomValue(i), CustomValue(i + 1), t);
        }

        // The parameter (between start and end) of the spline point nearest to point: a search in steps, then refined.
        public float GetClosestPointParam(Vector3 point, int iterations = 5, float start = 0f, float end = 1f, float step = 0.01f)
        {
            // A floor on step keeps a zero or negative step from looping forever.
            step = Mathf.Max(step, 0.0001f);
            float best = start;
            float bestDistance = float.MaxValue;
            // The half-step slack lets the last coarse sample reach end despite float drift, and
            // Min keeps it from passing end. With the defaults this makes about 101 samples.
            for (float p = start; p <= end + step * 0.5f; p += step)
            {
                float d = (GetPositionOnSpline(Mathf.Min(p, end)) - point).sqrMagnitude;
                if (d < bestDistance)
                {
                    bestDistance = d;
                    best = Mathf.Min(p, end);
                }
            }
            // Each round halves step and tries one point on either side of best, so 5 rounds end
            // at step/32. Only strictly closer points replace best, so the result never gets worse
            // than the coarse pass.
            for (int i = 0; i < iterations; i++)
            {
                step *= 0.5f;
                foreach (float p in new[] { best - step, best + step })
                {
                    float clamped = Mathf.Clamp(p, start, end);
                    float d = (GetPositionOnSpline(clamped) - point).sqrMagnitude;
                    if (d < bestDistance)
                    {
                        bestDistance = d;
                        best = clamped;
                    }
                }
            }
            return best;
        }

        // Rebuilds the table of sample distances once a frame, so moving nodes are followed.
        private void Build()
        {
            // The table is rebuilt at most once per frame unless UpdateSpline cleared the stamp.
            if (_builtFrame == Time.frameCount)
            {
                return;
            }
            _builtFrame = Time.frameCount;
            _nodes.Clear();
            foreach (Transform node in Nodes)
            {
                if (node != null)
                {
                    _nodes.Add(node);
                }
            }
            // Children are used only when Nodes is completely empty. If Nodes has entries but all
            // of them are null, _nodes stays empty.
            if (Nodes.Count == 0)
            {
                foreach (Transform child in transform)
                {
                    _nodes.Add(child);
                }
            }
            _distances.Clear();
            // With no nodes, _distances stays empty, so Length reads 0 and ToCurve returns 0.
            if (_nodes.Count == 0)
            {
                return;
            }
            float length = 0f;
            // Point relies on _nodes, so the nodes must be resolved before any sampling. With one
            // node, samples is 0 and _distances is just {0}.
            Vector3 previous = Point(0f);
            int samples = (_nodes.Count - 1) * SamplesPerSegment;
            _distances.Add(0f);
            for (int s = 1; s <= samples; s++)
            {
                Vector3 p = Point((float)s / SamplesPerSegment);
                length += Vector3.Distance(previous, p);
                _distances.Add(length);
                previous = p;
            }
        }

        // From the even 0..1 parameter to the curve's own one (0 at the first node, 1 at the second...).
        private float ToCurve(float param)
        {
            Build();
            // With zero or one node, or zero total length, the curve parameter is 0.
            if (_distances.Count < 2 || _distances[_distances.Count - 1] <= 0f)
            {
                return 0f;
            }
            float target = Mathf.Clamp01(param) * _distances[_distances.Count - 1];
            // A hit is an exact sample. A miss returns the bitwise complement of the first larger
            // entry, which always falls in 1..Count-1 because target lies between 0 and the last
            // entry.
            int index = _distances.BinarySearch(target);
            if (index >= 0)
            {
                return (float)index / SamplesPerSegment;
            }
            index = ~index;
            float from = _distances[index - 1];
            // Take one span with length 10 and param 0.5, so target is 5. If sample 7 is at 4.8
            // and sample 8 is at 5.4, then t = 0.2/0.6 ≈ 0.33 and u = 7.33/16 ≈ 0.458.
            float t = (target - from) / (_distances[index] - from);
            return (index - 1 + t) / SamplesPerSegment;
        }

        private void Segment(float u, out int i, out float t)
        {
            // i is clamped to the start of the last segment, so u = nodeCount-1 gives i = count-2
            // and t = 1 instead of indexing past the end.
            i = Mathf.Clamp(Mathf.FloorToInt(u), 0, Mathf.Max(_nodes.Count - 2, 0));
            t = Mathf.Clamp01(u - i);
        }

        private Vector3 Point(float u)
        {
            if (_nodes.Count < 2)
            {
                return _nodes.Count == 1 ? _nodes[0].position : transform.position;
            }
            int i;
            float t;
            Segment(u, out i, out t);
            // At the ends the end node stands in as its own outer control point, so the curve
            // still runs from the first node to the last.
            Vector3 p0 = _nodes[Mathf.Max(i - 1, 0)].position;
            Vector3 p1 = _nodes[i].position;
            Vector3 p2 = _nodes[i + 1].position;
            Vector3 p3 = _nodes[Mathf.Min(i + 2, _nodes.Count - 1)].position;
            float t2 = t * t;
            float t3 = t2 * t;
            // The uniform Catmull-Rom form. It gives p1 at t = 0 and p2 at t = 1, so the curve
            // passes through every node.
            return 0.5f * (2f * p1 + (p2 - p0) * t + (2f * p0 - 5f * p1 + 4f * p2 - p3) * t2 + (3f * p1 - p0 - 3f * p2 + p3) * t3);
        }

        private float CustomValue(int i)
        {
            return i < CustomValues.Count ? CustomValues[i] : (CustomValues.Count > 0 ? CustomValues[CustomValues.Count - 1] : 0f);
        }
    }
}
