using UnityEngine;

// Chases the NPC's target at ChaseSpeed, for at most MaximumChaseDuration seconds (0: no limit), then gives up the target.
public class NPCChasingController : NPCControllerElement
{
    public float ChaseSpeed = 6f;
    public float MaximumChaseDuration = 5f;
    private float _chaseTime;

    public override void DoUpdate(float deltaTime)
    {
        var target = NPC.ChaseTarget;
        if (target != null && MaximumChaseDuration > 0f && _chaseTime > MaximumChaseDuration)
        {
            NPC.Target = null;
            target = null;
        }
        if (target == null)
        {
            _chaseTime = 0f;
            UpdatePassive(deltaTime);
            return;
        }
        _chaseTime += deltaTime;
        NPC.SetTargetSpeed(ChaseSpeed);
        NPC.ApplyMotor(target.transform.position, deltaTime);
    }
}
