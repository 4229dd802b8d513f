/*
 * Describes a region that tells the camera where it may go. GetNearestPoint turns a wanted camera
 * position into an allowed one: a fixed world point, a point at the player's eye height, a point
 * clamped inside a box collider, or the nearest point on a start-to-end line that can rise and
 * fall with the player's ground height. The start and end are stored in local space and exposed in
 * world space. When the axis is locked, the setters keep the two points apart along only one world
 * axis. In the editor, Update reapplies the setters whenever a point has moved.
 */
using UnityEngine;
using Melbetix.SuperLucky.Camera;
using Melbetix.Unity.Utility;
using Melbetix.SuperLucky.Gameplay.Player;

namespace Melbetix.SuperLucky.Camera
{
    public class CameraZone : MonoBehaviour
    {
        /// <summary>
        /// GetNearestPoint treats only FixedPosition, CharacterEyes and RestrictedFree specially;
        /// every other type uses the start-to-end line.
        /// </summary>
        public enum ZoneType
        {
            None = 0,
            Track = 1,
            StopCamera = 2,
            FixedPosition = 3,
            FlipCameraOnly = 4,
            RestrictedFree = 5,
            CharacterEyes = 6,
            ExternalControl = 7
        };

        public enum Axis
        {
            X = 1,
            Y = 2,
            Z = 3
        };

        [SerializeField]
        public FlatScreenCameraSettings FlatScreenZoneSettings;
        [SerializeField]
        public VrCameraSettings VrZoneSettings;


        /// <summary>
        /// The player's ground height is recorded the first time GetNearestPoint adjusts height,
        /// and later offsets are measured from it. No code in this class clears BasePlayerHeightSet
        /// again.
        /// </summary>
        [HideInInspector]
        public float BasePlayerHeight;

        [HideInInspector]
        public bool BasePlayerHeightSet;

        [Tooltip("For X and Z Axis locked zones with ground elevation changes that the camera needs to follow")]
        public bool HorizontalAxisAdjustsHeight;

        /// <summary>
        /// Returned unchanged as a world position for FixedPosition zones; the zone's transform
        /// isn't applied to it.
        /// </summary>
        public Vector3 FixedCameraPosition;
        public Quaternion FixedCameraRotation;

        [SerializeField, Tooltip("A bounded area for RestricedFree Zones to use")]
        private Collider _restrictionCollider;

        [SerializeField]
        private ZoneType    _zoneType;

        /// <summary>
        /// The start and end are in the zone's local space, by default one unit to either side of
        /// its origin. _lastStart and _lastEnd keep the world positions last applied, so Update can
        /// spot edits.
        /// </summary>
        [SerializeField]
        private Vector3 _cameraStart = Vector3.left;
        [SerializeField]
        private Vector3 _cameraEnd = Vector3.right;
        private Vector3 _lastStart;
        private Vector3 _lastEnd;
        
        [SerializeField]
        private Axis _axis = Axis.X;
        [SerializeField]
        private bool _axisLocked;


        public Melbetix.SuperLucky.Sequences.CinematicSequence Cinematic;


        public ZoneType ActiveZoneType { get { return _zoneType; } set { _zoneType = value; } }

        /// <summary>
        /// Returns false for Track, StopCamera, FixedPosition, RestrictedFree and CharacterEyes,
        /// and true for None, FlipCameraOnly and ExternalControl.
        /// </summary>
        public bool     AllowsForOutsideMotion
        {
            get
            {
                switch (_zoneType)
                {
                    case CameraZone.ZoneType.Track:
                    case CameraZone.ZoneType.StopCamera:
                    case CameraZone.ZoneType.FixedPosition:
                    case CameraZone.ZoneType.RestrictedFree:
                    case CameraZone.ZoneType.CharacterEyes:
                        return false;

                    default:
                        return true;
                }
            }
        }

        public bool     AxisLocked { get { return _axisLocked; } }
        public bool     FixedPoint {
            get {
                return ActiveZoneType == ZoneType.FixedPosition;
            }
        }
        public Axis     ZoneAxis { get { return _axis; } }

        public Vector3  ZoneStart {
            get {
                return transform.TransformPoint(_cameraStart);
            }
            // When the axis is locked, only the locked axis of the new value is kept and the other
            // two come from ZoneEnd. With ZoneEnd at (5,2,3) and axis X, setting (1,7,9) stores
            // the local form of (1,2,3).
            set {
                if(_axisLocked)
                    _cameraStart = MatchAxis(value, ZoneEnd, _axis);
                else
                    _cameraStart = transform.InverseTransformPoint(value);
                // Recording the applied value stops Update from treating this assignment as a
                // fresh edit.
                _lastStart = ZoneStart;
            }
        }
        public Vector3  ZoneEnd {
            get {
                return transform.TransformPoint(_cameraEnd);
            }
            set {
                if (_axisLocked)
                    _cameraEnd = MatchAxis(value, ZoneStart, _axis);
                else
                    _cameraEnd = transform.InverseTransformPoint(value);
                _lastEnd = ZoneEnd;
            }
        }
        public Vector3  ZoneStartToEnd { get { return ZoneEnd - ZoneStart; } }
        public Vector3  ZoneCenter {
            get { return ZoneStart + ZoneStartToEnd * 0.5f; }
            // Moves both ends by the same offset, so the line keeps its length and direction.
            set {
                Shift(value - ZoneCenter);
            }
        }
        public Quaternion   ZoneDirection {
            get {
                return Quaternion.LookRotation(ZoneStartToEnd);
            }
        }

        /// <summary>
        /// Builds the world point from the moved value on one axis and the stationary value on the
        /// others, then returns it in local space, ready to store. An axis outside the three enum
        /// values gives the local origin.
        /// </summary>
        private Vector3 MatchAxis(Vector3 moved, Vector3 stationary, Axis axis) {
            switch (axis) {
                case Axis.X: return transform.InverseTransformPoint(new Vector3(moved.x, stationary.y, stationary.z));
                case Axis.Y: return transform.InverseTransformPoint(new Vector3(stationary.x, moved.y, stationary.z));
                case Axis.Z: return transform.InverseTransformPoint(new Vector3(stationary.x, stationary.y, moved.z));
            }
            return Vector3.zero;
        }

        public Vector3 GetNearestPoint(Vector3 target)
        {
            // The checks run in order. A RestrictedFree zone whose collider is missing or isn't a
            // BoxCollider falls through to the line logic below.
            if (FixedPoint)
            {
                return FixedCameraPosition;
            }
            else if(_zoneType == ZoneType.CharacterEyes)
            {
                // A point 1.5 units above the player's transform position, ignoring the target.
                return (PlayerController.Instance.transform.position + (Vector3.up * 1.5f));
            }
            else if (_zoneType == ZoneType.RestrictedFree && _restrictionCollider != null && _restrictionCollider is BoxCollider)
            {
                //Cache collider as a box Collider
                BoxCollider restrictBounds = _restrictionCollider as BoxCollider;
                //Get the point in the local space of the restrictoin collider bounds
                Vector3 pointInLocal = _restrictionCollider.transform.InverseTransformPoint(target);
                //Fix the localspace value of that point so that whatever object we give this function can't go outside of that region
                Vector3 min = restrictBounds.center - restrictBounds.size * 0.5f;
                Vector3 max = restrictBounds.center + restrictBounds.size * 0.5f;
                // Clamping each axis in the collider's local space respects its rotation and
                // scale. For a box with center 0 and size 2, the local point (3,-0.5,0) becomes
                // (1,-0.5,0).
                pointInLocal = Vector3.Max(Vector3.Min(pointInLocal, max), min);
                //Transform point from local space to world space and return!
                return _restrictionCollider.transform.TransformPoint(pointInLocal);
            }

            // Height follows the ground only for X- or Z-locked lines with
            // HorizontalAxisAdjustsHeight set.
            bool adjustHeight = (ZoneAxis == Axis.X || ZoneAxis == Axis.Z) && AxisLocked && HorizontalAxisAdjustsHeight;

            Vector3 fromLine = MathUtility.GetNearestPoint(ZoneStart, ZoneEnd, target);

            if(adjustHeight) {
                if(!BasePlayerHeightSet) {
                    BasePlayerHeight = PlayerController.Instance.LastGroundContactPosition.y;
                    BasePlayerHeightSet = true;
                }
                // Raises the line point by how far the ground contact has moved since the base was
                // taken. With a base of 2 and a current contact y of 3.5, the point moves up 1.5.
                return new Vector3(0f, PlayerController.Instance.LastGroundContactPosition.y - BasePlayerHeight, 0f) + fromLine;
            }

            return fromLine;
        }

        /// <summary>
        /// Goes through the world-space getters so the offset is in world units. _lastStart and
        /// _lastEnd aren't updated here, so in the editor Update reapplies the setters on the next
        /// frame.
        /// </summary>
        public void     Shift(Vector3 howMuch) {
            _cameraStart    = transform.InverseTransformPoint(ZoneStart + howMuch);
            _cameraEnd      = transform.InverseTransformPoint(ZoneEnd + howMuch);
        }

        /// <summary>
        /// Seeds the last-seen positions so the first Update doesn't treat the initial points as
        /// edits.
        /// </summary>
        private void Awake() {
            _lastStart = ZoneStart;
            _lastEnd = ZoneEnd;
        }
        private void Update() {
            // In the editor, a point moved by an inspector edit or by moving the transform is
            // assigned back to itself. This enforces the axis lock and refreshes the last-seen
            // value.
            if(Application.isEditor) {
                if(_lastStart != ZoneStart) {
                    ZoneStart = ZoneStart;
                }
                if(_lastEnd != ZoneEnd) {
                    ZoneEnd = ZoneEnd;
                }
            }
        }

        void OnDrawGizmos()
        {
            if (_zoneType == ZoneType.Track)
            {
                Gizmos.color = Color.cyan;
                if (FixedPoint)
                {
                    Gizmos.DrawWireCube(ZoneCenter, Vector3.one * 0.5f);
                }
                else
                {
                    Gizmos.DrawLine(ZoneStart, ZoneEnd);
                }

                Gizmos.color = Color.blue;
                Gizmos.DrawRay(ZoneCenter, Vector3.forward);
            }

            // Draws the zone's collider as a translucent blue cube sized by the transform's lossy
            // scale.
            Gizmos.color = new Color(0.0f, 0.0f, 1.0f, 0.33f);
            Collider zoneBox = GetComponent<Collider>();
            if(zoneBox != null)
            {
                Gizmos.DrawCube(HelperFunctions.GetCenter(zoneBox), transform.lossyScale);
            }
        }
    }

}
