using UnityEngine;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Camera;

public class DetachAndFollowParent : MonoBehaviour
{
    public Transform ObjectToFollow;
    public bool ResetScale = true;
    public bool ScaleToCamera = false;
    public bool ReallyDetach = true;
    public Transform ActuallyUseThisParentInstead;
    public float DistanceThresholdForWarp = 4.0f;
    public bool BecomeKinematicIfNotAttached = true;

    private Vector3 _lastPosition;
    private bool _hasScaled = false;
    private bool _parentWasMissing = false;

    public Vector3 Offset { get; set; }

    [SerializeField]
    private 
    float _lifeTimeAfterParentIsGone = 2.0f;
    public float ParentMissingTime { get; private set; }

    private Vector3 _targetPosition;
    private Rigidbody _body;
    /// <summary>
    /// Stops new emission only. Particles already alive keep playing until the object is destroyed
    /// _lifeTimeAfterParentIsGone seconds later.
    /// </summary>
    void OnParentMissing()
	{
		Destroy (this.gameObject, _lifeTimeAfterParentIsGone);
        foreach (var sys in GetComponentsInChildren<ParticleSystem>())
        {
            sys.enableEmission = false;
        }
}

    void Awake()
    {
        // Unsubscribed in OnDestroy so the static event stops calling this component once it is
        // destroyed.
        GameConfiguration.OnAllScenesLoaded += OnAllScenesLoaded;
    }

    void OnDestroy()
    {
        GameConfiguration.OnAllScenesLoaded -= OnAllScenesLoaded;
    }

    void Start()
    {
        _body = GetComponent<Rigidbody>();

        // check for actually use this naming
        ObjectToFollow = ActuallyUseThisParentInstead != null ? ActuallyUseThisParentInstead : transform.parent;

        // store local position right away
        if (transform.parent != null)
            Offset = transform.localPosition;

        ParentMissingTime = -1f;
        if (ReallyDetach)
        {
            transform.parent = null;
        }
        else if (BecomeKinematicIfNotAttached && _body != null)
        {
            _body.isKinematic = true;
        }

        _lastPosition = transform.position;
        _targetPosition = _lastPosition;

        if (ResetScale)
            transform.localScale = Vector3.one;
    }

    void OnAllScenesLoaded()
    {
        _hasScaled = false;
    }

    void FixedUpdate()
    {
        // Guards the division by deltaTime below.
        if (Time.deltaTime <= 0.0f)
            return;

        // move via forces
        if (_body != null && !_body.isKinematic)
        {
            // compute velocity if we are within a reasonable amount of distance away
            // to do this, we need our current position and our target position to be correct
            if ((_targetPosition - _lastPosition).sqrMagnitude < DistanceThresholdForWarp * DistanceThresholdForWarp)
            {
                // ok compute
                _body.velocity = (_targetPosition - _lastPosition) / Time.deltaTime;
            }
            else
            {
                // Beyond the threshold the move is a warp, so no velocity is carried into the
                // body.
                _body.velocity = Vector3.zero;
            }

            _body.MovePosition(_targetPosition);

            // an extra recording of our last position
            // LateUpdate asks our parent for their position, computes our target position, and then we are constantly out of sync
            _lastPosition = _targetPosition;
        }
    }

    void LateUpdate()
    {
        if (Time.deltaTime == 0.0f)
            return;

	    // scale to our target
	    if(!_hasScaled && 
		    ScaleToCamera && 
		    CameraMotor.Instance != null && 
		    GameConfiguration.InVrCameraMode() &&
            transform.localScale.x != CameraManager.Instance.GetVrCamera().CameraScale)
        {
            // The result is CameraScale * 0.15 / distance, which rarely equals CameraScale, so
            // this flag stops a rescale every frame until OnAllScenesLoaded clears it.
            _hasScaled = true;
            // reset scale
            transform.localScale = Vector3.one;

            // compute scaled amount
            float targetDistance = CameraManager.Instance.GetVrCamera().CameraScale * 0.15f;

            // transform forward, and measure distance away
            Vector3 targetPosition = transform.TransformPoint(Vector3.forward);
            float distanceFromMe = (targetPosition - transform.position).magnitude;

            // With CameraScale 2 and a unit forward distance of 1, targetDistance is 0.3 and the
            // scale is 0.3.
            transform.localScale = Vector3.one * (targetDistance / distanceFromMe);
        }

        if (ObjectToFollow != null)
        {
            if(ReallyDetach || transform.parent == null)
            {
                // warp position to the desired location
                _targetPosition = ObjectToFollow.TransformPoint(Offset);

                // kinematic or no rigidbody
                if (_body == null || _body.isKinematic)
                {
                    // we want to warp to the target
                    transform.position = _targetPosition;
                    _lastPosition = _targetPosition;
                }
            }
        }
        else
        {
            // Runs once. Disabling stops LateUpdate, and OnParentMissing schedules destruction.
            if (!_parentWasMissing)
            {
                _parentWasMissing = true;
                enabled = false;
                OnParentMissing();
            }
        }
    }
}
