using Melbetix.SuperLucky.Gameplay.Platforms;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc {
    using Debug = UnityEngine.Debug;
    /// <summary>
    /// "Mob_Lemming09"<br />
    /// Rises up from the ground and heads to a far-away location<br />
    /// </summary>
    public class NPCLemmingController : NPCControllerElement {
        /// <summary>
        /// Lem's travel speed
        /// </summary>
        [SerializeField]
        private float _travelSpeed = 3.0f;

        /// <summary>
        /// How close does Lem have to get to a heading line in order to register his destination
        /// </summary>
        [SerializeField]
        private float _closingDistance = 0.25f;

        /// <summary>
        /// How quickly Lem can swivel to a new heading
        /// </summary>
        [SerializeField]
        private float _rotationSpeed = 180.0f;

        /// <summary>
        /// Signed yaw in degrees still to turn after reaching a heading origin. Positive means the
        /// reference forward lay to Lem's right.
        /// </summary>
        private float _headingAngleOffset;
        private bool _hasHeadingOrigin;

        private Vector3 _headingOrigin;
        private Transform _headingReference;

        #region Trigger event handling

        /// <summary>
        /// Detects heading markers
        /// </summary>
        /// <param name="collider"></param>
        private void OnTriggerEnter(Collider collider) {
            Rigidbody body = collider.attachedRigidbody;
            if(body == null) {
                return;
            }

            //Counting on the heading triggers to have rigidbodies
            LemmingHeadingTrigger headingTrigger = body.GetComponent<LemmingHeadingTrigger>();
            if(headingTrigger == null) {
                return;
            }

            // The heading closest to Lem's current facing wins. A null result leaves any earlier
            // heading and offset untouched.
            Transform t = headingTrigger.GetClosestHeading(transform.forward);
            if(t != null) {
                _hasHeadingOrigin = true;
                _headingOrigin = t.position;
                _headingReference = t;
            }
        }

        #endregion

        #region NPCControllerElement implementation

        /// <inheritdoc />
        public override void DoUpdate(float deltaTime) {
            if(_hasHeadingOrigin) {
                NPC.Waypoint = _headingOrigin;

                //Once Lem is close to his heading origin, then we can get the facing direction.
                Vector3 delta = _headingOrigin - transform.position;
                // Height is ignored so a slope or step between Lem and the origin cannot keep him
                // from arriving.
                delta.y = 0;
                // Squared distances avoid a square root. The default 0.25 becomes 0.0625.
                if(delta.sqrMagnitude < _closingDistance * _closingDistance) {
                    //After this point Lem will move along a straight line until he runs into something
                    _hasHeadingOrigin = false;
                    if(_headingReference != null) {
                        //Determine the offset to turn towards when running away
                        Vector3 originalForward = _headingReference.forward;
                        _headingAngleOffset = Vector3.Angle(transform.forward, originalForward);
                        // Vector3.Angle is unsigned (0 to 180), so the side is taken from the dot
                        // with Lem's right.
                        if(Vector3.Dot(transform.right, originalForward) < 0) {
                            _headingAngleOffset = -_headingAngleOffset;
                        }

                        Debug.Log("Heading offset " + _headingAngleOffset);
                    }
                }
            } else {
                // Turns at most _rotationSpeed * deltaTime degrees per frame. With an offset of
                // 90, speed 180 and a 0.1 s frame, Lem turns 18 degrees and 72 remain.
                float remainingOffset = Mathf.MoveTowards(_headingAngleOffset, 0, _rotationSpeed * deltaTime);
                transform.rotation *= Quaternion.AngleAxis(_headingAngleOffset - remainingOffset, Vector3.up);
                _headingAngleOffset = remainingOffset;
                // A point 10 units ahead, refreshed every frame, keeps the motor running straight
                // along the current facing.
                NPC.Waypoint = transform.position + transform.forward * 10.0f;
            }

            NPC.SetTargetSpeed(_travelSpeed);
            NPC.ApplyMotor(deltaTime);
        }

        #endregion

        private void OnDrawGizmosSelected() {
            if(_hasHeadingOrigin && _headingReference != null) {
                Gizmos.DrawLine(transform.position, _headingReference.position);
                Gizmos.DrawRay(_headingReference.position, _headingReference.forward * 10.0f);
            }
        }
    }
}
