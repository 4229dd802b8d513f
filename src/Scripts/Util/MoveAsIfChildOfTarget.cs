/*
 * Makes this object follow Target as if it were parented to it. When enabled, it stores its
 * position and rotation in Target's space, then reapplies them each Update or LateUpdate.
 * Non-kinematic bodies are moved through MovePosition and MoveRotation; otherwise the transform is
 * set directly.
 */
using UnityEngine;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky;
using UnityEngine.SceneManagement;

public class MoveAsIfChildOfTarget : MonoBehaviour
{
    public Transform Target;
    public bool UseLateUpdate;

    private bool _hadTarget;
    private Transform _lastTarget;
    private Vector3 _initialPosition;
    private Quaternion _initialRotation;
    private Rigidbody _body;

    private void Awake()
    {
        // Capturing in Awake fixes the offset early. The guard in OnEnable then keeps that offset
        // when Unity calls OnEnable right after Awake, and on later re-enables with the same
        // Target.
        OnEnable();
    }

    private void Start()
    {
        _body = GetComponent<Rigidbody>();
    }
    private void OnEnable()
    {
        if (Target != null)
        {
            if (_hadTarget && (Target == _lastTarget))
            {
                return;
            }
            _hadTarget = true;
            _lastTarget = Target;
            // The offset is stored in Target's local space, so Target's scale also applies when
            // TransformPoint maps it back.
            _initialPosition = Target.InverseTransformPoint(transform.position);
            _initialRotation = Quaternion.Inverse(Target.rotation) * transform.rotation;
        }
        else
        {
            _hadTarget = false;
        }
    }

    private void UpdatePosition()
    {
        if (_hadTarget && Target != null)
        {
            var targetPosition = Target.TransformPoint(_initialPosition);
            var targetRotation = Target.rotation * _initialRotation;
            if (_body != null && !_body.isKinematic)
            {
                _body.MovePosition(targetPosition);
                _body.MoveRotation(targetRotation);
            }
            else
            {
                transform.position = targetPosition;
                transform.rotation = targetRotation;
            }
        }
    }
    private void OnDisable()
    {
        // One last update on disable leaves the object at the followed pose.
        UpdatePosition();
    }
    private void Update()
    {
        if (!UseLateUpdate)
        {
            UpdatePosition();
        }
    }

    private void LateUpdate()
    {
        if (UseLateUpdate)
        {
            UpdatePosition();
        }
    }
}
