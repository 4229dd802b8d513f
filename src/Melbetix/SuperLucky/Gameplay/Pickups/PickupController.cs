/*
 * Tracks at most one held transform. Picking up reparents the item under HoldAnchor or this
 * transform and makes its rigidbody kinematic; Release puts back the earlier parent and kinematic
 * flag. TryPickupNearby chooses the nearest collider carrying CarryableTag within PickupRadius,
 * and Use, Drop and Throw send events to the item so it can react. After a throw, or a drop
 * through DropAndDelayNextPickupTime, TryPickupNearby refuses new pickups until DelayAfterDrop has
 * passed, and disabling the component drops whatever is held.
 */
using Melbetix.Events;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Pickups
{
    // Lets the player carry one "Carryable" object: pick it up, use it, drop it or throw it; the object hears each step.
    public class PickupController : MonoBehaviour
    {
        public class UsedEvent
        {
            public PickupController Controller { get; private set; }

            public UsedEvent(PickupController controller)
            {
                Controller = controller;
            }
        }

        public class DroppedEvent
        {
            public PickupController Controller { get; private set; }

            public DroppedEvent(PickupController controller)
            {
                Controller = controller;
            }
        }

        public class ThrownEvent
        {
            public Transform Thrower { get; private set; }
            public Vector3 Velocity { get; private set; }

            public ThrownEvent(Transform thrower, Vector3 velocity)
            {
                Thrower = thrower;
                Velocity = velocity;
            }
        }

        public Transform HoldAnchor;
        public Vector3 HoldOffset = new Vector3(0f, 1.5f, 0.5f);
        public float PickupRadius = 1.5f;
        public float ThrowSpeed = 12f;
        public float ThrowUpwardSpeed = 4f;
        public float DelayAfterDrop = 0.5f;
        public string CarryableTag = "Carryable";

        /// <summary>
        /// Saved at pickup and restored at release; one set suffices because only one item is held
        /// at a time.
        /// </summary>
        private Transform _previousParent;
        private bool _wasKinematic;
        /// <summary>
        /// Starts at 0, so pickups are allowed at once.
        /// </summary>
        private float _nextPickupTime;

        public Transform HeldObject { get; private set; }

        public bool TryPickupNearby()
        {
            // The cooldown is checked only here; calling Pickup directly ignores it.
            if (HeldObject != null || Time.time < _nextPickupTime)
            {
                return false;
            }
            Collider best = null;
            float bestDistance = float.MaxValue;
            var colliders = UnityEngine.Physics.OverlapSphere(transform.position, PickupRadius);
            for (int i = 0; i < colliders.Length; i++)
            {
                var c = colliders[i];
                // Measures to the collider's transform position, not its nearest surface point,
                // using squared distances.
                float distance = (c.transform.position - transform.position).sqrMagnitude;
                // Colliders beneath this object are skipped, so the controller cannot pick up
                // itself or anything already parented under it.
                if (c.CompareTag(CarryableTag) && !c.transform.IsChildOf(transform) && distance < bestDistance)
                {
                    best = c;
                    bestDistance = distance;
                }
            }
            if (best == null)
            {
                return false;
            }
            // When the collider belongs to a rigidbody, the rigidbody's transform is taken so the
            // whole body is carried.
            Pickup(best.attachedRigidbody != null ? best.attachedRigidbody.transform : best.transform);
            return true;
        }

        public void Pickup(Transform item)
        {
            if (item == null || HeldObject != null)
            {
                return;
            }
            HeldObject = item;
            _previousParent = item.parent;
            // The world position is kept on reparenting, then overwritten: zero on the anchor,
            // otherwise HoldOffset in this transform's local space.
            item.SetParent(HoldAnchor != null ? HoldAnchor : transform, true);
            item.localPosition = HoldAnchor != null ? Vector3.zero : HoldOffset;
            var body = item.GetComponent<Rigidbody>();
            if (body != null)
            {
                _wasKinematic = body.isKinematic;
                // The earlier flag is saved so Release can restore it; while held, physics cannot
                // pull the item out of the hand.
                body.isKinematic = true;
            }
            item.SendEvent(new PickupInteractionEvent(this));
        }

        public void Use()
        {
            if (HeldObject != null)
            {
                HeldObject.SendEvent(new UsedEvent(this));
            }
        }

        public void Drop()
        {
            // Release runs first, so the DroppedEvent handler sees the item already unparented and
            // HeldObject cleared.
            var item = Release();
            if (item != null)
            {
                item.SendEvent(new DroppedEvent(this));
            }
        }

        public void DropAndDelayNextPickupTime()
        {
            Drop();
            _nextPickupTime = Time.time + DelayAfterDrop;
        }

        public void Throw(Vector3 direction)
        {
            var item = Release();
            if (item == null)
            {
                return;
            }
            // Pitch is removed before normalising, so horizontal speed is the same however the aim
            // tilts: direction (3, 5, 4) gives (7.2, 4, 9.6). A purely vertical direction leaves
            // only the upward speed.
            direction.y = 0f;
            Vector3 velocity = direction.normalized * ThrowSpeed + Vector3.up * ThrowUpwardSpeed;
            var throwEvent = new ThrowInteractionEvent(this, velocity);
            item.SendEvent(throwEvent);
            var body = item.GetComponent<Rigidbody>();
            // The velocity is set only if the throw event reports IsSilentOrAccepted once its
            // handlers have run; ThrownEvent is still sent either way.
            if (body != null && throwEvent.IsSilentOrAccepted)
            {
                body.velocity = velocity;
            }
            item.SendEvent(new ThrownEvent(transform, velocity));
            _nextPickupTime = Time.time + DelayAfterDrop;
        }

        private Transform Release()
        {
            var item = HeldObject;
            // HeldObject is cleared before anything else, so the controller ends up empty even
            // when the item is already gone.
            HeldObject = null;
            if (item == null)
            {
                return null;
            }
            item.SetParent(_previousParent, true);
            var body = item.GetComponent<Rigidbody>();
            if (body != null)
            {
                body.isKinematic = _wasKinematic;
            }
            return item;
        }

        private void OnDisable()
        {
            // Dropping here also sends DroppedEvent, but sets no pickup cooldown.
            Drop();
        }
    }
}
