/*
 * Drives a shooting enemy that stands still while it has a target. DoUpdate turns it toward the
 * target within a clamp and counts down a shot timer. When the timer has run out and the target is
 * inside the aggro radius, it resets the timer and starts FireSingleSequence. That coroutine plays
 * the taunt and then the attack animation, whose AttackEvent, AttackRightEvent or AttackLeftEvent
 * calls FireSingle; with no visual, it calls FireSingle itself. FireSingle spawns the projectile
 * on either a ballistic arc or a straight line, and a target change resets the timer to
 * InitialShootDelay.
 */
using System.Collections;
using Melbetix;
using Melbetix.Events;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.Gameplay.Npc;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Physics;
using UnityEngine;

/// <summary>
/// Requires some NPCVisualElement States:
/// - TargetState: animation that should occur when a target is detected
/// - AlertState: animation delay that should occur immediatley prior to launching an attack
/// - AttackState: when shoot animation should occur
/// </summary>
public class NPCShooterController : NPCControllerElement
{
    public GameObject Projectile;
    public Transform LaunchAnchor;
    public bool BurstFire;
    public bool ArcToTarget;
    public float AimArcOffset;
    public float InitialShootDelay = 0.25f;
    public float ShootDelay = 1.0f;
    public float BurstShootDelay = 0.1f;
    /// <summary>
    /// Shots per burst. Start primes the counter with BurstCount - 1, and DoUpdate refills it to
    /// BurstCount whenever it uses the long ShootDelay.
    /// </summary>
    public int BurstCount = 3;
    public float ShootWarningDuration = 0.65f;
    public float WaitDurationAfterShooting = 0.5f;
    public float LaunchSpeed = 10.0f;
    public float MaximumLaunchSpeed = 100.0f;
    public float RotationSpeed = 180.0f;
    public bool UseHighArc = true;
    public float MaxLaunchAngle = 90.0f;
    /// <summary>
    /// This is in degrees and has two uses: IsTargetWithinAimArc uses it to decide whether to aim
    /// straight at the target, and DoUpdate uses it to limit how far a frame's rotation may move
    /// from the current facing.
    /// </summary>
    public float AimArcRadius = 45.0f;
    public float TargetYOffset = 1.0f;

    private float _maxYChange = 1.0f;
    private float _angleFactor = 1.0f;
    private float _shootDelayRemaining;
    private Quaternion _initialRotation;
    private NPCTargetPlayerElement _targetPlayer;
    private int _shotsInBurstRemaining;

    public bool HasGivenProjectileReward { get; private set; }

    private Animator _myAnimator;

    public void SetHasGivenProjectileReward() {
        HasGivenProjectileReward = true;
    }

    #region Audio animation events

    /// <summary>
    /// The stun checks before and after the warning wait let a stun cancel the shot even after the
    /// taunt has played.
    /// </summary>
    private IEnumerator FireSingleSequence() {
        if(NPC.IsStunned)
            yield break;
        NPCVisualElement visual = NPC.Visual;
        if(visual != null) {
            visual.TriggerTaunt();
        }
        if(!BurstFire) {
            yield return new WaitForSeconds(ShootWarningDuration);
        }
        if(NPC.IsStunned)
            yield break;
        if(visual != null) {
            visual.TriggerAttack();
        } else {
            FireSingle(Vector3.forward);
        }
        // In burst mode the NPC waits after a shot only while shots remain in the burst, but in
        // single-shot mode it always waits.
        if(!BurstFire || _shotsInBurstRemaining > 0) {
            NPC.WaitFor(WaitDurationAfterShooting, true);
        }
    }

    public void AttackEvent() {
        FireSingle(transform.forward);
    }

    public void AttackRightEvent() {
        FireSingle(transform.right);
    }

    public void AttackLeftEvent() {
        FireSingle(-1 * transform.right);
    }

    #endregion

    #region Firing control routine

    /// <summary>
    /// When there is a target, launchDirection is used only if the computed target direction has
    /// zero length, so the left and right attack events fire at the player too; with ArcToTarget
    /// the arc velocity replaces it entirely.
    /// </summary>
    private void FireSingle(Vector3 launchDirection) {
        if(Projectile == null) {
            return;
        }

        //Read from animation events
        GameObject newProjectile = GameObject.Instantiate<GameObject>(Projectile, LaunchAnchor.position, LaunchAnchor.rotation);
        Rigidbody body = newProjectile.GetComponent<Rigidbody>();
        // A projectile without a Rigidbody stays where it spawned, with no velocity and no throw
        // event.
        if(body == null) {
            return;
        }

        NPCExplodeOnContact explode = newProjectile.GetComponent<NPCExplodeOnContact>();
        if(explode != null) {
            explode.SetShooterSource(this);
        }

        Vector3 direction = launchDirection;
        bool propagateVelocity = true;

        if(BurstFire) {
            _shotsInBurstRemaining -= 1;
        }
        if(NPC.Target != null) {
            Vector3 target = NPC.Target.transform.position;
            PlayerController pc = NPC.Target.GetComponent<PlayerController>();
            if(pc != null) {
                // Aims at the player's last ground height, so a jump does not pull the aim upward,
                // and TargetYOffset then raises the aim point: ground at y 2 with offset 1 aims at
                // y 3.
                target.y = pc.LastGroundContactPosition.y;
            }
            target += Vector3.up * TargetYOffset;

            if(ArcToTarget) {
                //Arc to target
                propagateVelocity = false;
                Vector3 velocity = Ballistics.CalculateLaunchVelocity(
                    body.position, target, -Physics.gravity.y, LaunchSpeed, MaximumLaunchSpeed, UseHighArc
                );
                body.velocity = velocity;

                StaticCoroutine.Do(() => body.transform.SendEvent(new ThrowInteractionEvent(this, velocity)), 0.01f);
            } else {
                //Just rotate so that the "given" direction corresponds to pointing at the player
                Vector3 navigationWaypoint = newProjectile.transform.position;
                Vector3 targetDirection = target - navigationWaypoint;
                // Outside the aim arc, the horizontal part is replaced by the NPC's own forward
                // and only the height difference is kept. For example, forward (0,0,1) with a
                // target 3 units higher gives (0,3,1), which is then normalized, so the shot goes
                // forward and steeply upward.
                if(!IsTargetWithinAimArc()) {
                    targetDirection.x = transform.forward.x;
                    targetDirection.z = transform.forward.z;
                }

                float magnitude = targetDirection.magnitude;
                if(magnitude > 0) {
                    targetDirection /= magnitude;
                    direction = targetDirection;
                }
            }
        }

        if(propagateVelocity) {
            Vector3 velocity = direction.normalized * LaunchSpeed;
            body.velocity = velocity;

            // The throw event is sent 0.01 seconds later through StaticCoroutine rather than at
            // once.
            StaticCoroutine.Do(() => body.transform.SendEvent(new ThrowInteractionEvent(this, velocity)), 0.01f);
        }
    }

    private bool IsTargetWithinAimArc() {
        if(NPC.Target == null) {
            return false;
        }

        Vector3 delta = NPC.Target.transform.position + Vector3.up - transform.position;
        delta.y = 0.0f;
        Quaternion targetRotation = Quaternion.LookRotation(delta);

        return Quaternion.Angle(transform.rotation, targetRotation) < AimArcRadius;
    }

    #endregion

    #region NPC event handling

    private void OnTargetChanged(NPCTargetChangedEvent e) {
        _shootDelayRemaining = InitialShootDelay;
    }

    #endregion

    #region NPCControllerElement implementation

    public override void DoUpdate(float deltaTime) {
        if(NPC.Target != null) {
            if(NPC.IsStunned)
                return;
            NPC.Waypoint = NPC.Target.transform.position;
            NPC.SetTargetSpeed(0); //Stand still while the target is in range
            NPC.ApplyMotor(deltaTime); //Apply here, since we're not running Pursue

            //Use a hold-open default rotation that sweeps out at 45 degrees
            Vector3 delta = NPC.Waypoint - transform.position;
            delta.y = 0;
            // The inner RotateTowards turns the motor toward the target by at most RotationSpeed *
            // Time.deltaTime degrees (180 at 60 fps is 3 degrees). The outer one keeps the result
            // within AimArcRadius degrees of the current transform rotation.
            NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(
                transform.rotation,
                Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, Quaternion.LookRotation(delta), RotationSpeed * Time.deltaTime),
                AimArcRadius
            );

            // Once the timer is at or below zero, a target outside the horizontal aggro radius
            // only resets the visual each frame and the timer stays expired, so the shot fires on
            // the first frame the target comes within range.
            if(_shootDelayRemaining > 0) {
                _shootDelayRemaining -= Time.deltaTime;
            } else if(delta.sqrMagnitude <= (_targetPlayer.AggroRadius * _targetPlayer.AggroRadius)) {
                // Within a distance of us and pausing shoot
                if(!BurstFire) {
                    _shootDelayRemaining = ShootDelay + 0.0f; //Put back into timer so the animation has time to run through
                } else {
                    // Take BurstCount 3 with one FireSingle per sequence: after the refill to 3
                    // the shot drops the counter to 2, the next two shots use BurstShootDelay (2
                    // to 1, 1 to 0), and at 0 the long ShootDelay follows, giving groups of three
                    // close shots.
                    if(_shotsInBurstRemaining > 0) {
                        _shootDelayRemaining = BurstShootDelay + 0.0f; //Put back into timer so the animation has time to run through
                    } else {
                        _shootDelayRemaining = ShootDelay + 0.0f; //Put back into timer so the animation has time to run through
                        _shotsInBurstRemaining = BurstCount;
                    }
                }
                StartCoroutine(FireSingleSequence());
            } else {
                //Don't trigger target visual state or file attack triggers
                if(NPC.Visual != null) NPC.Visual.TriggerReset();
            }
        } else {
            //Reset all state triggers
            if(NPC.Visual != null) NPC.Visual.TriggerReset();
            UpdatePassive(deltaTime);
        }
    }

    #endregion

    #region MonoBehaviour callbacks

    private void Start() {
        _initialRotation = transform.rotation * Quaternion.AngleAxis(AimArcOffset, Vector3.up);
        Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChanged);
        // Stores the tangent of MaxLaunchAngle after converting degrees to radians; for example,
        // 45 degrees gives 1.
        _angleFactor = Mathf.Tan(Mathf.PI / 180f * MaxLaunchAngle);

        _targetPlayer = GetComponent<NPCTargetPlayerElement>();

        if(BurstFire) {
            _shotsInBurstRemaining = BurstCount - 1;
            if(_myAnimator != null) {
                _myAnimator.SetFloat("BurstSpeed", 5.0f);
            }
        }
    }

    #endregion
}
