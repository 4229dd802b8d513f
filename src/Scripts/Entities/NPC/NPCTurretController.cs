/*
 * Runs a turret NPC as a timed attack cycle driven by DoUpdate. In the lock phase it turns toward
 * the target and counts down LockDuration. When that phase ends it fixes an aim rotation, then
 * counts down ShootDuration. After that it restarts the lock timer, calls Fire and pauses for
 * PauseAfterShoot. Fire plays the attack animation, snapshots the target and schedules FireSingle
 * after LaunchDelay. FireSingle spawns the projectile along the aim rotation, either lobbed at the
 * target or given a straight velocity. With no target or no anchor, control passes to
 * UpdatePassive.
 */
using UnityEngine;

public class NPCTurretController : NPCControllerElement
{
    public const float ProjectileTorque = 24.0f;

    public GameObject ProjectilePrefab;
    public Transform LaunchAnchor;
    public bool LaunchAngleIsHorizontal;
    public float LaunchSpeed = 8.0f;

    public float LockDuration = 2.0f;
    public float ShootDuration = 0.5f;
    public float PauseAfterShoot = 1.0f;
    public float RotationSpeed = 180.0f;
    public float LaunchDelay = 0.15f;

    public bool ProjectileIsLobbed = true;
    public bool AllowRotation = true;

    public bool CanAttackWhileProjectileExists = true;

    /// <summary>
    /// Starts at LockDuration, so the first shot comes only after a full lock phase.
    /// </summary>
    float _lockTimeRemaining;
    float _shootTimeRemaining;
    GameObject _lastProjectile;
    Quaternion _targetRotation;

    /// <summary>
    /// Captured when Fire is called so the delayed shot aims at that target. FireSingle falls back
    /// to the current target if this has become null by then.
    /// </summary>
    GameObject _launchTarget;
    
    void FireSingle()
    {
        if (NPC.ShouldSimulate && LaunchAnchor != null && ProjectilePrefab != null)
        {
            if (_launchTarget == null)
            {
                _launchTarget = NPC.Target;
            }

            var position = LaunchAnchor.position;
            var rotation = _targetRotation;
            var spawned = Instantiate(ProjectilePrefab, position, rotation);
            if (spawned != null && spawned.GetComponent<Rigidbody>() != null)
            {
                spawned.GetComponent<Rigidbody>().AddTorque(new Vector3(ProjectileTorque, 0, 0));
                if (ProjectileIsLobbed)
                {
                    HelperFunctions.LaunchAt(spawned.GetComponent<Rigidbody>(), _launchTarget.transform.position + Vector3.up);
                }
                else
                {
                    // The flattened vector is not renormalized. At a 30° pitch the horizontal part
                    // is about 0.866, so a LaunchSpeed of 8 gives roughly 6.93.
                    var velocity = rotation * Vector3.forward;
                    if (LaunchAngleIsHorizontal)
                    {
                        velocity.y = 0;
                    }

                    velocity *= LaunchSpeed;
                    spawned.GetComponent<Rigidbody>().velocity = velocity;
                }
                

                // Only recorded when the projectile has a rigidbody. This is what DoUpdate checks
                // when CanAttackWhileProjectileExists is false.
                _lastProjectile = spawned;
            }

            Targeting.Set(spawned, _launchTarget, gameObject);
        }
    }

    public void Fire()
    {
        NPC.Visual.TriggerAttack();
        _launchTarget = NPC.Target;
        
        HelperFunctions.DelayAction(this, FireSingle, LaunchDelay);
    }

    void Start()
    {
        _lockTimeRemaining = LockDuration;
        Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChanged);
    }

    void OnTargetChanged(NPCTargetChangedEvent e)
    {
        if (NPC.Target != null)
        {
            NPC.Waypoint = NPC.Target.transform.position;
        }
    }

    public override void DoUpdate(float deltaTime)
    {
        if (NPC.Target != null && LaunchAnchor != null)
        {
            if (_lockTimeRemaining > 0)
            {
                // While the previous projectile is still active, the lock timer is frozen and the
                // turret behaves passively.
                if (!CanAttackWhileProjectileExists && _lastProjectile != null && _lastProjectile.activeInHierarchy)
                {
                    UpdatePassive(deltaTime);
                    return;
                }

                _lockTimeRemaining -= deltaTime;

                if (AllowRotation)
                {
                    var delta = NPC.Target.transform.position - LaunchAnchor.transform.position;
                    if (NPC.Visual.AnimationSpeedIsHorizontal)
                    {
                        delta.y = 0;
                    }

                    NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, Quaternion.LookRotation(delta), RotationSpeed * deltaTime);
                }

                // The waypoint keeps following the target during the lock phase.
                NPC.Waypoint = NPC.Target.transform.position;

                if (_lockTimeRemaining <= 0)
                {
                    _shootTimeRemaining = ShootDuration;

                    var deltaPosition = NPC.Target.transform.position + Vector3.up - LaunchAnchor.transform.position;
                    // Keeps the motor's facing and sets the height to reach a point one unit above
                    // the target. If the motor faces level, a 3D distance of 5 and a rise of 3
                    // give a pitch of about 31°.
                    var vectorFromShooter = (NPC.ActiveMotor.Rotation * Vector3.forward) * deltaPosition.magnitude;
                    vectorFromShooter.y = (NPC.Target.transform.position.y + 1.0f) - LaunchAnchor.transform.position.y;
                    _targetRotation = Quaternion.LookRotation(vectorFromShooter);
                }
            }
            else if (_shootTimeRemaining > 0)
            {
                _shootTimeRemaining -= deltaTime;
                if (_shootTimeRemaining <= 0)
                {
                    // The lock timer is reset before firing, so the next cycle begins the lock
                    // phase once the pause ends.
                    _lockTimeRemaining = LockDuration;
                    Fire();
                    NPC.WaitFor(PauseAfterShoot, true);
                }
            }
        }
        else
        {
            UpdatePassive(deltaTime);
        }
    }
}
