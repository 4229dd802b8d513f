/*
 * Pushes non-kinematic rigidbodies along this object's forward axis while they stay inside its
 * trigger. OnTriggerStay records or refreshes each body's entry time. FixedUpdate first drops
 * bodies that are destroyed or unseen for DurationToTrackObjects seconds, then adds the push.
 */
using System.Collections.Generic;
using UnityEngine;

public class ApplyUpdraft : MonoBehaviour {
  public const float RatioRelativeToGravity = -0.5f;
  public const float DurationToTrackObjects = 0.25f;

  private class TrackedRigidbody {
    public float EnterTime;
    public Rigidbody Body;

    public bool ShouldBeRemoved {
      get {
        // Unity's overloaded null check also catches a destroyed body.
        return this.Body == null || UnityEngine.Time.time > this.EnterTime + DurationToTrackObjects;
      }
    }
  }

  private List<TrackedRigidbody> _bodies = new List<TrackedRigidbody>();

  private void TrackRigidbody(Rigidbody body) {
    TrackedRigidbody tracked = this._bodies.Find(b => b.Body == body);
    if (tracked == null) {
      tracked = new TrackedRigidbody { Body = body, EnterTime = UnityEngine.Time.time };
      this._bodies.Add(tracked);
    }
    else {
      tracked.EnterTime = UnityEngine.Time.time;
    }
  }

  private void BringOutTheDead() {
    this._bodies.RemoveAll(b => b.ShouldBeRemoved);
  }

  private void FixedUpdate() {
    this.BringOutTheDead();

    for (int i = 0; i < this._bodies.Count; i++) {
      if (!this._bodies[i].Body.isKinematic) {
        // With gravity.y of -9.81, each step adds forward * 4.905 * deltaTime, half of gravity's
        // strength along this object's forward axis.
        this._bodies[i].Body.velocity += this.transform.forward * RatioRelativeToGravity * Physics.gravity.y * UnityEngine.Time.deltaTime;
      }
    }
  }

  private void OnTriggerStay(Collider collider) {
    if (!collider.isTrigger) {
      Rigidbody body = HelperFunctions.FindComponent<Rigidbody>(collider, false);
      if (body != null) {
        this.TrackRigidbody(body);
      }
    }
  }
}
