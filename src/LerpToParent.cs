/*
 * Makes an object trail its parent smoothly instead of moving rigidly with it. Each LateUpdate,
 * its world pose eases toward where its original local offset would place it. Warp snaps to that
 * exact pose and runs on enable and on PlayerWarpEvent. Shift moves the smoothed position by a
 * delta.
 */
using UnityEngine;
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay.Player;

public class LerpToParent : MonoBehaviour {
    
    Vector3 _lastPosition;
    Quaternion _lastRotation;
    Vector3 _offset;
    Quaternion _rotationOffset;
    bool _started;

    [SerializeField]
    private float _lerpSpeed = 32f;
    
    public void Warp() {
        // Before Start, the offsets are not captured yet, so an early OnEnable does nothing.
        if (_started) {
            transform.localPosition = _offset;
            transform.localRotation = _rotationOffset;
            _lastPosition = transform.position;
            _lastRotation = transform.rotation;
        }
    }

    public void Shift(Vector3 howMuch) {
        _lastPosition += howMuch;
    }

    void Start() {
        _started = true;
        _offset = transform.localPosition;
        _rotationOffset = transform.localRotation;
        
        _lastPosition = transform.position;
        _lastRotation = transform.rotation;
        this.RegisterEventHandler<PlayerWarpEvent>(e => {
            Warp();
        }, true);
    }

    void OnEnable() {
        Warp();
    }

    // Update is called once per frame
    void LateUpdate() {
        if (transform.parent != null) {
            // If the object has been carried more than 2 units (squared, 4) from its smoothed
            // position, smoothing restarts from where it now is.
            if ((transform.position - _lastPosition).sqrMagnitude > 4) {
                _lastPosition = transform.position;
            }
            // The blend factor is 32 times the frame time, about 0.53 at 60 fps.
            _lastPosition = Vector3.Lerp(_lastPosition, transform.parent.TransformPoint(_offset), _lerpSpeed * Game.SystemDeltaTime);
            transform.position = _lastPosition;
            _lastRotation = Quaternion.Lerp(_lastRotation, transform.parent.rotation * _rotationOffset, _lerpSpeed * Game.SystemDeltaTime);
            transform.rotation = _lastRotation;
        }
    }
}
