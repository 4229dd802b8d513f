/*
 * Makes this object ride moving platforms. Collision contacts nominate the
 * MoveTrackedObjectsWithMe on the touched rigidbody, and Update registers this transform with it,
 * switching away from any previous one. The tracker is released once no refreshing contact has
 * occurred for 0.2 seconds.
 */
using Melbetix.SuperLucky.Gameplay.Platforms;
using UnityEngine;
using UnityEngine.Serialization;

namespace Melbetix.SuperLucky.Gameplay.Physics
{
    public class StickToTrackablePlatforms : MonoBehaviour
    {
        const float TrackerRememberDuration = 0.2f;

        MoveTrackedObjectsWithMe _tracker;
        float _lastTrack;

        MoveTrackedObjectsWithMe _potentialTracker;

        void Update()
        {
            // A pending candidate takes precedence over the timeout check, and it is cleared so
            // that only fresh contacts renew it.
            if (_potentialTracker != null)
            {
                SetTracker(_potentialTracker);
                _potentialTracker = null;
            }
            else if (_tracker != null && Time.time > _lastTrack + TrackerRememberDuration)
            {
                SetTracker(null);
            }
        }

        private void SetTracker(MoveTrackedObjectsWithMe tracker)
        {
            // Acts only on change, so the old tracker is untracked before the new one is tracked,
            // and repeated calls with the same tracker do nothing.
            if (_tracker != tracker)
            {
                if (_tracker != null)
                {
                    _tracker.UntrackTransform(transform);
                }

                _tracker = tracker;
                if (_tracker != null)
                {
                    _tracker.TrackTransform(transform);
                }
            }
        }

        void OnCollisionStay(Collision collision)
        {
            Rigidbody body = collision.rigidbody;
            if (body == null)
            {
                return;
            }

            MoveTrackedObjectsWithMe tracker = body.GetComponent<MoveTrackedObjectsWithMe>();
            if (_potentialTracker == null || _potentialTracker != _tracker)
            {
                _potentialTracker = tracker;
                _lastTrack = Time.time;
            }
        }
    }
}
