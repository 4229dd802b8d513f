/*
 * A companion bird that flies to the current time-trial flag, raised by FlightOffset, or beside
 * the player at LuckyFlightOffset while the player is under external control. With no flag, its
 * target is its own position, so it stays put. Each frame it eases its speed toward a
 * distance-based seek speed and turns toward its heading, or toward the camera once close; a
 * player warp snaps it next to the player.
 */
using UnityEngine;
using System.Collections;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Camera;

public class TimeTrialBird : Element
{
    private float _currentSpeed;
    public float FlySpeed = 10.0f;
    public float SpeedCurvePower = 3.0f;
    public float SpeedCurveDistance = 5.0f;
    public float Acceleration = 10.0f;
    public float CloseToTargetDistance = 3.0f;
    public Vector3 FlightOffset = Vector3.up * 2.0f;
    [Tooltip("Offset when flying to Lucky's position")]
    public Vector3 LuckyFlightOffset = new Vector3(2, 3, 0);
    public float RotationLerpSpeed = 8.0f;

    void OnPlayerWarp(PlayerWarpEvent e)
    {
        transform.position = e.Controller.transform.position + FlightOffset;
    }

    IEnumerator Start()
    {
        Melbetix.Unity.Events.GlobalEvents.Node.RegisterEventHandler<PlayerWarpEvent>(OnPlayerWarp);

        // Waits for the player to spawn before taking its starting place.
        while (PlayerController.Instance == null)
            yield return null;
        
        transform.position = PlayerController.Instance.transform.position + LuckyFlightOffset;
    }

    Vector3 CalculateTargetPosition()
    {
        if (TimeTrialFlag.Current != null)
        {
            return TimeTrialFlag.Current.transform.position + FlightOffset;
        }
        else
        {
            return transform.position;
        }
    }

    void Update()
    {
        Vector3 targetPosition = CalculateTargetPosition();

        if (PlayerController.Instance != null && PlayerController.Instance.UnderExternalControl)
        {
            targetPosition = PlayerController.Instance.transform.position + LuckyFlightOffset;
        }

        var delta = targetPosition - transform.position;

        // set rotation
        var sqrDist = delta.sqrMagnitude;

        Quaternion targetRotation;

        // Compares squared distances to avoid a square root; with the default of 3, anything
        // closer than 3 units makes the bird face the camera.
        if (sqrDist < CloseToTargetDistance * CloseToTargetDistance)
        {
            var cameraPosition = CameraMotor.Instance.CameraTransform.position;
            targetRotation = Quaternion.LookRotation(cameraPosition - transform.position);
        }
        else
        {
            targetRotation = Quaternion.LookRotation(delta);
        }

        // speed
        var dist = Mathf.Sqrt(sqrDist);

        // With the defaults, 2.5 units away gives (2.5/5)^3 × 10 = 1.25, and from 5 units on it is
        // the full FlySpeed of 10.
        float seekSpeed = Mathf.Pow(Mathf.Clamp01(dist / SpeedCurveDistance), SpeedCurvePower) * FlySpeed;

        // Speed changes by at most Acceleration per second, so the bird speeds up and slows down
        // smoothly.
        _currentSpeed = Mathf.MoveTowards(_currentSpeed, seekSpeed, Acceleration * Time.deltaTime);

        transform.position = Vector3.MoveTowards(transform.position, targetPosition, _currentSpeed * Time.deltaTime);
        transform.rotation = Quaternion.Lerp(transform.rotation, targetRotation, RotationLerpSpeed * Time.deltaTime);
    }
}
