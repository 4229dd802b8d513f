/*
 * Keeps this object at a fixed pose relative to ToFollow, as if parented, without changing the
 * hierarchy. The relative offset is captured when the component is enabled (Awake calls the same
 * path). It is reapplied each Update or LateUpdate, depending on UseLateUpdate, and once more on
 * disable. A non-kinematic Rigidbody is moved through the physics API instead of the transform.
 */
using UnityEngine;

public class FollowAsIfChild : MonoBehaviour 
{

    public Transform ToFollow;
    public bool UseLateUpdate;

    private bool _hadTarget;

    private Transform _lastTarget;
    private Vector3 _initialPosition;
    private Quaternion _initialRotation;
    private Rigidbody _body;

    void Awake()
    {
        OnEnable();
    }

    void Start()
    {
        _body = GetComponent<Rigidbody>();
    }

    void OnEnable()
    {
        if(ToFollow != null)
        {
            // Re-enabling with the same target keeps the originally captured offset rather than
            // re-measuring it.
            if(_hadTarget && (ToFollow == _lastTarget)) {
                return;
            }
        
            _hadTarget = true;
            _lastTarget = ToFollow;
            // Position and rotation are stored in the target's local frame, so they follow its
            // translation, rotation and scale.
            _initialPosition = ToFollow.InverseTransformPoint(transform.position);
            _initialRotation = Quaternion.Inverse(ToFollow.rotation) * transform.rotation;
        }
        else
        {
            _hadTarget = false;
        }
    }

    void UpdatePosition()
    {
        if(_hadTarget && ToFollow != null)
        {
            Vector3 truePosition = ToFollow.TransformPoint(_initialPosition);
            Quaternion trueRotation = ToFollow.rotation * _initialRotation;

            // _body is only fetched in Start, so any update before Start sets the transform
            // directly.
            if(_body != null && !_body.isKinematic)
            {
                _body.MovePosition(truePosition);
                _body.MoveRotation(trueRotation);
            }
            else
            {
                transform.position = truePosition;
                transform.rotation = trueRotation;
            }
        }
        else if(ToFollow != null)
        {
            // A ToFollow assigned after enabling has no captured offset, so the object snaps
            // exactly onto the target's pose.
            transform.position = ToFollow.position;
            transform.rotation = ToFollow.rotation;
        }
    }

    void OnDisable()
    {
        UpdatePosition();
    }

    void Update()
    {
        if (!UseLateUpdate)
        {
            UpdatePosition();
        }
    }

    void LateUpdate()
    {
        if (UseLateUpdate)
        {
            UpdatePosition();
        }
    }
}
