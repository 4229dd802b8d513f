/*
 * Stacks an NPC on top of another NPC, BottomNPC. While in control, this NPC has no gravity and is
 * pinned at BottomNPC's position plus OffsetPosition. It also copies BottomNPC's waypoint, target
 * and rotation. When BottomNPC is gone or stops simulating, this NPC and any totem above it are
 * stunned and flung away. When this NPC is stunned or dying, the saved physics settings, the
 * targeting and the previous controller are restored.
 */
using Melbetix;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class NPCTotemController : NPCControllerElement
{
    public NPCControllerElement RevertController;
    public NPCElement BottomNPC;
    public NPCElement TopNPC;
    public Vector3 OffsetPosition;

    public float LaunchRadiusOnRelease = 3.0f;
    public float HorizontalLaunchSpeed = 5.0f;
    public float UpwardsLaunchSpeed = 20.0f;

    /// <summary>
    /// These physics and size values are saved in Start and put back by ReleaseControl.
    /// </summary>
    bool _usedGravity;
    float _oldDrag;
    bool _hadTopNPC;
    bool _wasLarge;

    void Start()
    {
        _usedGravity = GetComponent<Rigidbody>().useGravity;
        _oldDrag = GetComponent<Rigidbody>().drag;
        GetComponent<Rigidbody>().useGravity = false;
        GetComponent<Rigidbody>().drag = 10;

        // Control is taken only when there is a bottom NPC and this controller is not already
        // active. The previous controller is saved so that ReleaseControl can hand back to it.
        if (NPC.ActiveController != this && BottomNPC != null)
        {
            var targeter = GetComponent<NPCTargetPlayerElement>();
            if (targeter != null)
            {
                targeter.enabled = false;
            }

            RevertController = NPC.ActiveController;
            NPC.ActiveController = this;
        }

        Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);

        _wasLarge = NPC.IsLarge;
        // Carrying a top NPC marks this NPC as large until the top NPC is gone or control is
        // released.
        if (TopNPC != null)
        {
            _hadTopNPC = true;
            NPC.IsLarge = true;
        }
    }

    void OnStateChange(NPCStateChangedEvent e)
    {
        if (!enabled)
            return;

        if (NPC.State == NPCState.Stunned || NPC.State == NPCState.Dying)
        {
            ReleaseControl();
        }
    }

    void ReleaseControl()
    {
        NPC.ActiveController = RevertController;
        NPC.IsLarge = _wasLarge;
        var targeter = GetComponent<NPCTargetPlayerElement>();
        if (targeter != null)
        {
            targeter.enabled = true;
        }
        var body = GetComponent<Rigidbody>();
        if (body != null)
        {
            body.useGravity = _usedGravity;
            body.drag = _oldDrag;
        }
        enabled = false;
    }

    public override void DoUpdate(float deltaTime)
    {
        if (_hadTopNPC)
        {
            // A destroyed or non-simulating top NPC is dropped once, and the saved size flag is
            // restored.
            if (TopNPC == null || !TopNPC.ShouldSimulate)
            {
                _hadTopNPC = false;
                TopNPC = null;
                NPC.IsLarge = _wasLarge;
            }
        }

        if (BottomNPC != null && BottomNPC.ShouldSimulate)
        {

            NPC.Waypoint = BottomNPC.Waypoint;
            NPC.Target = BottomNPC.Target;
            if (NPC.ActiveMotor != null)
            {
                NPC.ActiveMotor.Rotation = BottomNPC.GetComponent<Rigidbody>().rotation;
            }
        }
        else
        {
            TriggerStunRelease();
            return;
        }
    }

    void TriggerStunRelease()
    {
        // Recurses up the stack so that every totem above is released too, the topmost first.
        if (TopNPC != null)
        {
            var tc = TopNPC.GetComponent<NPCTotemController>();
            if (tc != null)
            {
                tc.TriggerStunRelease();
            }
        }

        NPC.StunFor(PlayerController.PrefabReference.AttackController.TailSwipeStunDuration);
        NPC.KnockedBack = true;

        var body = GetComponent<Rigidbody>();
        if (body != null && !body.isKinematic)
        {
            // The y component is overwritten, so horizontal speed ranges up to
            // HorizontalLaunchSpeed. Example: values of 5 and 20 give at most 5 sideways and
            // exactly 20 upward.
            var launchVelocity = Random.onUnitSphere * HorizontalLaunchSpeed;
            launchVelocity.y = UpwardsLaunchSpeed;
            body.velocity = launchVelocity;
        }
    }

    void FixedUpdate()
    {
        // The same bottom-NPC check as in DoUpdate, repeated on every physics step.
        if (BottomNPC == null || !BottomNPC.ShouldSimulate || !NPC.ShouldSimulate)
        {
            TriggerStunRelease();
            return;
        }

        // The position is written only while this controller is the active one.
        if (NPC.ShouldSimulate && NPC.ActiveController == this && BottomNPC != null && BottomNPC.ShouldSimulate)
        {
            transform.position = BottomNPC.transform.position + OffsetPosition;
        }
    }
}
