/*
 * Makes an NPC that has no target stop and face the camera when the camera comes within
 * InteractDistance. A repeated check starts the interaction: it sets a forced look target, pauses
 * the NPC and triggers an interact animation. Update then turns the body toward the camera until
 * the duration ends and clears the look target. A cooldown, counted from the end of each
 * interaction, spaces them out.
 */
using UnityEngine;
using Melbetix.SuperLucky.Camera;

public class NPCInteractWithCameraModifier : NPCModifier
{
    float _nextInteract = 0f;
    bool _interacting = false;
    float _interactEnd = 0f;

    public float InteractDistance = 6f;
    public float InteractCooldown = 6f;
    public float InteractDuration = 3f;
    public bool FlatRotation = true;

    void Start()
    {
        // The proximity check runs repeatedly through DelayedWork rather than in Update.
        DelayedWork.AddRepeated(new DelayedWorkAction(this, CheckForInteract), 100);
    }

    void Update()
    {
        if (_interacting)
        {
            if (Time.time < _interactEnd)
            {
                NPC.Visual.RotateTowardsTarget(CameraMotor.Instance.CameraTransform.position, NPC.Visual.BodyLerpSpeed, FlatRotation);
            }
            else
            {
                _interacting = false;
                NPC.Visual.ForcedLookTarget = null;
            }
        }
    }

    void CheckForInteract()
    {
        if (!enabled) return;
        if (_interacting || Time.time < _nextInteract) return;
        if (CameraMotor.Instance == null) return;
        // Only NPCs within visual simulation range that have no current target will interact.
        if (NPC == null || !NPC.InVisualSimulationRange || NPC.Target != null) return;
        if ((CameraMotor.Instance.CameraTransform.position - transform.position).sqrMagnitude < InteractDistance * InteractDistance)
        {
            _interacting = true;
            _interactEnd = Time.time + InteractDuration;
            // With the defaults, an interaction starting at t=10 ends at 13, and the next one can
            // start at 19.
            _nextInteract = _interactEnd + InteractCooldown;
            NPC.Visual.ForcedLookTarget = CameraMotor.Instance.CenterAnchor;
            NPC.WaitFor(InteractDuration, true);
            NPC.Visual.TriggerInteract();
        }
    }
}
