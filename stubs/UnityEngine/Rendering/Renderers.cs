// Stand-in for UnityEngine renderers and scene graphics components (Unity engine): plain state, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public class Renderer : Component
    {
        Material[] _materials = new Material[0];
        readonly HashSet<Material> _owned = new HashSet<Material>();
        MaterialPropertyBlock _block;
        public bool enabled = true;
        public Bounds localBounds;
        public ShadowCastingMode shadowCastingMode = ShadowCastingMode.On;
        public bool receiveShadows = true;
        public bool useLightProbes = true;
        public int lightmapIndex = -1;
        /// <summary>
        /// Always false in this stub, whereas in Unity it is true for a renderer that static
        /// batching has combined.
        /// </summary>
        public bool isPartOfStaticBatch { get { return false; } }

        public Material[] sharedMaterials
        {
            get { return (Material[])_materials.Clone(); }
            set { _materials = value == null ? new Material[0] : (Material[])value.Clone(); }
        }

        public Material sharedMaterial
        {
            get { return _materials.Length > 0 ? _materials[0] : null; }
            set
            {
                if (_materials.Length == 0) _materials = new Material[1];
                _materials[0] = value;
            }
        }

        // Like Unity, reading material(s) gives this renderer its own copies of the shared materials.
        public Material material
        {
            get { return _materials.Length > 0 ? Own(0) : null; }
            set { sharedMaterial = value; _owned.Add(value); }
        }

        public Material[] materials
        {
            get
            {
                for (int i = 0; i < _materials.Length; i++) Own(i);
                return sharedMaterials;
            }
            set { sharedMaterials = value; foreach (Material m in _materials) _owned.Add(m); }
        }

        Material Own(int i)
        {
            Material m = _materials[i];
            if (m != null && !_owned.Contains(m))
            {
                m = new Material(m) { name = m.name + " (Instance)" };
                _owned.Add(m);
                _materials[i] = m;
            }
            return m;
        }

        internal virtual Bounds MeshBounds
        {
            get
            {
                MeshFilter filter = GetComponent<MeshFilter>();
                return filter != null && filter.sharedMesh != null ? filter.sharedMesh.bounds : localBounds;
            }
        }

        // World-space box around the mesh (or localBounds) as placed by the transform.
        public Bounds bounds
        {
            get
            {
                Bounds local = MeshBounds;
                Bounds world = new Bounds(transform.TransformPoint(local.center), Vector3.zero);
                for (int i = 0; i < 8; i++)
                {
                    Vector3 e = local.extents;
                    Vector3 corner = local.center + new Vector3((i & 1) == 0 ? -e.x : e.x, (i & 2) == 0 ? -e.y : e.y, (i & 4) == 0 ? -e.z : e.z);
                    world.Encapsulate(transform.TransformPoint(corner));
                }
                return world;
            }
        }

        // Seen when it is on, active and inside the view of any enabled camera.
        public bool isVisible
        {
            // This stub only tests the bounds against each active camera's frustum. Unlike Unity,
            // it ignores the camera's cullingMask and occlusion culling, and a renderer needed
            // only for casting a shadow does not count as visible.
            get
            {
                if (!enabled || !gameObject.activeInHierarchy) return false;
                foreach (Camera camera in Camera.allCameras)
                {
                    if (GeometryUtility.TestPlanesAABB(GeometryUtility.CalculateFrustumPlanes(camera), bounds)) return true;
                }
                return false;
            }
        }

        bool _wasVisible;

        // As Unity does once a frame after culling: OnBecameVisible/OnBecameInvisible when the renderer comes into or leaves the view.
        internal override void EngineUpdate()
        {
            bool visible = isVisible;
            if (visible != _wasVisible)
            {
                _wasVisible = visible;
                gameObject.SendEngineMessage(visible ? "OnBecameVisible" : "OnBecameInvisible", null);
            }
        }

        public void SetPropertyBlock(MaterialPropertyBlock properties)
        {
            _block = properties == null ? null : properties.Copy();
        }

        public void GetPropertyBlock(MaterialPropertyBlock dest)
        {
            dest.CopyFrom(_block);
        }
    }

    public class MeshRenderer : Renderer
    {
    }

    public class SkinnedMeshRenderer : Renderer
    {
        public Mesh sharedMesh;
        public Transform rootBone;
        public Transform[] bones = new Transform[0];

        internal override Bounds MeshBounds { get { return sharedMesh != null ? sharedMesh.bounds : localBounds; } }
    }

    public sealed class MeshFilter : Component
    {
        Mesh _mesh;
        bool _owned;

        public Mesh sharedMesh
        {
            get { return _mesh; }
            set { _mesh = value; _owned = false; }
        }

        // Like Unity, reading mesh gives this filter its own copy of the shared mesh.
        public Mesh mesh
        {
            get
            {
                if (_mesh != null && !_owned)
                {
                    _mesh = Object.Instantiate(_mesh);
                    _owned = true;
                }
                return _mesh;
            }
            set { _mesh = value; _owned = true; }
        }
    }

    /// <summary>
    /// The inherited bounds and isVisible come from localBounds or a MeshFilter here, not from the
    /// line's points as they do in Unity.
    /// </summary>
    public sealed class LineRenderer : Renderer
    {
        Vector3[] _positions = new Vector3[0];
        public bool useWorldSpace = true;
        public float startWidth = 1f, endWidth = 1f;
        public Color startColor = Color.white, endColor = Color.white;

        public int positionCount
        {
            get { return _positions.Length; }
            set { System.Array.Resize(ref _positions, value); }
        }

        public void SetVertexCount(int count) { positionCount = count; }
        public void SetPosition(int index, Vector3 position) { _positions[index] = position; }
        public Vector3 GetPosition(int index) { return _positions[index]; }
        /// <summary>
        /// Here the array is replaced, so positionCount becomes positions.Length. In Unity,
        /// positionCount must be set first and is left unchanged.
        /// </summary>
        public void SetPositions(Vector3[] positions) { _positions = (Vector3[])positions.Clone(); }
        public void SetWidth(float start, float end) { startWidth = start; endWidth = end; }
        public void SetColors(Color start, Color end) { startColor = start; endColor = end; }
    }

    public sealed class TrailRenderer : Renderer
    {
        // No trail points are kept, so there is nothing to clear.
        public void Clear()
        {
        }
    }

    public sealed class Light : Behaviour
    {
        public LightType type = LightType.Point;
        public Color color = Color.white;
        public float intensity = 1f;
        public float range = 10f;
        public float spotAngle = 30f;
        public LightShadows shadows = LightShadows.None;
        public int cullingMask = -1;
    }

    public sealed class Projector : Behaviour
    {
        public Material material;
        public float farClipPlane = 100f, aspectRatio = 1f, orthographicSize = 10f;
    }

    public sealed class LensFlare : Behaviour
    {
        public float brightness = 1f;
    }

    public sealed class TextMesh : Component
    {
        public string text;
    }

    public sealed class GUIText : Behaviour
    {
        public string text;
    }

    public sealed class LightProbeGroup : Behaviour
    {
        public Vector3[] probePositions = new Vector3[0];
    }

    public sealed class WindZone : Component
    {
        public float windMain = 1f;
        public float windTurbulence = 1f;
    }

    public enum LightType
    {
        Spot, Directional, Point, Area
    }

    public enum LightShadows
    {
        None, Hard, Soft
    }
}
