/*
 * Flies an NPC toward a point offset from its target and periodically throws a prefab at the
 * target. DoUpdate steers toward the offset waypoint, turns the NPC toward a fixed heading and
 * counts down the launch timer. When the timer runs out, AttackRoutine plays taunt and attack
 * animations, and the attack animation event calls LaunchSingle. If there is no visual, the
 * routine calls LaunchSingle directly. LaunchSingle aims at the target's predicted position,
 * scatters that point on a ring, then spawns and throws the prefab. It then rolls again for
 * whether the next attack uses far or near settings. Without a target the NPC falls back to
 * passive updates.
 */
using System.Collections;
using UnityEngine;

public class NPCBomberController : NPCControllerElement
{
    public enum TargetMode
    {
        Normal,
        AheadFarNear
    }
    
    public Transform LaunchAnchor;
    public GameObject LaunchPrefab;

    public TargetMode DesiredTargetMode;

    /// <summary>
    /// Used only in Normal mode; AheadFarNear mode uses TargetOffsetFar or TargetOffsetNear, chosen
    /// by nextAttackFar.
    /// </summary>
    public Vector3 TargetOffset = new Vector3(0f, 6f, 15f);
    
    public Vector3 TargetOffsetFar = new Vector3(0f, 6f, 15f);
    public Vector3 TargetOffsetNear = new Vector3(0f, 6f, 15f);

    public float AheadTimeFar;
    public float AheadTimeNear;

    public float MoveSpeed = 8f;
    public float RotationSpeed = 90f;

    public bool LaunchEnabled = true;
    public float LaunchInterval = 4f;

    public float TauntDuration = 1f;

    public float RandomLaunchOffset = 2f;

    /// <summary>
    /// Compared against a uniform roll in SetNextAttackFar, so 0.3 makes about 30% of attacks far
    /// ones.
    /// </summary>
    public float AheadPercentFar;

    /// <summary>
    /// Seconds until the next attack starts; UpdateBombing counts it down.
    /// </summary>
    private float _launchRemaining;

    /// <summary>
    /// Seconds of the target's horizontal velocity to lead by; zero or less turns the lead off.
    /// </summary>
    public float ProjectionTime = 3f;

    bool nextAttackFar = false;

    /// <summary>
    /// With no visual it launches at once; otherwise it taunts, waits TauntDuration and triggers
    /// the attack animation, whose event does the launch.
    /// </summary>
    public IEnumerator AttackRoutine()
    {
        var visual = NPC.Visual;

        if (visual == null)
        {
            LaunchSingle();
            yield break;
        }

        visual.TriggerTaunt();

        yield return new WaitForSeconds(TauntDuration);

        visual.TriggerAttack();
    }

    // Triggered during animation event
    void AttackEvent()
    {
        LaunchSingle();
    }
    
    public void LaunchAtTarget(Vector3 targetPosition)
    {
        Vector3 position = LaunchAnchor.position;
        Quaternion rotation = LaunchAnchor.rotation;

        Transform floorAttach = LaunchPrefab.transform.Find("FloorAttach");

        if (floorAttach != null)
        {
            // Moves the spawn point along the anchor's rotated down axis by FloorAttach's local y
            // times the prefab's y scale, so FloorAttach rather than the prefab origin lands on
            // the anchor. For example, FloorAttach at y 0.5 with scale y 2 moves the spawn 1 unit
            // down.
            position += rotation*Vector3.down*LaunchPrefab.transform.localScale.y*floorAttach.localPosition.y;
        }
        
        GameObject newGo = GameObject.Instantiate(LaunchPrefab, position, rotation);
        
        // The new object's colliders stay off for 0.25 seconds after spawning, then a delayed
        // action turns them back on.
        HelperFunctions.ToggleAllColliders(newGo.transform, false);
        HelperFunctions.DelayAction(this, () =>
        {
            HelperFunctions.ToggleAllColliders(newGo.transform, true);
        }, 0.25f);
        
        HelperFunctions.LaunchAndHitExactTime(newGo.transform, targetPosition, AheadTimeNear);

        var rigidbody = newGo.GetComponent<Rigidbody>();

        if (rigidbody != null)
        {
            // Gives the thrown object a random tumble: a random unit axis scaled by 360.
            rigidbody.angularVelocity = Random.onUnitSphere*360f;
        }
    }

    void LaunchSingle()
    {
        // A missing anchor, prefab or target cancels the launch, and the far/near roll is then not
        // refreshed.
        if (LaunchAnchor == null) return;
        if (LaunchPrefab == null) return;
        if (NPC.Target == null) return;

        Vector3 targetPosition = GetTargetPosition();

        if (ProjectionTime > 0f)
        {
            Rigidbody rigidbody = NPC.Target.GetComponent<Rigidbody>();

            if (rigidbody != null)
            {
                // Vertical speed is dropped, so only horizontal motion moves the aim. For example,
                // a target moving 4 units/s along x with ProjectionTime 3 shifts the aim 12 units
                // along x.
                Vector3 velocity = rigidbody.velocity;
                velocity.y = 0f;

                targetPosition += velocity * ProjectionTime;
            }
        }

        // Randomize to a circle around LaunchPosition
        targetPosition += Quaternion.AngleAxis(Random.value*360f, Vector3.up)*new Vector3(0, 0, RandomLaunchOffset);
        LaunchAtTarget(targetPosition);

        // Rolls far/near again after every launch in either mode, though only AheadFarNear reads
        // the result.
        SetNextAttackFar();
    }

    void UpdateBombing()
    {
        if (!LaunchEnabled) return;

        // Counts down by Time.deltaTime rather than the deltaTime passed to DoUpdate. The timer
        // resets when the routine starts, so the taunt time falls inside the interval and the
        // first attack comes LaunchInterval seconds after Start.
        if (_launchRemaining > 0)
        {
            _launchRemaining -= Time.deltaTime;
        }
        else
        {
            StartCoroutine(AttackRoutine());
            _launchRemaining = LaunchInterval;
        }
    }

    void Start()
    {
        _launchRemaining = LaunchInterval;

        // The first far/near roll is needed only in AheadFarNear mode.
        if (DesiredTargetMode == TargetMode.AheadFarNear)
        {
            SetNextAttackFar();
        }
    }

    void SetNextAttackFar()
    {
        nextAttackFar = Random.Range(0f, 1f) <= AheadPercentFar;
    }

    public override void DoUpdate(float deltaTime)
    {
        if (NPC.Target != null)
        {
            Vector3 offset = NPC.Target.transform.position;

            if (DesiredTargetMode == TargetMode.AheadFarNear)
            {
                offset += (nextAttackFar) ? TargetOffsetFar : TargetOffsetNear;
            }
            else
            {
                offset += TargetOffset;
            }

            NPC.Waypoint = offset;

            // When the motor's rotation is enabled, registers this controller as a rotation lock
            // before the rotation is set directly below.
            if (NPC.ActiveMotor.RotationEnabled)
            {
                NPC.ActiveMotor.AddRotationLock(this);
            }

            NPC.SetTargetSpeed(MoveSpeed);

            NPC.ApplyMotor(deltaTime);

            Quaternion target = Quaternion.AngleAxis(180f, Vector3.up);

            // Turns at most RotationSpeed degrees per update toward a fixed yaw of 180 degrees
            // about world up, whatever direction the target lies in.
            NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, target, RotationSpeed);

            UpdateBombing();
        }
        else
        {
            UpdatePassive(deltaTime);
        }
    }
    
    private Vector3 GetTargetPosition()
    {
        // Normal mode asks for the target's position with an ahead time of 0; AheadFarNear uses
        // the far or near ahead time from the current roll.
        float aheadTime = 0f;

        if (DesiredTargetMode == TargetMode.AheadFarNear)
        {
            aheadTime = nextAttackFar ? AheadTimeFar : AheadTimeNear;
        }

        return NPC.GetTargetPosition(aheadTime);
    }
}
