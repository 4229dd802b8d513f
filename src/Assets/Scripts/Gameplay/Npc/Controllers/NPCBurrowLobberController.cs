/*
 * Drives a burrowing NPC through a repeating cycle: it stands above ground and turns toward its
 * target, attacks once it has line of sight, burrows, hides underground, then reappears at a new
 * spot near the target. DoUpdate dispatches on CurrentState to one update method per step, and
 * each step advances by comparing Time.time with _nextAction. Every state change runs
 * OnStateChanged, which clears the per-step flags, re-arms _nextAction and toggles the collider,
 * the renderers and the dirt mound. Update can force the Burrowing step while the NPC is stunned,
 * and event handlers for NPC state and target changes adjust the cycle from outside.
 */
using UnityEngine;

using System.Collections.Generic;

public class NPCBurrowLobberController : NPCControllerElement
{
    public enum State
    {
        AboveGround,
        Unburrowing,
        Burrowing,
        Burrowed
    }

    /// <summary>
    /// The setter ignores assignments of the same value, so OnStateChanged runs only on a real
    /// change, and PreviousState is recorded before the switch. The backing field starts at
    /// AboveGround and Start sets no state, so the first above-ground step runs without
    /// OnStateChanged, with _nextAction still zero.
    /// </summary>
    public State CurrentState
    {
        get
        {
            return _currentState;
        }
        set
        {
            if (_currentState != value)
            {
                PreviousState = _currentState;
                _currentState = value;

                OnStateChanged();
            }
        }
    }

    public State PreviousState { get; private set; }

    public string BurrowAnimTrigger = "BurrowNoDive";

    public string UnburrowAnimTrigger = "UnburrowNoTarget";

    public float UnburrowDuration = 1f;

    public float AlertDurationWhileUnburrowing = 0.5f;

    public float ProjectileLaunchDelay = 0.25f;

    public float BurrowBeginDelayAfterProjectileLaunch = 0.5f;

    public float BurrowFinishDelay = 1.65f;

    public float BurrowDuration = 2f;

    public float BurrowFinishDuration = 0.35f;

    public float RotationSpeed = 720f;

    public GameObject MoundPrefab;

    public float MinSpawnDistanceFromPlayer = 8f;

    public float MaxSpawnDistanceFromTarget = 16f;

    public float SpawnArcRadius = 45f;

    public float SpawnArcRadiusGrowthOnFailure = 1f;

    public float MaximumSpawnArcRadius = 80f;

    public float TraceHeight = 6f;

    public float TraceDistance = 10f;

    public int EdgeTraces = 6;

    public const float EdgeTraceHeight = 1f;

    public const float EdgeTraceDistance = 2f;

    public float MinimumSurfaceNormal = 0.707f;

    public float MaximumWaitDurationWhenTargetIsHidden = 3f;

    public GameObject Projectile;

    public Collider BodyCollider;

    public Transform ProjectileLaunchAnchor;

    public float MinimumLaunchSpeed = 20f;

    public Vector3 RayToTargetTraceOffset = Vector3.up;

    public float MinimumSurfaceRadius = 1f;

    /// <summary>
    /// Half-width in degrees of the arc around the target that is searched for a respawn point. It
    /// widens after each failed search and is reset to SpawnArcRadius on every state change.
    /// </summary>
    private float _currentSpawnArcRadius;

    private float _lastStateChange;

    /// <summary>
    /// Time.time after which the current step may advance. Each state sets it on entry, and the
    /// step methods push it forward between sub-steps.
    /// </summary>
    private float _nextAction;

    private bool _launchedProjectile;

    private bool _beganBurrowAnim;

    private bool _readyToBeAboveGround;

    /// <summary>
    /// Set when the line-of-sight check first fails. _failTime is the moment the NPC gives up
    /// waiting and burrows without attacking.
    /// </summary>
    private bool _failedToSeeTarget;

    private float _failTime;

    private List<Renderer> _renderers = new List<Renderer>();

    private State _currentState;

    private GameObject _currentMound;

    /// <summary>
    /// Returns true only while the animator's base layer is in a state tagged "Transitioning". A
    /// missing visual or animator counts as not transitioning, so it never holds burrowing back.
    /// </summary>
    private bool CheckIfIsTransitioning()
    {
        if (NPC.Visual == null)
        {
            return false;
        }

        Animator animator = NPC.Visual.Animator;

        if (animator == null)
        {
            return false;
        }

        if (animator.GetCurrentAnimatorStateInfo(0).IsTag("Transitioning"))
        {
            return true;
        }

        return false;
    }

    private void SetRenderState(bool state)
    {
        for (int i = 0; i < _renderers.Count; i++)
        {
            Renderer renderer = _renderers[i];

            if (renderer != null)
            {
                renderer.enabled = state;
            }
        }
    }

    /// <summary>
    /// Reads NPC.State rather than the event. Death clears the mound.
    /// </summary>
    private void OnNPCStateChanged(NPCStateChangedEvent e)
    {
        if (NPC.State == NPCState.Dead)
        {
            ClearMound();
        }
    }

    public void CreateMound()
    {
        ClearMound();

        if (MoundPrefab != null)
        {
            _currentMound = Instantiate(MoundPrefab, transform.position, Quaternion.identity);
        }
    }

    /// <summary>
    /// Does not destroy the mound directly. It ensures and enables a SelfDestruct component on it
    /// and drops the reference, so repeated calls do nothing until a new mound is made.
    /// </summary>
    public void ClearMound()
    {
        if (_currentMound != null)
        {
            HelperFunctions.EnsureComponent<SelfDestruct>(_currentMound).enabled = true;
            _currentMound = null;
        }
    }

    /// <summary>
    /// Aims at the target's position at the moment of the call. If no anchor is assigned, the NPC's
    /// own transform is stored as the anchor and used from then on.
    /// </summary>
    private void LaunchProjectile()
    {
        if (NPC.Target == null)
        {
            return;
        }

        if (ProjectileLaunchAnchor == null)
        {
            ProjectileLaunchAnchor = transform;
        }

        GameObject projectile = Instantiate(Projectile, ProjectileLaunchAnchor.position, ProjectileLaunchAnchor.rotation);
        HelperFunctions.LaunchAt(projectile.transform, NPC.Target.transform.position, true, MinimumLaunchSpeed);
    }

    private void OnAttack()
    {
        LaunchProjectile();
    }

    /// <summary>
    /// Renderers are gathered only once, so renderers added under this object later are not toggled
    /// by SetRenderState. A mound is placed at the starting spot.
    /// </summary>
    private void Start()
    {
        _renderers.AddRange(GetComponentsInChildren<Renderer>());

        CreateMound();

        Events.RegisterEventHandler<NPCStateChangedEvent>(OnNPCStateChanged);
        Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChanged);
    }

    private void OnStateChanged()
    {
        // Clears the per-step flags so each state starts fresh. A leftover _launchedProjectile
        // would make the next AboveGround step burrow without attacking.
        _launchedProjectile = false;
        _beganBurrowAnim = false;
        _readyToBeAboveGround = false;
        _failedToSeeTarget = false;

        _currentSpawnArcRadius = SpawnArcRadius;

        _lastStateChange = Time.time;

        // Make sure we don't fall through the floor when we instantiate above it
        Rigidbody body = NPC.GetComponent<Rigidbody>();
        if (body != null)
        {
            body.constraints = RigidbodyConstraints.FreezeAll;
        }

        // Turn off the collider
        if (BodyCollider != null)
        {
            // The collider and renderers are off only while Burrowed, so the NPC can be neither
            // hit nor seen underground.
            BodyCollider.enabled = CurrentState != State.Burrowed;
        }

        // Turn off the renderers
        SetRenderState(CurrentState != State.Burrowed);

        // With default values: AboveGround waits 0.25 s before the sight check, Unburrowing waits
        // 1 s plus 0.5 s of alert when there is a target, Burrowing waits 1.65 s before the burrow
        // animation, and Burrowed waits 2 s before the first respawn search.
        switch (CurrentState)
        {
            case State.AboveGround:
                _nextAction = Time.time + ProjectileLaunchDelay;
                break;

            case State.Unburrowing:
                _nextAction = Time.time + UnburrowDuration;

                CreateMound();
                break;

            case State.Burrowing:
                _nextAction = Time.time + BurrowFinishDelay;
                break;

            case State.Burrowed:
                _nextAction = Time.time + BurrowDuration;

                ClearMound();
                break;
        }
    }

    /// <summary>
    /// When a target appears while the NPC is above ground and has not attacked yet, the launch
    /// delay restarts from now. This gives the NPC the full ProjectileLaunchDelay to turn before
    /// the sight check.
    /// </summary>
    private void OnTargetChanged(NPCTargetChangedEvent e)
    {
        if (e.NPC.Target != null)
        {
            if (CurrentState == State.AboveGround)
            {
                if (!_launchedProjectile)
                {
                    _nextAction = Time.time + ProjectileLaunchDelay;
                }
            }
        }
    }

    /// <summary>
    /// With no target this does nothing, so the NPC stays above ground until one appears.
    /// </summary>
    private void UpdateAboveGround(float deltaTime)
    {
        if (NPC.Target != null)
        {
            if (_launchedProjectile)
            {
                if (Time.time > _nextAction)
                {
                    CurrentState = State.Burrowing;
                }
            }
            else
            {
                // Rotate toward target
                Vector3 playerDirection = NPC.Target.transform.position - NPC.transform.position;

                if (NPC.LookRotationIsHorizontal)
                {
                    playerDirection.y = 0;
                }

                NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, Quaternion.LookRotation(playerDirection), (RotationSpeed * Time.deltaTime));

                // When we reach our destination launch a projectile, then burrow
                if (Time.time > _nextAction)
                {
                    // The ray is cast from the target toward this NPC, with both ends raised by
                    // RayToTargetTraceOffset. Hitting this NPC's own transform means nothing
                    // blocks the path, and hitting nothing at all is treated the same way.
                    Vector3 from = NPC.Target.transform.position + RayToTargetTraceOffset;
                    Vector3 to = transform.position + RayToTargetTraceOffset;

                    Vector3 dir = to - from;
                    float dist = dir.magnitude;

                    RaycastHit hit;

                    if (Physics.Raycast(from, dir, out hit, dist, Physics.AllLayers))
                    {
                        if (hit.transform == transform)
                        {
                            _launchedProjectile = true;
                            _nextAction = Time.time + BurrowBeginDelayAfterProjectileLaunch;

                            // Only the attack animation is triggered here; this method spawns no
                            // projectile.
                            NPC.Visual.TriggerAttack();
                        }
                        else
                        {
                            // When something else is hit, the first failure starts a
                            // MaximumWaitDurationWhenTargetIsHidden timer and each later frame
                            // retries. Once the timer expires, _launchedProjectile is set without
                            // an attack, and because _nextAction has already passed, the next
                            // frame switches to Burrowing.
                            if (_failedToSeeTarget)
                            {
                                if (Time.time > _failTime)
                                {
                                    _launchedProjectile = true;
                                }
                            }
                            else
                            {
                                _failedToSeeTarget = true;
                                _failTime = Time.time + MaximumWaitDurationWhenTargetIsHidden;
                            }
                        }
                    }
                    else
                    {
                        _launchedProjectile = true;
                        _nextAction = Time.time + BurrowBeginDelayAfterProjectileLaunch;

                        NPC.Visual.TriggerAttack();
                    }
                }
            }
        }
    }

    /// <summary>
    /// A spot passes when the surface normal's y is at least MinimumSurfaceNormal (0.707 is about a
    /// 45 degree slope), the collider is a MeshCollider, and there is no rigidbody, or a kinematic
    /// one without an LT.Platform component. With checkRadius set, points on a ring of
    /// MinimumSurfaceRadius around the hit are traced downward and must pass the same tests. The
    /// recursive call passes false, so the check goes only one level deep.
    /// </summary>
    private bool ValidateHitForLanding(RaycastHit hit, bool checkRadius = true)
    {
        if (hit.normal.y < MinimumSurfaceNormal)
        {
            return false;
        }

        if (!(hit.collider is MeshCollider))
        {
            return false;
        }

        if (hit.rigidbody != null)
        {
            if (hit.rigidbody.isKinematic)
            {
                if (hit.rigidbody.GetComponent<LT.Platform>() != null)
                {
                    return false;
                }
            }
            else
            {
                return false;
            }
        }

        if (checkRadius)
        {
            for (int i = 0; i < EdgeTraces; i++)
            {
                // With 6 traces the angles are 0, 72, 144, 216, 288 and 360 degrees.
                float angle = (float)i / (EdgeTraces - 1);
                angle *= 360f;

                Vector3 fwd = Quaternion.AngleAxis(angle, Vector3.up) * Vector3.forward;
                Vector3 worldPos = hit.point + fwd * MinimumSurfaceRadius;

                RaycastHit r;

                // The ray starts EdgeTraceHeight above the ring point and reaches
                // EdgeTraceDistance down, so ground must lie within 1 unit above or below the ring
                // point. A miss rejects the spot. The NPC's own layer is excluded from the trace.
                if (Physics.Raycast(worldPos + (Vector3.up * EdgeTraceHeight), Vector3.down, out r, EdgeTraceDistance, ~(1 << gameObject.layer)))
                {
                    if (!ValidateHitForLanding(r, false))
                    {
                        return false;
                    }
                }
                else
                {
                    return false;
                }
            }
        }

        return true;
    }

    /// <summary>
    /// Picks a random point between MinSpawnDistanceFromPlayer and MaxSpawnDistanceFromTarget from
    /// the target, along world forward rotated up to ±_currentSpawnArcRadius degrees about world
    /// up, and traces down from TraceHeight above it. A valid hit moves the NPC there, through the
    /// motor if one exists. With no target it returns true without moving. Each failure widens the
    /// arc by SpawnArcRadiusGrowthOnFailure; with default values, 35 failures take it from 45 to
    /// the 80 cap.
    /// </summary>
    private bool MoveToNewSpawnLocation()
    {
        if (NPC.Target != null)
        {
            Quaternion rotation = Quaternion.AngleAxis(Random.Range(-_currentSpawnArcRadius, _currentSpawnArcRadius), Vector3.up);
            float spawnDist = Random.Range(MinSpawnDistanceFromPlayer, MaxSpawnDistanceFromTarget);

            Vector3 searchPos = NPC.Target.transform.position + (rotation * Vector3.forward * spawnDist);

            RaycastHit hit;

            if (Physics.Raycast(searchPos + Vector3.up * TraceHeight, Vector3.down, out hit, TraceDistance, ~(1 << gameObject.layer)))
            {
                if (ValidateHitForLanding(hit))
                {
                    if (NPC.ActiveMotor != null)
                    {
                        NPC.ActiveMotor.Position = hit.point;
                    }
                    else
                    {
                        transform.position = hit.point;
                    }

                    return true;
                }
            }
        }
        else
        {
            return true;
        }

        _currentSpawnArcRadius = Mathf.Min(_currentSpawnArcRadius + SpawnArcRadiusGrowthOnFailure, MaximumSpawnArcRadius);

        return false;
    }

    /// <summary>
    /// Has two sub-steps. After UnburrowDuration it marks itself ready and, if there is a target,
    /// plays the alert and waits AlertDurationWhileUnburrowing. Without a target _nextAction stays
    /// in the past, so the next frame goes straight to AboveGround.
    /// </summary>
    private void UpdateUnburrowing(float deltaTime)
    {
        if (Time.time > _nextAction)
        {
            if (_readyToBeAboveGround)
            {
                CurrentState = State.AboveGround;
            }
            else
            {
                _readyToBeAboveGround = true;

                if (NPC.Target != null)
                {
                    _nextAction = Time.time + AlertDurationWhileUnburrowing;

                    NPC.Visual.TriggerAlert();
                }
            }
        }
    }

    /// <summary>
    /// After BurrowFinishDelay it fires BurrowAnimTrigger and waits BurrowFinishDuration. After
    /// that it also waits until the animator has left any "Transitioning" state before going
    /// underground.
    /// </summary>
    private void UpdateBurrowing(float deltaTime)
    {
        if (Time.time > _nextAction)
        {
            if (_beganBurrowAnim)
            {
                if (!CheckIfIsTransitioning())
                {
                    CurrentState = State.Burrowed;
                }
            }
            else
            {
                _beganBurrowAnim = true;

                _nextAction = Time.time + BurrowFinishDuration;

                NPC.Visual.TriggerAnim(BurrowAnimTrigger);
            }
        }
    }

    /// <summary>
    /// Once BurrowDuration has passed, the spawn search is retried every frame. The unburrow
    /// trigger fires only after a spot is found.
    /// </summary>
    private void UpdateBurrowed(float deltaTime)
    {
        if (Time.time > _nextAction)
        {
            if (MoveToNewSpawnLocation())
            {
                CurrentState = State.Unburrowing;

                NPC.Visual.TriggerAnim(UnburrowAnimTrigger);
            }
        }
    }

    /// <summary>
    /// While the NPC is stunned, every frame forces Burrowing and rewinds its sub-step. This
    /// overrides the BurrowFinishDelay set on entry, so UpdateBurrowing triggers the burrow
    /// animation without that wait.
    /// </summary>
    private void Update()
    {
        if (NPC.State == NPCState.Stunned)
        {
            CurrentState = State.Burrowing;

            _beganBurrowAnim = false;
            _nextAction = Time.time;
        }
    }

    public override void DoUpdate(float deltaTime)
    {
        switch (CurrentState)
        {
            case State.AboveGround:
                UpdateAboveGround(deltaTime);
                break;

            case State.Unburrowing:
                UpdateUnburrowing(deltaTime);
                break;

            case State.Burrowing:
                UpdateBurrowing(deltaTime);
                break;

            case State.Burrowed:
                UpdateBurrowed(deltaTime);
                break;
        }
    }
}
