/*
 * Moves a companion NPC between following the player and going to a single waypoint, and turns its
 * motor each frame toward its movement direction, the anchor's facing, or an aim point. The
 * player's go-to and fire events, platform action events and the companion's join callback all
 * switch the shared NPC.Target: any non-null target counts as following, and null hands movement
 * to the patrol controller. Awake must run before events arrive, because it sets the first target
 * and subscribes to the join callback.
 */
using System.Collections;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.Unity.Debug;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Npc.Companion
{
    public class CompanionFollowPlayerElement : NPCModifier
    {
        public bool HasTouchedGround { get; private set; } = false;
        public float AggroRadius = 10f;
        public float LeashRadius = 20f;
        public float RotationSpeedOverride = -1f;
        /// <summary>
        /// Recomputed every frame in Update, then multiplied by 4 while facing an aim point.
        /// </summary>
        private float _lookRotationSpeed = 0f;
        public NPCPatrolElement PatrolController;
        public bool ShouldFaceAimTarget = false;
        public float TimeToFaceTargetWhenFiring = 0.25f;
        /// <summary>
        /// Game time until which the aim point keeps overriding rotation.
        /// </summary>
        private float _faceFireTargetTime = 0f;
        private Vector3 _fireTarget;
        private bool _forceRotateToTarget;
        private CompanionInteractTarget _interactTarget;
        private CompanionElement _companion;
        
        
        private void Awake()
        {
            _companion = GetComponent<CompanionElement>();
            NPC.Target = _companion.CompanionAnchor;
            _companion.OnJoinedPlayer += FollowPlayer;
        }

        
        private void Start()
        {
            // Keeps the leash at least one unit past the aggro radius. For example, aggro 10 with
            // leash 5 becomes leash 11.
            if (LeashRadius < AggroRadius + 1f)
            {
                LeashRadius = AggroRadius + 1f;
            }
            // Go-to is only registered when a patrol controller exists, since GoTo writes its
            // waypoints.
            if ( PatrolController != null )
                PlayerController.Instance.Events.RegisterEventHandler<PlayerCompanionGoToEvent>(OnGoToEvent);
            PlayerController.Instance.Events.RegisterEventHandler<PlayerCompanionFireEvent>(OnFireEvent);
            Events.RegisterEventHandler<PlatformActionEvent>(OnPlatformActionEvent);
        }

        private void OnGoToEvent(PlayerCompanionGoToEvent e)
        {
            GoTo(e.GoTo);
        }

        private void OnFireEvent(PlayerCompanionFireEvent e)
        {
            if (ShouldFaceAimTarget)
            {
                TurnFollowerToFaceTarget(e.PlayerAimTarget);
            }
        }

        private void OnPlatformActionEvent(PlatformActionEvent e)
        {
            // Platform events only matter while heading to a go-to point. After FollowPlayer runs,
            // _interactTarget is null, so the second check cannot fire in the same call.
            if (IsFollowingPlayer())
            {
                return;
            }

            if (e.ActionType == PlatformActionType.OnBeginMovement)
            {
                FollowPlayer();
            }
            if (e.ActionType == PlatformActionType.OnEndMovement && _interactTarget != null)
            {
                _interactTarget.Interact();
            }
        }

        private void TurnFollowerToFaceTarget(Vector3 faceTarget)
        {
            _fireTarget = faceTarget;
            // For example, at time 10 with the default 0.25, the aim point is faced until 10.25.
            _faceFireTargetTime = Time.time + TimeToFaceTargetWhenFiring;
            _forceRotateToTarget = true;
        }

        public IEnumerator PauseThenReturn(float pauseTime)
        {
            float t = Time.time;
            // Pointing the target at itself still counts as following, so Update keeps rotating
            // during the pause.
            NPC.Target = gameObject;
            
       
            while (Time.time < t + pauseTime)
            {
                // Re-arms facing toward the anchor every frame until pauseTime has passed.
                TurnFollowerToFaceTarget(_companion.CompanionAnchor.transform.position);
                yield return null;
            }
            
            NPC.Target = null;
            FollowPlayer();

        }


        private void OnCollisionEnter()
        {
            // Any collision sets this, and it is never reset here.
            HasTouchedGround = true;
        }

        private void GoTo(Transform transform)
        {
            NPC.Target = null;
            // Replaces the whole patrol route with a one-point route, and clearing NPC.Target
            // stops following. _interactTarget is null if the destination has no
            // CompanionInteractTarget.
            PatrolController.PatrolPoints = new Transform[1];
            PatrolController.PatrolPoints[0] = transform;
            PatrolController.SetWaypoint(0);
            _interactTarget = transform.GetComponent<CompanionInteractTarget>();
        }

        private void FollowPlayer()
        {
            _interactTarget = null;
            NPC.Target = _companion.CompanionAnchor;
        }

        private bool IsFollowingPlayer()
        {
            return NPC.Target != null;
        }
        private void Update()
        {
            if (NPC == null)
            {
                DebugMelbetix.LogError("NPCTargetPlayerElement:  Missing NPCElement on " + gameObject.name);
                Destroy(this);
                return;
            }

            if (NPC.ShouldSimulate && NPC.ActiveMotor != null)
            {
                if (ShouldFaceAimTarget && _companion.ReticleState != null && _companion.ReticleState.IsReticleActive)
                {
                    TurnFollowerToFaceTarget(_companion.ReticleState.ReticleWorldPosition);
                }
                if (IsFollowingPlayer())
                {
                    // A negative override, as with the default -1, falls back to the shared
                    // NPCTargetPlayerElement speed.
                    _lookRotationSpeed = RotationSpeedOverride >= 0f ? RotationSpeedOverride : NPCTargetPlayerElement.LookRotationSpeed;
                    Vector3 enemyPosition = NPC.ActiveMotor.GetComponent<Rigidbody>().position;
                    Vector3 dir = new Vector3(NPC.Target.transform.position.x - enemyPosition.x, 0f,
                        NPC.Target.transform.position.z - enemyPosition.z);

                    // Compares squared horizontal distance, so anything beyond 2 units counts as
                    // moving. For example, dx=1.5 and dz=1.5 give 4.5.
                    bool isMoving = dir.sqrMagnitude > 4.0f;
                    
                    Quaternion rot = NPC.ActiveMotor.Rotation;

                    // Aim facing wins over movement. The force flag lasts one frame, and after
                    // that only the time window keeps it.
                    if (_forceRotateToTarget || Time.time <= _faceFireTargetTime)
                    {
                        // This direction uses this transform rather than the rigidbody and keeps
                        // its vertical part.
                        rot = Quaternion.LookRotation((_fireTarget - transform.position).normalized);
                        _lookRotationSpeed *= 4;
                        _forceRotateToTarget = false;
                    }
                    else if (isMoving)
                    {
                        rot = Quaternion.LookRotation(dir.normalized);
                        _forceRotateToTarget = false;
                    }
                    else
                    {
                        // When idle near the anchor, the companion matches the anchor's facing.
                        rot = Quaternion.LookRotation(NPC.Target.transform.forward);
                    }
                    

                    // Turns at most _lookRotationSpeed × deltaTime degrees this frame.
                    NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, rot,
                        _lookRotationSpeed * Time.deltaTime);
                }
            }
        }
        
        private void OnDrawGizmos()
        {
            Gizmos.color = Color.red;
            HelperFunctions.DrawGizmoWireCircle(transform.position, AggroRadius);
        }

    }
}
