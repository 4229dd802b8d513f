/*
 * Drives a downward Projector shadow whose size and clip range follow the object's height above
 * the ground. Start duplicates the projector material and then runs DoUpdate either each
 * LateUpdate or as repeated DelayedWork, chosen by UsesSteppedUpdate. DoUpdate raycasts down, sets
 * the far clip plane, and writes the size and a fixed world-space basis into the material.
 */
using UnityEngine;

public class ProjectedShadowController : MonoBehaviour
{
    public const string OriginParameter = "_Origin";
    public const string UpParameter = "_Up";
    public const string RightParameter = "_Right";
    public const string ForwardParameter = "_Forward";
    public const string FarClipParameter = "_FarClipPlane";
    public const string UVScaleParameter = "_UVScale";

    public const float MaxTraceDistance = 100.0f;
    public float LargeSizeDistance = 0.0f;
    public float MinSize = .25f;
    public float MaxSize = 1f;
    public float TraceYOffset = 1.0f;
    public float ExtraRange = 1.0f;
    public float SmallSizeDistance = 10.0f;
    public bool UsesSteppedUpdate = false;

    private Projector _projector;
    private Material _projectorMat;
    private int _layerMask;

    void Start()
    {
        // Only colliders on the Default layer count as ground.
        _layerMask = 1 << LayerMask.NameToLayer("Default");

        // Start assumes a Projector on this object; without one, the next line throws.
        _projector = GetComponent<Projector>();

        // duplicate the material so we can poke into it
        _projector.material = _projectorMat = new Material(_projector.material);

        // enable the projector
        _projector.enabled = true;

        if (UsesSteppedUpdate == true)
        {
            // Stepped mode skips the per-frame LateUpdate call and leaves the timing to
            // DelayedWork.
            DelayedWork.AddRepeated(new DelayedWorkAction(this, DoUpdate, null), 20);
        }
    }

    private void DoUpdate()
    {
        if (_projector != null)
        {
            float distanceToGround;
            RaycastHit hitInfo;
            if (Physics.Raycast(transform.position + Vector3.up * TraceYOffset, Vector3.down, out hitInfo, MaxTraceDistance, _layerMask))
            {
                // The ray starts TraceYOffset above the pivot, so that offset is removed to
                // measure from the pivot itself.
                distanceToGround = hitInfo.distance - TraceYOffset;
            }
            else
            {
                // When nothing is hit, the ground counts as MaxTraceDistance away. With the
                // default sizes this gives MinSize.
                distanceToGround = MaxTraceDistance;
            }

            _projector.farClipPlane = distanceToGround + ExtraRange;

            // lerp between min and max sizes based on distance
            float sizeRatio = (distanceToGround - SmallSizeDistance) / (LargeSizeDistance - SmallSizeDistance);
            // Mathf.Lerp clamps the ratio to 0..1. With the defaults (Small 10, Large 0), a
            // distance of 5 gives (5-10)/(0-10) = 0.5, so the scale is 0.625. At 10 or more the
            // scale is 0.25, and at 0 it is 1, so the shadow is larger when the object is closer
            // to the ground.
            _projectorMat.SetFloat(UVScaleParameter, Mathf.Lerp(MinSize, MaxSize, sizeRatio));

            // update parameters
            Vector3 up = Vector3.forward;
            // The basis is fixed in world space and ignores the transform's rotation, so the
            // shadow always projects straight down.
            Vector3 right = Vector3.right;
            Vector3 forward = Vector3.down;
            Vector3 position = transform.position;

            Vector4 vup = new Vector4(up.x, up.y, up.z);
            Vector4 vright = new Vector4(right.x, right.y, right.z);
            Vector4 vforward = new Vector4(forward.x, forward.y, forward.z);
            Vector4 vposition = new Vector4(position.x, position.y, position.z);

            _projectorMat.SetVector(UpParameter, vup);
            _projectorMat.SetVector(RightParameter, vright);
            _projectorMat.SetVector(ForwardParameter, vforward);
            _projectorMat.SetVector(OriginParameter, vposition);
            _projectorMat.SetFloat(FarClipParameter, _projector.farClipPlane);

        }
    }
	
    void LateUpdate()
    {
        if(!UsesSteppedUpdate)
        {
            DoUpdate();
        }
    }

	void OnDestroy()
	{
		// Frees the material copy made in Start.
		Destroy(_projectorMat);
	}
}
