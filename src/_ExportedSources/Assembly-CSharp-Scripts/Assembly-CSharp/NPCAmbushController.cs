/*
 * Keeps an NPC hidden and frozen until it first gets a target, then pops it out of the ground.
 * Start saves the NPC's flip-when-stunned setting, turns flipping off, puts the NPC in the stunned
 * state and makes its rigidbody kinematic. The first non-null target unfreezes the body, jumps it
 * upward, restores the previous state and plays a debris effect. The state-change handler puts the
 * saved flip setting back once the NPC leaves the stunned state.
 */
using UnityEngine;

public class NPCAmbushController : NPCControllerElement
{
    public const string DefaultAmbushEffect = "Enemy/UnburrowDebris";

    public const float AmbushHeight = 2f;

    public const float StunDuration = 0.5f;
    public const float ColliderOffDuration = 0.25f;

    public const float AngularVelocity = 8f;

    private bool _flipsWhenStunned;
    /// <summary>
    /// Cleared by the first ambush, so later target changes do nothing.
    /// </summary>
    private bool _underGround = true;

    void Start()
    {
        _flipsWhenStunned = NPC.FlipsWhenStunned;

        NPC.FlipsWhenStunned = false;
        NPC.State = NPCState.Stunned;

        NPC.GetComponent<Rigidbody>().isKinematic = true;

        Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChange);
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);
    }

    private void OnStateChange(NPCStateChangedEvent e)
    {
        if (NPC.State != NPCState.Stunned)
        {
            NPC.FlipsWhenStunned = _flipsWhenStunned;
        }
    }

    void OnTargetChange(NPCTargetChangedEvent e)
    {
        if (_underGround && NPC.Target != null)
        {
            _underGround = false;

            // Colliders stay off for ColliderOffDuration seconds while the NPC rises, then a
            // delayed action switches them back on.
            HelperFunctions.ToggleAllColliders(transform, false);
            HelperFunctions.DelayAction(this, () =>
            {
                HelperFunctions.ToggleAllColliders(transform, true);
            }, ColliderOffDuration);

            NPC.GetComponent<Rigidbody>().isKinematic = false;
            
            NPC.Jump(AmbushHeight);
            NPC.State = NPC.PreviousState;
            NPC.WaitFor(1f);

            GameObject effect = EffectUtil.PlayEffect(NPC, DefaultAmbushEffect);

            if (effect != null)
            {
                // Lifts the effect one unit above the spot PlayEffect chose.
                effect.transform.position += Vector3.up;
            }
        }
    }

    public override void DoUpdate(float deltaTime)
    {
        
    }
}
