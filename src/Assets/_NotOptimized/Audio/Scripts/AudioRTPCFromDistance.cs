/*
 * Drives an audio RTPC from the distance between this object and a target, which defaults to the
 * player instance. Start resolves the target and precomputes the distance and RTPC ranges. Update
 * then maps the current distance linearly onto the RTPC range. The value is sent per object or
 * globally depending on _useGlobalRTPC, and in global mode destroying the component sets the RTPC
 * back to its maximum.
 */
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Audio;
using UnityEngine;
using UnityEngine.Serialization;

public class AudioRTPCFromDistance : MonoBehaviour
{
    [SerializeField]
    [FormerlySerializedAs("RTPCName")]
    private string _RTPCName;

    [SerializeField]
    [Tooltip("The RTPC's minimum value in Wwise")]
    [FormerlySerializedAs("RTPCMin")]
    private float _RTPCMin;

    [SerializeField]
    [Tooltip("The RTPC's max value in Wwise")]
    [FormerlySerializedAs("RTPCMax")]
    private float _RTPCMax = 1f;

    [SerializeField]
    [Tooltip("The max distance you want to trigger on.  Minimum distance is 0.01.")]
    [FormerlySerializedAs("maxDistance")]
    private float _maxDistance = 10f;

    [SerializeField]
    [Tooltip("Target transform.  If left empty, player's transform is used")]
    [FormerlySerializedAs("targetGameObject")]
    private GameObject _targetGameObject;

    [SerializeField]
    [Tooltip("Draws the max distance as a sphere in the editor")]
    [FormerlySerializedAs("drawDistanceSphere")]
    private bool _drawDistanceSphere;

    private float _distanceRange;
    private float _RTPCRange;

    [SerializeField]
    private bool _useGlobalRTPC;

    private void Start()
    {
        // Search for the player if they didn't select an object
        if (_targetGameObject == null)
            _targetGameObject = PlayerController.Instance.gameObject;

        // The 0.01 floor keeps ScaleDistanceValueToRTPC from dividing by zero or a negative range;
        // Update still compares against the unclamped _maxDistance.
        _distanceRange = Mathf.Max(_maxDistance, 0.01f);
        _RTPCRange = _RTPCMax - _RTPCMin;
    }

    private void OnDestroy()
    {
        if (_useGlobalRTPC)
            MelbetixAudio.SetRTPC(_RTPCName, _RTPCMax);
    }

    private void Update()
    {
        if (_targetGameObject == null)
            return;

        float distance = Vector3.Distance(_targetGameObject.transform.position, transform.position);
        // Beyond _maxDistance nothing is sent, so the RTPC keeps the last value set while the
        // target was in range.
        if (!(distance <= _maxDistance))
            return;

        MelbetixAudio.SetRTPC(_RTPCName, ScaleDistanceValueToRTPC(distance), _useGlobalRTPC ? null : this.gameObject);
    }

    private void OnDrawGizmos()
    {
        // Draws the range in the editor window
        if (!_drawDistanceSphere)
            return;
        Gizmos.color = new Color(0, 0, 1, 0.5f);
        Gizmos.DrawSphere(transform.position, _maxDistance);
    }

    /// <summary>
    /// With min 0, max 1 and max distance 10, a distance of 5 gives 5 * 1 / 10 + 0 = 0.5, and a
    /// distance of 0 gives the minimum.
    /// </summary>
    private float ScaleDistanceValueToRTPC(float valueToScale)
    {
        return (valueToScale * _RTPCRange / _distanceRange) + _RTPCMin;
    }
}
