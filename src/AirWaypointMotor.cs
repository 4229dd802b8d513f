/*
 * Moves a flying NPC's rigidbody toward a waypoint on each call to ApplyMotor, and adds an
 * up-and-down sine bob to the target. Velocity eases toward a target velocity at separate
 * acceleration and deceleration rates, then is damped per axis. The NPC turns to face its path.
 * Nothing happens while CanChangeVelocity is false.
 */
using System;
using UnityEngine;
using Melbetix.Unity.Debug;

public class AirWaypointMotor : NPCWaypointMotor
{
    /// <summary>
    /// This is compared against the squared speed, so rotation starts above about 0.71 units per
    /// second.
    /// </summary>
    public const float MinSpeedToLook = 0.5f;

    public float RotationSpeed = 90f;

    public float BobHeight = 0.25f;

    public float BobFrequency = 1f;

    /// <summary>
    /// How much extra damping we want on the horizontal plane, over the base acceleration/deceleration.
    /// Set to 0 to ignore.
    /// x = horizontal, y = vertical, z = horizontal.
    /// </summary>
    public Vector3 AccelerationDamping = new Vector3(0f, 0.75f, 0f);

    public bool UseForwardForVelocity;

    float _sineOffset;

    void Start()
    {
        // Each instance gets a random phase so that flyers spawned together bob out of step.
        _sineOffset = UnityEngine.Random.value * 100f;
    }

    public override void ApplyMotor(Vector3 targetPoint, float deltaTime)
    {
        if (CanChangeVelocity)
        {
            Vector3 velocity = GetComponent<Rigidbody>().velocity;

            // The offset is BobHeight * sin(BobFrequency * PI * t), so with BobFrequency 1 a full
            // bob takes 2 seconds and swings by plus or minus BobHeight.
            Vector3 sine = Vector3.up * Mathf.Sin(BobFrequency * Mathf.PI * (Time.time + _sineOffset)) * BobHeight;

            // This vector is kept unnormalised because it sets both the slowdown near the target
            // and the facing direction.
            Vector3 requiredVelocity = (targetPoint + sine) - GetComponent<Rigidbody>().position;

            Vector3 targetVelocity;
            if (UseForwardForVelocity)
            {
                targetVelocity = transform.forward * TargetSpeed;
            }
            else
            {
                // The clamp to length 1 gives full TargetSpeed at 1 unit or more from the target
                // and proportionally less closer in: at 0.5 units the speed is half TargetSpeed.
                targetVelocity = Vector3.ClampMagnitude(requiredVelocity, 1f) * TargetSpeed;
            }

            // Acceleration is used when the target speed is higher than the current speed, and
            // Deceleration otherwise.
            float acceleration = targetVelocity.sqrMagnitude > velocity.sqrMagnitude ? Acceleration : Deceleration;

            Vector3 oldVelocity = velocity;

            velocity = Vector3.MoveTowards(velocity, targetVelocity, acceleration * deltaTime);
            // This cancels part of this step's change on each axis. With y = 0.75, only a quarter
            // of the vertical change is kept; 0 leaves an axis undamped.
            velocity += Vector3.Scale(oldVelocity - velocity, AccelerationDamping);

            GetComponent<Rigidbody>().velocity = velocity;

            if (RotationEnabled && velocity.sqrMagnitude > MinSpeedToLook)
            {
                // The NPC faces the required direction even when UseForwardForVelocity drives its
                // velocity.
                Vector3 rotationForward = requiredVelocity;
                if (NPC.LookRotationIsHorizontal)
                {
                    rotationForward.y = 0;
                }
                // If the flattened direction is nearly zero, for example when the target is
                // straight above, it falls back to the current forward so LookRotation never gets
                // a near-zero vector.
                if (rotationForward.sqrMagnitude < 0.1f)
                {
                    rotationForward = transform.forward;
                }

                // The turn is capped at RotationSpeed degrees per second.
                Rotation = Quaternion.RotateTowards(Rotation, Quaternion.LookRotation(rotationForward, NPC.UpVector), RotationSpeed * deltaTime);
            }
        }
    }
}
