/*
 * Moves an NPC along an ordered list of waypoint transforms, steering it each frame through
 * DoUpdate and advancing to the next point once it comes within ClosingDistance. Arrival either
 * advances at once or starts a coroutine that pauses for WaitAtPoint first. The _currentWaypoint
 * and _goingForwards fields carry the route state between frames. At the route's end, flags choose
 * between destroying the NPC, killing it, teleporting it to the first point, reversing direction
 * or wrapping to the start. Start must run first so the element becomes the NPC's passive
 * controller and subscribes to target changes.
 */
using System;
using System.Collections;
using Newtonsoft.Json.Linq;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;
using Melbetix.Unity.Debug;
using Melbetix.Unity.Utility;
using UObject = UnityEngine.Object;
using Object = UnityEngine.Object;
using Melbetix.SuperLucky._Old.Checkpoint;

public class NPCPatrolElement : NPCControllerElement
{
    /// <summary>
    /// Arrival radius in world units; it is squared before comparing so DoUpdate needs no square
    /// root.
    /// </summary>
    public const float ClosingDistance = 0.5f;

    public float PatrolSpeed = 3;
    public Transform[] PatrolPoints;

    public float WaitAtPoint = 2f;

    public bool UsesYMovement;

    /// <summary>
    /// When several end-of-route flags are set, they are checked in the order silent death, death,
    /// teleport, with ReturnInsteadOfLoop checked independently afterwards.
    /// </summary>
    public bool TeleportInsteadOfLoop;
    public bool ReturnInsteadOfLoop;
    public bool DieOnRouteComplete;
    public bool SilentDeathOnRouteComplete;
    public bool LockPositionToPath;

    private bool _goingForwards = true;
    private int _currentWaypoint;
    private bool _waitingAtPoint;
    /// <summary>
    /// Holds the NPC's original WaitsAfterDamaging setting, which Start switches off while
    /// patrolling and OnTargetChange restores.
    /// </summary>
    private bool _waitsAfterDamage;

    [SerializeField]
    private bool _shouldTrackMovingTarget;

    private CompanionTargetVisualIndicator _targetIndicator;

    [SerializeField]
    private bool _shouldAdoptWaypointRotation = true;

    public void SetWaypoint(int index)
    {
        if (PatrolPoints.Length > 0)
        {
            // C# keeps the sign of the dividend, so index -1 with 4 points gives -1 here, and the
            // next step turns it into 3.
            _currentWaypoint = index % PatrolPoints.Length;

            if (_currentWaypoint < 0)
                _currentWaypoint += PatrolPoints.Length;
        }
        else
        {
            DebugMelbetix.LogError("Patrol exists without waypoints: " + gameObject.name);
        }
    }

    public override void DoUpdate(float deltaTime)
    {
        if (PatrolPoints.Length > 0)
        {
            Transform p = PatrolPoints[_currentWaypoint];

            if (p != null)
            {
                // Snaps the NPC onto the nearest point of the segment from the previous waypoint
                // to the current one, wrapping from waypoint 0 back to the last one.
                if (LockPositionToPath)
                {
                    int prev = _currentWaypoint - 1;
                    if (prev < 0)
                        prev = PatrolPoints.Length - 1;

                    // This is false only when there is a single waypoint, since there is then no
                    // segment.
                    if (prev != _currentWaypoint)
                    {
                        Transform prevPoint = PatrolPoints[prev];
                        if (prevPoint != null)
                        {
                            var nextPoint = MathUtility.GetNearestPoint(prevPoint.position, p.position, transform.position);

                            transform.position = nextPoint;
                        }

                    }
                }

                if (_shouldTrackMovingTarget)
                {
                    p.position = p.gameObject.transform.position;
                }
                NPC.Waypoint = p.position;
                Vector3 diff = NPC.Waypoint - transform.position;

                // Ignoring height lets ground NPCs count as arrived even when the waypoint sits
                // above or below them.
                if (!UsesYMovement)
                    diff.y = 0;

                // The _waitingAtPoint check keeps the NPC from starting another wait coroutine
                // every frame while it pauses inside the radius.
                if (diff.sqrMagnitude < (ClosingDistance * ClosingDistance)
                    && !_waitingAtPoint)
                {
                    OnMoveToPosComplete();
                }

                if (_shouldAdoptWaypointRotation)
                {
                    NPC.UpVector = p.up;
                }

                if (_targetIndicator != null)
                    _targetIndicator.PutCompanionTargetIndicator(p.position);

                // The motor keeps running during a wait, so the NPC keeps being driven toward the
                // point it has reached.
                NPC.SetTargetSpeed(PatrolSpeed);
                NPC.ApplyMotor(deltaTime);
            }
        }
        else
        {
            // With no waypoints, control falls back to the base passive behaviour.
            UpdatePassive(deltaTime);
        }
    }

    void Start()
    {
        // Takes over as passive controller and disables any previous one, so two patrol-style
        // controllers do not drive the NPC at once.
        if (NPC.PassiveController != this)
        {
            if (NPC.PassiveController != null)
            {
                NPC.PassiveController.enabled = false;
            }

            NPC.PassiveController = this;
        }

        _waitsAfterDamage = NPC.WaitsAfterDamaging;
        NPC.WaitsAfterDamaging = false;

        // The initial waypoint is set up here only when the route has at least two points.
        if (PatrolPoints != null
            && PatrolPoints.Length > 1)
        {
            Transform p = PatrolPoints[_currentWaypoint];
            NPC.Waypoint = p.position;
            NPC.UpVector = p.up;
        }

        Events.RegisterEventHandler<NPCTargetChangedEvent>(
            OnTargetChange);

        _targetIndicator = GetComponent<CompanionTargetVisualIndicator>();
    }

    void OnTargetChange(NPCTargetChangedEvent e)
    {
        // Damage waits apply only while the NPC has a target; with no target the patrol must not
        // pause after hitting something.
        if (NPC.Target != null)
        {
            NPC.WaitsAfterDamaging = _waitsAfterDamage;

            if (_targetIndicator != null)
                _targetIndicator.DestroyCompanionTargetIndicator();
        }
        else
        {
            NPC.WaitsAfterDamaging = false;
        }
    }


    void InternalMoveToNextPoint()
    {
        // Death, silent destruction and teleport clear this flag, so no OnBeginMovement event
        // follows them.
        bool sendEvent = true;
        if (_goingForwards)
        {
            _currentWaypoint++;

            if (_currentWaypoint >= PatrolPoints.Length)
            {
                if (SilentDeathOnRouteComplete)
                {
                    UObject.Destroy(NPC.gameObject);
                    sendEvent = false;
                }
                else if (DieOnRouteComplete)
                {
                    NPC.Die(DeathType.Kicked,
                        Melbetix.SuperLucky.Interactions.DamageType.Default);
                    sendEvent = false;
                }
                else if (TeleportInsteadOfLoop)
                {
                    _currentWaypoint = 0;
                    sendEvent = false;
                    Transform dest = PatrolPoints[_currentWaypoint];
                    if(NPC.ActiveMotor != null)
                    {
                        NPC.ActiveMotor.Position = dest.position;
                        NPC.ActiveMotor.Rotation = dest.rotation;
                    }
                    else
                    {
                        NPC.transform.position = dest.position;
                        NPC.transform.rotation = dest.rotation;
                    }
                }
 

                if (ReturnInsteadOfLoop)
                {
                    _goingForwards = false;
                    // Skips the final point on the way back. With 4 points the index becomes 4,
                    // turns into 2, and the NPC does not target 3 twice.
                    _currentWaypoint = PatrolPoints.Length - 2;

                }
                else
                {
                    _currentWaypoint = 0;
                }
            }
        }
        else
        {
            _currentWaypoint--;

            if (_currentWaypoint < 0)
            {
                if (SilentDeathOnRouteComplete)
                {
                    UObject.Destroy(NPC.gameObject);
                    sendEvent = false;
                }
                else if (DieOnRouteComplete)
                {
                    NPC.Die(
                        DeathType.Kicked,
                        DamageType.Default);
                    sendEvent = false;
                }

                if (ReturnInsteadOfLoop)
                {
                    _goingForwards = true;
                    // Mirrors the forward case: after reaching index 0 the next target is 1, not 0
                    // again.
                    _currentWaypoint = 1;
                }
                else
                {
                    _currentWaypoint = PatrolPoints.Length - 1;
                }
            }
        }

        // Keeps the index within the array after the branches above.
        _currentWaypoint = _currentWaypoint % PatrolPoints.Length;

        if (PatrolPoints[_currentWaypoint] != null)
        {
            NPC.Waypoint = PatrolPoints[_currentWaypoint].position;
        }

        if (sendEvent)
            Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnBeginMovement));
    }

    IEnumerator MoveToNextPoint()
    {
        // OnEndMovement is sent only when an actual pause happens; a zero wait goes straight to
        // the next point.
        if (WaitAtPoint > 0)
        {
            Events.SendEvent(new PlatformActionEvent(PlatformActionType.OnEndMovement));

            _waitingAtPoint = true;
            yield return new WaitForSeconds(WaitAtPoint);
            _waitingAtPoint = false;
        }
        InternalMoveToNextPoint();
    }

    private void OnEnable()
    {
        // Deactivating the object stops its coroutines and leaves _waitingAtPoint set, which would
        // keep DoUpdate from ever advancing, so the wait is restarted here.
        if (_waitingAtPoint)
            StartCoroutine(MoveToNextPoint());
    }

    void OnMoveToPosComplete()
    {
        if (WaitAtPoint > 0)
        {
            StartCoroutine(MoveToNextPoint());
        }
        else
        {
            InternalMoveToNextPoint();
        }
    }

    void OnDrawGizmos()
    {
        // Draws each waypoint's local axes and red lines between consecutive points; the last
        // point is not joined back to the first.
        if (PatrolPoints != null
            && PatrolPoints.Length > 1)
        {
            Gizmos.color = Color.red;

            for(int i = 0; i < PatrolPoints.Length; i++)
            {
                Transform p = PatrolPoints[i];

                if (p == null)
                    continue;

                Gizmos.color = Color.red;
                Gizmos.DrawRay(p.position, p.right);
                Gizmos.color = Color.green;
                Gizmos.DrawRay(p.position, p.up);
                Gizmos.color = Color.blue;
                Gizmos.DrawRay(p.position, p.forward);

                if (i < 1)
                    continue;

                Transform prev = PatrolPoints[i - 1];

                if (prev == null)
                    continue;

                Gizmos.color = Color.red;
                Gizmos.DrawLine(prev.position, p.position);



            }
        }
    }
}
