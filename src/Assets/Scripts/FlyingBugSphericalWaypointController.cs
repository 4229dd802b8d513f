/*
 * Answers waypoint requests with a random point within WanderDistance of the origin position.
 */
using UnityEngine;

public class FlyingBugSphericalWaypointController : FlyingBugWaypointController {
  public float WanderDistance = 4.0f;

  protected override void OnBugRequestWaypoint(FlyingBugControllerRequestWaypointEvent e) {
    e.Controller.CurrentWaypoint = this.OriginPosition + Random.insideUnitSphere * WanderDistance;
  }
}
