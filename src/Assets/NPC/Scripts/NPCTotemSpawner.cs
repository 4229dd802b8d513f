/*
 * Stacks copies of this NPC into a vertical totem at startup by cloning its own object HowTall
 * times, each placed HeightPerUnit above the one before. Each clone's NPCTotemController is linked
 * to the NPC beneath it and receives the launch speeds.
 */
using UnityEngine;

using Melbetix.SuperLucky._Old.Checkpoint;

public class NPCTotemSpawner : MonoBehaviour
{
    public float HeightPerUnit = 1.0f;
    public int HowTall = 8;
    public float HorizontalLaunchSpeed = 5.0f;
    public float UpwardsLaunchSpeed = 20.0f;

    void Start()
    {
        // Disabling first means each clone copies this component disabled, so clones never run
        // Start and never spawn stacks of their own.
        enabled = false;
        var npc = GetComponent<NPCElement>();

        if (npc != null)
        {
            // Clones made while Resettable is off carry it disabled; only the original's is turned
            // back on afterward.
            Resettable resettable = GetComponent<Resettable>();

            if (resettable != null)
            {
                resettable.enabled = false;
            }

            // npc moves to the newest clone each pass, so with HeightPerUnit 1 and HowTall 8 the
            // clones sit 1 through 8 units above the original.
            for (int i = 0; i < HowTall; i++)
            {
                GameObject go = Instantiate(gameObject, npc.transform.position + (Vector3.up * HeightPerUnit), base.transform.rotation);
                go.transform.parent = transform.parent;
                if (GetComponent<Collider>().enabled == false)
                {
                    go.GetComponent<Collider>().enabled = true;
                }

                var controller = go.EnsureComponent<NPCTotemController>();
                controller.BottomNPC = npc;

                var parent = npc.GetComponent<NPCTotemController>();
                if (parent != null)
                {
                    parent.TopNPC = controller.NPC;
                }

                controller.OffsetPosition = Vector3.up * HeightPerUnit;
                controller.UpwardsLaunchSpeed = UpwardsLaunchSpeed;
                controller.HorizontalLaunchSpeed = HorizontalLaunchSpeed;

                npc = go.GetComponent<NPCElement>();
            }

            if (resettable != null)
            {
                resettable.enabled = true;
            }
        }
    }
}
