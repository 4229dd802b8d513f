/*
 * Listens for bug waypoint requests from the event system. This base handler ignores them, so
 * subclasses set the waypoint.
 */
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Events;
using UnityEngine;

public class FlyingBugWaypointController : Element {
  private bool _originPositionSet;
  private Vector3 _originPosition;

  public Vector3 OriginPosition {
    get { return this._originPosition; }
  }

  public void SetOriginPosition(Vector3 newPosition) {
    this._originPositionSet = true;
    this._originPosition = newPosition;
  }

  protected virtual void OnBugRequestWaypoint(FlyingBugControllerRequestWaypointEvent e) {
    
  }

  protected virtual void Start() {
    Events.RegisterEventHandler<FlyingBugControllerRequestWaypointEvent>(this.OnBugRequestWaypoint);
    // An origin set before Start is kept; otherwise the object's starting position becomes the
    // origin.
    if (!this._originPositionSet) {
      this.SetOriginPosition(this.transform.position);
    }
  }
}
