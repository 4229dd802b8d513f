// Stand-in for UnityEngine.Camera and GeometryUtility (Unity engine): real projections from the transform and field of view, nothing is drawn.
using System.Collections.Generic;
using UnityEngine.Rendering;

namespace UnityEngine
{
    public sealed class Camera : Behaviour
    {
        readonly Dictionary<CameraEvent, List<CommandBuffer>> _buffers = new Dictionary<CameraEvent, List<CommandBuffer>>();
        float? _aspect;
        public float fieldOfView = 60f;
        public float nearClipPlane = 0.3f, farClipPlane = 1000f;
        public bool orthographic;
        public float orthographicSize = 5f;
        public float depth;
        public int cullingMask = -1, eventMask = -1;
        public CameraClearFlags clearFlags = CameraClearFlags.Skybox;
        public Color backgroundColor = new Color(0.19f, 0.3f, 0.47f, 0f);
        public RenderTexture targetTexture;
        public DepthTextureMode depthTextureMode;
        public bool allowMSAA = true, useOcclusionCulling = true, layerCullSpherical;
        public float[] layerCullDistances = new float[32];
        public Rect rect = new Rect(0f, 0f, 1f, 1f);

        public static Camera main
        {
            get
            {
                foreach (Camera camera in FindObjectsOfType<Camera>())
                {
                    if (camera.isActiveAndEnabled && camera.CompareTag("MainCamera")) return camera;
                }
                return null;
            }
        }

        public static Camera[] allCameras
        {
            get { return System.Array.FindAll(FindObjectsOfType<Camera>(), c => c.isActiveAndEnabled); }
        }

        public float fov { get { return fieldOfView; } set { fieldOfView = value; } }
        public int pixelWidth { get { return targetTexture != null ? targetTexture.width : (int)(Screen.width * rect.width); } }
        public int pixelHeight { get { return targetTexture != null ? targetTexture.height : (int)(Screen.height * rect.height); } }
        public RenderTexture activeTexture { get { return targetTexture; } }

        public float aspect
        {
            get { return _aspect ?? (pixelHeight > 0 ? (float)pixelWidth / pixelHeight : 1f); }
            set { _aspect = value; }
        }

        // Camera space looks down -Z, as in Unity.
        public Matrix4x4 worldToCameraMatrix
        {
            get { return Matrix4x4.Scale(new Vector3(1f, 1f, -1f)) * Matrix4x4.TRS(transform.position, transform.rotation, Vector3.one).inverse; }
        }

        /// <summary>
        /// Only computed here from the fields above. Unity also lets code assign projectionMatrix
        /// and worldToCameraMatrix to a custom matrix, but this stub has no setter for either.
        /// </summary>
        public Matrix4x4 projectionMatrix
        {
            get
            {
                float n = nearClipPlane, f = farClipPlane;
                Matrix4x4 m = Matrix4x4.zero;
                if (orthographic)
                {
                    m.m00 = 1f / (orthographicSize * aspect);
                    m.m11 = 1f / orthographicSize;
                    m.m22 = -2f / (f - n);
                    m.m23 = -(f + n) / (f - n);
                    m.m33 = 1f;
                }
                else
                {
                    float t = Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
                    m.m00 = 1f / (t * aspect);
                    m.m11 = 1f / t;
                    m.m22 = -(f + n) / (f - n);
                    m.m23 = -2f * f * n / (f - n);
                    m.m32 = -1f;
                }
                return m;
            }
        }

        // Viewport x, y in 0..1 across the view; z is the distance in front of the camera.
        public Vector3 WorldToViewportPoint(Vector3 position)
        {
            Vector3 p = Quaternion.Inverse(transform.rotation) * (position - transform.position);
            Vector2 half = HalfSize(p.z);
            return new Vector3(p.x / half.x * 0.5f + 0.5f, p.y / half.y * 0.5f + 0.5f, p.z);
        }

        public Vector3 ViewportToWorldPoint(Vector3 position)
        {
            Vector2 half = HalfSize(position.z);
            Vector3 p = new Vector3((position.x - 0.5f) * 2f * half.x, (position.y - 0.5f) * 2f * half.y, position.z);
            return transform.position + transform.rotation * p;
        }

        public Vector3 WorldToScreenPoint(Vector3 position)
        {
            Vector3 v = WorldToViewportPoint(position);
            return new Vector3(v.x * pixelWidth, v.y * pixelHeight, v.z);
        }

        public Vector3 ScreenToWorldPoint(Vector3 position)
        {
            return ViewportToWorldPoint(new Vector3(position.x / pixelWidth, position.y / pixelHeight, position.z));
        }

        public Ray ViewportPointToRay(Vector3 position)
        {
            Vector3 origin = ViewportToWorldPoint(new Vector3(position.x, position.y, nearClipPlane));
            return new Ray(origin, orthographic ? transform.forward : origin - transform.position);
        }

        public Ray ScreenPointToRay(Vector3 position)
        {
            return ViewportPointToRay(new Vector3(position.x / pixelWidth, position.y / pixelHeight, 0f));
        }

        Vector2 HalfSize(float distance)
        {
            float h = orthographic ? orthographicSize : distance * Mathf.Tan(fieldOfView * 0.5f * Mathf.Deg2Rad);
            return new Vector2(h * aspect, h);
        }

        // Nothing is drawn.
        public void Render()
        {
        }

        public void AddCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (!_buffers.TryGetValue(evt, out list)) _buffers[evt] = list = new List<CommandBuffer>();
            list.Add(buffer);
        }

        public void RemoveCommandBuffer(CameraEvent evt, CommandBuffer buffer)
        {
            List<CommandBuffer> list;
            if (_buffers.TryGetValue(evt, out list)) list.Remove(buffer);
        }

        public CommandBuffer[] GetCommandBuffers(CameraEvent evt)
        {
            List<CommandBuffer> list;
            return _buffers.TryGetValue(evt, out list) ? list.ToArray() : new CommandBuffer[0];
        }
    }

    public static class GeometryUtility
    {
        // Left, right, bottom, top, near, far; normals point into the view.
        public static Plane[] CalculateFrustumPlanes(Camera camera)
        {
            Vector3[] c = new Vector3[8];
            for (int i = 0; i < 8; i++)
            {
                c[i] = camera.ViewportToWorldPoint(new Vector3(i & 1, (i >> 1) & 1, i < 4 ? camera.nearClipPlane : camera.farClipPlane));
            }
            Vector3 inside = (c[0] + c[7]) * 0.5f;
            return new[]
            {
                Face(c[0], c[2], c[4], inside), Face(c[1], c[3], c[5], inside), Face(c[0], c[1], c[4], inside),
                Face(c[2], c[3], c[6], inside), Face(c[0], c[1], c[2], inside), Face(c[4], c[5], c[6], inside)
            };
        }

        static Plane Face(Vector3 a, Vector3 b, Vector3 c, Vector3 inside)
        {
            Vector3 n = Vector3.Cross(b - a, c - a).normalized;
            return new Plane(Vector3.Dot(n, inside - a) < 0f ? -n : n, a);
        }

        public static bool TestPlanesAABB(Plane[] planes, Bounds bounds)
        {
            foreach (Plane plane in planes)
            {
                Vector3 n = plane.normal, e = bounds.extents;
                Vector3 far = bounds.center + new Vector3(n.x >= 0f ? e.x : -e.x, n.y >= 0f ? e.y : -e.y, n.z >= 0f ? e.z : -e.z);
                if (plane.GetDistanceToPoint(far) < 0f) return false;
            }
            return true;
        }
    }

    public enum CameraClearFlags
    {
        Skybox = 1, Color = 2, SolidColor = 2, Depth = 3, Nothing = 4
    }

    [System.Flags]
    public enum DepthTextureMode
    {
        None = 0, Depth = 1, DepthNormals = 2, MotionVectors = 4
    }
}
