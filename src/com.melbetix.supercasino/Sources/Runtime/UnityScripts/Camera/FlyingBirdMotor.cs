/*
 * Flies the object toward a point held in the player's local frame, steering at a capped turn rate
 * and moving only along its forward axis. Speed eases toward a target proportional to the
 * remaining distance, so the object slows as it closes in.
 */
using Melbetix.SuperLucky.Gameplay.Player;

using UnityEngine;

public class FlyingBirdMotor : MonoBehaviour
{
    public Vector3 TargetOffset = Vector3.up*2f;
    public float TargetSpeedPerUnitOfDistance = 0.5f;
    public float Acceleration = 4f;
    public float RotationSpeed = 90;
    public float MinimumSpeed = 2f;

    private float _currentSpeed;

    private void Update()
    {
        if (PlayerController.Instance == null)
        {
            return;
        }

        Vector3 targetPosition = PlayerController.Instance.transform.TransformPoint(TargetOffset);
        Vector3 toTarget = targetPosition - transform.position;

        // At 0.5 per unit, a distance of 10 asks for speed 5, while a distance of 2 would ask for
        // 1 and is raised to MinimumSpeed 2.
        float targetSpeed = Mathf.Max(MinimumSpeed, toTarget.magnitude * TargetSpeedPerUnitOfDistance);

        Quaternion targetRotation = Quaternion.LookRotation(toTarget);
        transform.rotation = Quaternion.RotateTowards(transform.rotation, targetRotation, RotationSpeed * Time.deltaTime);

        _currentSpeed = Mathf.MoveTowards(_currentSpeed, targetSpeed, Acceleration * Time.deltaTime);

        transform.position += transform.forward * _currentSpeed * Time.deltaTime;

    }
    
}
