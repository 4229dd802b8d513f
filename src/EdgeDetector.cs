using UnityEngine;

// Probes the ground below a point ahead of a walker: reports the ground there, or that the point is over an edge.
public class EdgeDetector : MonoBehaviour
{
    public float ProbeHeight = 1f;
    public float MaxDropHeight = 1.5f;
    public LayerMask GroundLayers = ~0;

    public bool IsCloseToEdge { get; private set; }
    public Vector3 GroundPosition { get; private set; }
    public Vector3 GroundNormal { get; private set; } = Vector3.up;

    public void Evaluate(Vector3 point)
    {
        RaycastHit hit;
        var origin = point + Vector3.up * ProbeHeight;
        if (Physics.Raycast(origin, Vector3.down, out hit, ProbeHeight + MaxDropHeight, GroundLayers, QueryTriggerInteraction.Ignore)
            && hit.collider.transform.root != transform.root)
        {
            IsCloseToEdge = false;
            GroundPosition = hit.point;
            GroundNormal = hit.normal;
        }
        else
        {
            IsCloseToEdge = true;
            GroundPosition = transform.position;
            GroundNormal = Vector3.up;
        }
    }
}
