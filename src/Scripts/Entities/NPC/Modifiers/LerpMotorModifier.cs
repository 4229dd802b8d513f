/*
 * Turns an NPC's motor rotation smoothly from the rotation it had when enabled to a target
 * rotation, then switches itself off. ApplyTo configures and restarts the turn, OnEnable captures
 * the starting rotation, and FixedUpdate steps LerpRemaining from 1 down to 0.
 */
using UnityEngine;

public class LerpMotorModifier : NPCModifier
{
    Quaternion _initialRotation;
    public Quaternion TargetRotation = new Quaternion(0, 0, 0, 1);
    public float LerpRemaining = 1.0f;
    public float LerpDuration = 0.35f;

    public static void ApplyTo(GameObject go, Quaternion targetRotation, float duration)
    {
        var component = HelperFunctions.EnsureComponent<LerpMotorModifier>(go);
        component.TargetRotation = targetRotation;
        component.LerpDuration = duration;
        component.LerpRemaining = 1.0f;
        // Setting enabled on a component that is already enabled raises no OnEnable, so it is
        // called directly to recapture the starting rotation.
        if (component.enabled)
        {
            component.OnEnable();
        }
        else
        {
            component.enabled = true;
        }
    }

    void OnEnable()
    {
        _initialRotation = NPC != null && NPC.ActiveMotor != null ? NPC.ActiveMotor.Rotation : transform.rotation;
    }

    void FixedUpdate()
    {
        if (NPC == null)
        {
            enabled = false;
            return;
        }

        // Example: a duration of 0.35 with 0.02-second physics steps takes about 18 steps to
        // finish.
        LerpRemaining -= Time.deltaTime / LerpDuration;
        if (LerpRemaining <= 0)
        {
            LerpRemaining = 0;
            enabled = false;
        }

        // The lerp runs from the target to the start, so a value of 1 gives the start rotation and
        // 0 gives the target.
        NPC.ActiveMotor.Rotation = Quaternion.Lerp(TargetRotation, _initialRotation, LerpRemaining);
        if (!NPC.GetComponent<Rigidbody>().isKinematic)
        {
            NPC.GetComponent<Rigidbody>().angularVelocity = Vector3.zero;
        }
    }
}
