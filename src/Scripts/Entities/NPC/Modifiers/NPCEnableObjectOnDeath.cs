/*
 * When the NPC enters the dying state, hides one object and shows another. The shown object is
 * detached from its parent so that it no longer moves or deactivates with the NPC's hierarchy.
 */
using UnityEngine;

public class NPCEnableObjectOnDeath : NPCModifier
{
    public GameObject ToHideOnDeath;
    public GameObject ToShowOnDeath;

    void OnStateChange(NPCStateChangedEvent e)
    {
        if (NPC.State == NPCState.Dying)
        {
            if (ToHideOnDeath != null)
            {
                ToHideOnDeath.SetActive(false);
            }

            if (ToShowOnDeath != null)
            {
                ToShowOnDeath.SetActive(true);
                ToShowOnDeath.transform.parent = null;
            }
        }
    }

    void Start()
    {
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);
    }
}
