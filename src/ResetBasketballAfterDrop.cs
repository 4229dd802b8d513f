/*
 * Returns an object to its starting pose a set time after the player drops or throws it, unless it
 * gains a parent before then.
 */
using Melbetix.SuperLucky.Gameplay.Pickups;
using UnityEngine;

public class ResetBasketballAfterDrop : TriggerOnPlayerUse
{
    [SerializeField] private float _resetDuration = 10;
    private float _lastDrop;
    private bool _primedToReset;
    Vector3 _initialPosition;
    /// <summary>
    /// Captured in Start, after base.Start, as the pose to restore.
    /// </summary>
    Quaternion _initialRotation;

    void ResetPosition()
    {
        transform.position = _initialPosition;
        transform.rotation = _initialRotation;
        // Velocities are cleared only on a non-kinematic body, so it does not carry its old motion
        // past the teleport.
        if (GetComponent<Rigidbody>() != null && GetComponent<Rigidbody>().isKinematic == false)
        {
            GetComponent<Rigidbody>().velocity = Vector3.zero;
            GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
    }

    void PrimeToReset()
    {
        _primedToReset = true;
        _lastDrop = Time.time;
    }

    protected override void OnPlayerDrop(PickupController.DroppedEvent dropEvent)
    {
        PrimeToReset();
    }

    protected override void OnPlayerThrow(PickupController.ThrownEvent throwEvent)
    {
        PrimeToReset();
    }

    protected override void Start()
    {
        base.Start();
        _initialPosition = transform.position;
        _initialRotation = transform.rotation;
    }

    void Update()
    {
        if (_primedToReset == true)
        {
            // A parent set while the reset is pending cancels that reset.
            if (transform.parent != null)
            {
                _primedToReset = false;
            }

            // For example, if dropped at t = 5 with a 10 second duration, the reset happens on the
            // first frame after t = 15.
            if (Time.time > _lastDrop + _resetDuration)
            {
                _primedToReset = false;
                ResetPosition();
            }
        }
    }
}
