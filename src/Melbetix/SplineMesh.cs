/*
 * Each LateUpdate compares the spline's listed node positions with a cached copy and rebuilds only
 * when one has changed or the count differs, so the first frame always builds. A build samples the
 * spline at Segments+1 evenly spaced parameters and puts two vertices per sample, half the width
 * to either side along the spline's local right. Neighbouring pairs are then joined into quads.
 * The mesh is created on first build and handed to the MeshFilter.
 */
using UnityEngine;

namespace Melbetix
{
    // Builds a flat ribbon mesh along its spline (the tesla grid's electric arcs), rebuilt when the spline is set
    // or its nodes move.
    [RequireComponent(typeof(MeshFilter))]
    public class SplineMesh : MonoBehaviour
    {
        public Spline spline;
        public float Width = 0.25f;
        public int Segments = 16;

        private Mesh _mesh;
        private Vector3[] _lastNodes = new Vector3[0];

        private void LateUpdate()
        {
            // Only Nodes is checked here, not the child fallback that Spline uses when Nodes is
            // empty.
            if (spline == null || spline.Nodes.Count < 2)
                return;
            if (!NodesMoved())
                return;
            Build();
        }

        bool NodesMoved()
        {
            bool moved = _lastNodes.Length != spline.Nodes.Count;
            if (moved)
                _lastNodes = new Vector3[spline.Nodes.Count];
            for (int i = 0; i < spline.Nodes.Count; ++i)
            {
                // A null node is recorded as the origin.
                var position = spline.Nodes[i] != null ? spline.Nodes[i].position : Vector3.zero;
                moved |= _lastNodes[i] != position;
                _lastNodes[i] = position;
            }
            return moved;
        }

        public void Build()
        {
            if (_mesh == null)
            {
                _mesh = new Mesh();
                _mesh.name = "SplineMesh";
                GetComponent<MeshFilter>().sharedMesh = _mesh;
            }
            // Forces the spline's length table to be current before sampling it.
            spline.UpdateSpline();
            var vertices = new Vector3[(Segments + 1) * 2];
            var uv = new Vector2[vertices.Length];
            var triangles = new int[Segments * 6];
            for (int i = 0; i <= Segments; ++i)
            {
                float t = (float)i / Segments;
                Vector3 center = transform.InverseTransformPoint(spline.GetPositionOnSpline(t));
                // The ribbon's width lies across the spline's orientation, so it twists with the
                // nodes' up vectors.
                Vector3 side = transform.InverseTransformDirection(spline.GetOrientationOnSpline(t) * Vector3.right) * (Width * 0.5f);
                vertices[i * 2] = center - side;
                vertices[i * 2 + 1] = center + side;
                uv[i * 2] = new Vector2(t, 0f);
                uv[i * 2 + 1] = new Vector2(t, 1f);
                if (i < Segments)
                {
                    int v = i * 2, k = i * 6;
                    // Two triangles per quad, using vertex pairs i and i+1.
                    triangles[k] = v; triangles[k + 1] = v + 2; triangles[k + 2] = v + 1;
                    triangles[k + 3] = v + 1; triangles[k + 4] = v + 2; triangles[k + 5] = v + 3;
                }
            }
            // Clearing first drops the old triangles, so they cannot refer to vertices the new
            // array no longer has.
            _mesh.Clear();
            _mesh.vertices = vertices;
            _mesh.uv = uv;
            _mesh.triangles = triangles;
        }
    }
}
