/*
 * Each update, a target point is chosen and handed to the NPC controller through NPC.Waypoint, and
 * ApplyMotor moves the NPC toward it. In waypoint mode the targets are the transforms under
 * WaypointsContainer, collected once in Start. They advance in order whenever the NPC comes within
 * WaypointClosingDistance on the horizontal plane. Follow mode retargets to FollowObject every
 * update. SetSplineTransform separately places a head or tail object along SplinePath by a
 * progress fraction. Once the path is marked finished and waypoints exist, DoUpdate destroys the
 * tail objects, the spline and this object.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc
{
    public class NpcSplineWaypointController : NPCControllerElement
    {
        public enum SplineTravelType
        {
            Speed
        }

        public enum MovementState
        {
            Spline,
            Waypoint,
            Follow,
            None
        }

        /// <summary>
        /// Target handed to the NPC each update; it defaults to the object's own position, so an
        /// NPC without waypoints holds still.
        /// </summary>
        public Vector3 CurrentWaypoint { get; private set; }
        [Header("Spline Travel")]
        public Spline SplinePath; //optional - can be wired up in the inspector. if null, spline path movement will not be used.
        public SplineTravelType SplineTravel = SplineTravelType.Speed;
        public float SplineProgressPercent = 0.0f;
        [Tooltip("If there is a chain of entities, what entities make up the tail?")]
        public GameObject[] SplineTail; //optional if None, one single spline entity. if Not None, the head/first entity of a chain of them.

        [Header("Follow Travel")]
        public GameObject FollowObject;

        [Header("Waypoint Travel")]
        public GameObject WaypointsContainer;
        [SerializeField]
        private bool _startAtClosestWayPoint = false;

        [Header("General")]
        public MovementState MovementType = MovementState.Waypoint;
        public bool LoopPathing = true;
        public bool UseSplineRotation = true;
        public float SplineTravelSpeedTime = 5.0f;
        public float SplineTailOffsetDistance = 5.0f;
        [Header("Spline Train")]
        [Tooltip("Is this the only entity or the first entity in a chain of entities?")]
        public bool IsSplineHead = true;

        [Header("Non-Spline")]
        public float MovementSpeedNonSpline = 5.0f;
        public float WaypointClosingDistance = 1f;
        
        private List<Transform> _waypoints = new List<Transform>();
        private bool _finishedPath = false;
        /// <summary>
        /// Index in _waypoints of CurrentWaypoint; SetNextWaypoint advances it and resets it to 0
        /// when looping.
        /// </summary>
        private int _currentWaypointIndex;

        void Start()
        {
            CurrentWaypoint = transform.position;

            if (WaypointsContainer != null) 
            {
                // We only want the members that are NOT the WaypointsContainer (it just defines the parent) so use the GetComponents
                Transform[] transformComponents = WaypointsContainer.GetComponentsInChildren<Transform>();
                // GetComponentsInChildren also returns nested descendants, so every transform
                // below the container becomes a waypoint, in hierarchy order.
                foreach (Transform t in transformComponents)
                {
                    if (t != WaypointsContainer.transform)
                    {
                        _waypoints.Add(t);
                    }
                }

                // Only waypoint mode picks an initial waypoint; other modes, or an empty
                // container, keep the NPC's own position.
                if (_waypoints.Count > 0 && MovementType == MovementState.Waypoint) 
                {
                    if (_startAtClosestWayPoint) 
                    {
                        SetClosestWaypoint();
                    }
                    else 
                    {
                        CurrentWaypoint = _waypoints[0].position;
                    }
                }
                else 
                {
                    CurrentWaypoint = transform.position;
                }
            }
        }

        void EvaluateState(float deltaTime) 
        {
            switch (MovementType) 
            {
                case MovementState.Spline:
                    throw new System.NotImplementedException("MovementState.Spline not implemented, see TODOs in scripts");
                case MovementState.Waypoint:
                    SetNextWaypoint();
                    break;
                case MovementState.Follow:
                    SetNextWaypoint();
                    break;
                case MovementState.None:
                    SetNextWaypoint();
                    break;
            }
        }

        /// <summary>
        /// Moves go along SplinePath using go's own SplineProgressPercent, and does nothing if go
        /// has no NpcSplineWaypointController. A head advances by speed over spline length, e.g.
        /// deltaTime 0.02, SplineTravelSpeedTime 5 and length 100 add 0.001. A tail trails this
        /// controller's progress by offset times its chain position, e.g. offset 5, length 100,
        /// tailIndexPlusOne 2 puts it 0.1 behind.
        /// </summary>
        public void SetSplineTransform(GameObject go, float deltaTime, int tailIndexPlusOne)
        {
            NpcSplineWaypointController splineController;
            if ((splineController = go.GetComponent<NpcSplineWaypointController>()))
            {
                if (splineController.IsSplineHead)
                {
                    if (SplineTravel == SplineTravelType.Speed)
                    {
                        //higher SplineTravelSpeedTime = faster spline movement
                        splineController.SplineProgressPercent += deltaTime * SplineTravelSpeedTime / SplinePath.Length;
                    }
                    else
                    {
                        splineController.SplineProgressPercent += deltaTime / SplineTravelSpeedTime;
                    }
                }
                else
                {
                    //as the offset increases (meaning this should be having less progress percent, the higher the tailIndexPlus1 is - so progress percent = offset at time * tail index plus 1
                    splineController.SplineProgressPercent = SplineProgressPercent - (SplineTailOffsetDistance / SplinePath.Length * tailIndexPlusOne);
                }

                if (LoopPathing)
                {
                }
                else if (splineController.SplineProgressPercent >= 1.0f)
                {
                    // The finished flag set here belongs to this controller, not go's; DoUpdate
                    // uses it to despawn when waypoints exist.
                    _finishedPath = true;
                }

                //Apply Spline Position
                go.transform.position = SplinePath.GetPositionOnSpline(splineController.SplineProgressPercent);

                //Apply Spline Rotation
                if (UseSplineRotation)
                {
                    Vector3 lookToVector = SplinePath.GetTangentToSpline(splineController.SplineProgressPercent);
                    // The tangent serves as the forward direction so go faces along the spline.
                    go.transform.rotation = Quaternion.LookRotation(lookToVector);
                }
            }
        }

        public void SetNextWaypointToSplineValue()
        {

        }

        public int GetCurrentWaypointIndex() 
        {
            return _currentWaypointIndex;
        }

        private void SetClosestWaypoint() 
        {
            if (_waypoints == null || _waypoints.Count <= 0) 
            {
                CurrentWaypoint = transform.position;
            }
            else if (_waypoints.Count == 1) 
            {
                CurrentWaypoint = _waypoints[0].position;
                _currentWaypointIndex = 0;
            }
            else 
            {
                // Linear search for the waypoint nearest the current position. Strict less-than
                // keeps the earlier index on ties, and starting at 999999 means only a waypoint
                // nearer than that is picked.
                float dist, closestDist = 999999;
                for (int i = 0; i < _waypoints.Count; i++) 
                {
                    Transform waypoint = _waypoints[i];
                    dist = Vector3.Distance(transform.position, waypoint.position);
                    if (dist < closestDist) 
                    {
                        closestDist = dist;
                        CurrentWaypoint = _waypoints[i].position;
                        _currentWaypointIndex = i;
                    }
                }
            }
        }

        /// <summary>
        /// Called only through EvaluateState. Waypoint mode steps to the next index or wraps to 0
        /// when LoopPathing is on; otherwise it stays on the last waypoint without setting the
        /// finished flag. With no waypoints it switches to None, and the next evaluation in None
        /// marks the path finished.
        /// </summary>
        void SetNextWaypoint() 
        {
            if (MovementType == MovementState.Follow)
            {
                if (FollowObject != null)
                {
                    CurrentWaypoint = FollowObject.transform.position;
                }
                else
                {
                    //It needs a following object - default it to the closest waypoint
                    SetClosestWaypoint();
                    // A follower without a target continues on waypoints from the nearest one;
                    // with no waypoints, the following evaluation switches to None.
                    MovementType = MovementState.Waypoint;
                }
            }
            else if (MovementType == MovementState.Waypoint)
            {
                if (_waypoints == null || _waypoints.Count <= 0)
                {
                    MovementType = MovementState.None;
                }
                else if (_currentWaypointIndex < _waypoints.Count - 1)
                {
                    _currentWaypointIndex++;
                    CurrentWaypoint = _waypoints[_currentWaypointIndex].position;
                }
                else if (LoopPathing)
                {
                    _currentWaypointIndex = 0;
                    CurrentWaypoint = _waypoints[_currentWaypointIndex].position;
                }
            }
            else
            {
                //Dont do anything so we stay at our current waypoint. No movement necessary.
                _finishedPath = true;
            }
        }

        public override void DoUpdate(float deltaTime)
        {
            // Height is ignored, and the squared horizontal distance is compared with the squared
            // WaypointClosingDistance, e.g. a value of 1 means within 1 unit on x and z.
            Vector3 dist = CurrentWaypoint - transform.position;
            dist.y = 0;

            if (!_finishedPath)
            {
                // Waypoint and None modes re-evaluate only on arrival; follow mode re-evaluates
                // every update so the target tracks FollowObject.
                if (dist.sqrMagnitude < WaypointClosingDistance*WaypointClosingDistance || MovementType == MovementState.Follow ||
                    MovementType == MovementState.Spline)
                {
                    EvaluateState(deltaTime);
                }
            }

            NPC.Waypoint = CurrentWaypoint;
            
            if(!_finishedPath) 
            {
                // The motor runs only outside the closing distance, so movement stops once the
                // target is reached; dist was measured before EvaluateState, so it reflects the
                // previous target.
                if (dist.sqrMagnitude >= WaypointClosingDistance*WaypointClosingDistance && MovementType != MovementState.Spline)
                {
                    NPC.SetTargetSpeed(MovementSpeedNonSpline);
                    NPC.ApplyMotor(deltaTime);
                }
            }

            // With _waypoints empty, a finished path leaves the object in place.
            if (_finishedPath && _waypoints.Count > 0)
            {
                bool doDespawn = true;
                if (doDespawn)
                {

                    foreach (GameObject go in SplineTail)
                    {
                        Destroy(go);
                    }

                    Destroy(SplinePath);

                    Destroy(gameObject);
                }
            }
        }

        void OnDrawGizmos()
        {
            if (_waypoints != null && _waypoints.Count > 1 && MovementType == MovementState.Waypoint)
            {
                for (int i = 0; i < _waypoints.Count; i++)
                {
                    if (i == _waypoints.Count - 1)
                    {
                        continue;
                    }
                }
            }
        }
    }
}
