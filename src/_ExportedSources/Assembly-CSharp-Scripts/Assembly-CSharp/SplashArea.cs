/*
 * Trigger volume that finds a Splash by searching upward from the touching collider and, if that
 * Splash is enabled, calls its NotifyEnter with this area's type. Both trigger entries and
 * character controller hits count as entries.
 */
using UnityEngine;

public class SplashArea : MonoBehaviour
{
    public SplashAreaType AreaType;
    public Transform WaterSurfaceAnchor;

    void OnTriggerEnter(Collider other)
    {
        Splash splasher = HelperFunctions.FindComponentUpwards<Splash>(other, true);

        if (splasher != null && splasher.enabled)
        {
            splasher.NotifyEnter(AreaType, this);
        }
    }

    void OnControllerColliderHit(ControllerColliderHit collision)
    {
        // Runs on every controller contact, so repeated hits depend on the Splash cooldown to
        // avoid repeated splashes.
        Splash splasher = HelperFunctions.FindComponentUpwards<Splash>(collision.controller, true);

        if (splasher != null && splasher.enabled)
        {
            splasher.NotifyEnter(AreaType, this);
        }
    }
}
