/*
 * Drives the CameraMotor's fade by how close the camera's CenterAnchor is to the boundary of a
 * volume. The volume is either a sphere of OuterRadius around this object or a containing mesh.
 * Start waits for the motor, then bakes the mesh into world space and hides its renderer. Update
 * computes the fade each frame and passes it to SetFade. On destroy, the motor's MinFade is reset
 * and the baked mesh freed.
 */
using UnityEngine;
using System.Collections;
using Melbetix.SuperLucky.Camera;

public class FadeNearSphereEdge : MonoBehaviour
{
    public float FadeDistance;
    public float OuterRadius;
    public MeshFilter ContainingMesh;

    private CameraMotor _camera;
    private Mesh _mesh;
    private Vector3[] _vertices;
    private int[] _triangles;

    IEnumerator Start()
    {
        _camera = CameraMotor.Instance;
        // Update does nothing until _camera is set, and the mesh is baked in the same step that
        // sets it, so the triangle arrays are ready by then.
        while (_camera == null)
        {
            yield return null;
            _camera = CameraMotor.Instance;
        }

        if (ContainingMesh != null)
        {
            _mesh = new Mesh();
            CombineInstance[] combine = new CombineInstance[1];
            combine[0] = new CombineInstance();
            combine[0].mesh = ContainingMesh.sharedMesh;
            // Baking with localToWorldMatrix puts vertices in world space, matching the world
            // positions tested later. Later moves of the mesh's transform are not picked up.
            combine[0].transform = ContainingMesh.transform.localToWorldMatrix;
            combine[0].subMeshIndex = 0;
            _mesh.CombineMeshes(combine);
            _triangles = _mesh.triangles;
            _vertices = _mesh.vertices;
            
            MeshRenderer meshRenderer = ContainingMesh.GetComponent<MeshRenderer>();
            if (meshRenderer != null)
            {
                meshRenderer.enabled = false;
            }
        }
        
        yield break;
    }

    void OnDestroy()
    {
        //restore the min fade
        if (_camera != null)
        {
            _camera.MinFade = 0f;
        }

        if (_mesh != null)
        {
            Destroy(_mesh);
            _mesh = null;
        }
    }

    void Update()
    {
        if (_camera != null)
        {
            float distance = (_camera.CenterAnchor.position - this.transform.position).magnitude;

            float fade = GetFadeAmount(_camera.CenterAnchor.position);
            
            if (_camera.FadeDirection == CameraMotor.eFadeDirection.Out)
            {
                // While the camera fades out, the edge fade can only raise the intensity, so the
                // ongoing fade is not cut short.
                fade = Mathf.Max(_camera.CurrentFadeIntensity, fade);
            }

            _camera.SetFade(fade);
        }
    }

    float GetFadeAmount(Vector3 position)
    {
        if (ContainingMesh != null)
        {
            // Starting just beyond FadeDistance means a mesh with no triangles yields zero fade.
            float closest = FadeDistance + 1f;
            for (int i = 0; i < _triangles.Length; i += 3)
            {
                Vector3 v0 = _vertices[_triangles[i]];
                Vector3 v1 = _vertices[_triangles[i + 1]];
                Vector3 v2 = _vertices[_triangles[i + 2]];
                Vector3 normal = Vector3.Cross(v1 - v0, v1 - v2).normalized;

                // Signed distance from the point to each triangle's plane, with the sign set by
                // winding. The smallest value over all planes is kept, and any value at or below
                // zero ends the search.
                float distance = Vector3.Dot(normal, (position - v0));
                closest = Mathf.Min(closest, distance);
                if (closest <= 0f)
                    break;
            }

            if (FadeDistance <= 0f)
                return (closest <= 0f) ? 1f : 0f;
            // Linear ramp over FadeDistance: with 2, a closest distance of 0.5 gives 0.75, and 2
            // or more gives 0.
            return Mathf.Clamp01((FadeDistance - closest) / FadeDistance);
        }

        float d = (position - this.transform.position).magnitude;

        if (FadeDistance <= 0.01f)
        {
            // A near-zero width turns the sphere test into a hard switch at OuterRadius.
            return (d < OuterRadius) ? 0f : 1f;
        }
        else
        {
            // Fade begins FadeDistance inside the radius and is full at the radius itself. With
            // radius 10 and width 2, a distance of 9 gives 0.5.
            return Mathf.Clamp01((FadeDistance - (OuterRadius - d)) / FadeDistance);
        }
    }

    void OnDrawGizmos()
    {
        Gizmos.color = Color.yellow;

        if (ContainingMesh != null)
            Gizmos.DrawMesh(ContainingMesh.sharedMesh);
        else
            Gizmos.DrawWireSphere(transform.position, OuterRadius);
    }
}
