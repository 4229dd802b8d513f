/*
 * When this NPC hits a rotating platform, sets its visual speed to the platform's surface speed
 * projected onto its own facing. For example, a surface speed of 2 at 60 degrees gives 1.
 */
using UnityEngine;

public class OverrideSpeedBasedOnRotatingPlatform : MonoBehaviour
{
    private PlatformRotating _rotatingPlatform;
    private NPCVisualElement _visualElement;
    private NPCControllerElement _controllerElement;

    // Use this for initialization
    void Start ()
    {
        // Both components are looked up once, and the collision handler uses the visual element
        // found here.
        _visualElement = GetComponent<NPCVisualElement>();
        _controllerElement = GetComponent<NPCControllerElement>();
    }


    void OnCollisionEnter(Collision col)
    {
        PlatformRotating rotatingPlatform = col.gameObject.GetComponent<PlatformRotating>();
        if(rotatingPlatform != null)
        {
            _rotatingPlatform = rotatingPlatform;
            Vector3 platformForward = _rotatingPlatform.GetForward();
            Vector3 myForward = transform.forward;
            float platformSpeed = rotatingPlatform.GetSurfaceVelocity();
            float speedDotForward = platformSpeed * Vector3.Dot(platformForward, myForward);
            _visualElement.CanSetCurrentSpeed = false;
            _visualElement.SetCurrentSpeed(speedDotForward, false, 0.35f);
        }
    }
}
