/*
 * Releases the NPC's rigidbody constraints at start and reapplies them once the NPC gains a
 * target. It can also give a random spin, choosing each axis uniformly within plus or minus that
 * component. The spin is skipped when the vector is zero, or when OnlyUseRandomVelocityIfInAir is
 * set and a short downward ray finds ground.
 */
using UnityEngine;

public class NPCReleaseConstraintsUntilTarget : NPCModifier
{
   
    public Vector3 RandomAngularVelocity;
    public bool OnlyUseRandomVelocityIfInAir;

    void OnTargetChanged(NPCTargetChangedEvent e)
    {
        // Losing the target later does not release the constraints again.
        if (NPC.Target != null)
        {
            NPC.ReapplyConstraints();
        }
    }

    private void Start()
    {
        NPC.ReleaseConstraints();
        Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChanged);

        if (RandomAngularVelocity.sqrMagnitude == 0)
        {
            return;
        }
        //onlry add velocity if in the air
        if (OnlyUseRandomVelocityIfInAir && Physics.Raycast(transform.position + Vector3.up*0.1f, Vector3.down, 0.5f))
        {
            // The ray starts 0.1 above the pivot and is 0.5 long, so a surface up to 0.4 below the
            // pivot counts as ground.
            return;
        }

        Rigidbody rb = NPC.GetComponent<Rigidbody>();
        if (rb == null)
        {
            return;
        }

        rb.angularVelocity = new Vector3(
            UnityEngine.Random.Range(-RandomAngularVelocity.x, RandomAngularVelocity.x),
            UnityEngine.Random.Range(-RandomAngularVelocity.y, RandomAngularVelocity.y),
            UnityEngine.Random.Range(-RandomAngularVelocity.z, RandomAngularVelocity.z)
            );
    }
}
