/*
 * Hands the camera to this object by pushing an external-control CameraZone onto CameraMotor when
 * Apply is called. Apply records the camera's offset from this transform. Each LateUpdate then
 * shrinks that offset while the zone is active, so the camera glides onto this object.
 */
using UnityEngine;
using Melbetix.SuperLucky.Camera;

public class CameraPositionOverride : MonoBehaviour
{
    private CameraZone _zone;
    private Vector3 _localOffset;

    public float LerpSpeed = 2f;

    public CameraZone Zone { get { return _zone; } }

    private void MakeSureWeHaveCameraZone() {
        if(_zone == null) {
            _zone = HelperFunctions.EnsureComponent<CameraZone>(this);
            _zone.ActiveZoneType = CameraZone.ZoneType.ExternalControl;
        }
    }

    void Start()
    {
        MakeSureWeHaveCameraZone();
    }

    public void Apply()
    {
        _localOffset = CameraMotor.Instance.transform.position - transform.position;
        MakeSureWeHaveCameraZone();
        CameraMotor.AddZone(_zone);
    }
	
	void LateUpdate()
    {
        if (CameraMotor.Instance != null && CameraMotor.Instance.ActiveZone == _zone)
        {
            // Vector3.Lerp clamps its factor. With LerpSpeed 2 at 60 fps, each frame removes about
            // 3.3% of the remaining offset.
            _localOffset = Vector3.Lerp(_localOffset, Vector3.zero, LerpSpeed * Time.deltaTime);
            var xfo = CameraMotor.Instance.transform;
            xfo.position = transform.position + _localOffset;
        }
    }
}
