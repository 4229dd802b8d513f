/*
 * Ties an NPC's stun and damage immunity to how visible it is under ghost light. Start caches the
 * required receiver and its current visibility; each Update compares against that cache and acts
 * only on a change. Fading or hidden NPCs become invulnerable and unstunned, while visible ones
 * can be hurt and are held stunned.
 */
using UnityEngine;

using SuperLucky.Gameplay.Platforms;

[RequireComponent(typeof(GhostLightReceiver))]
public class NpcStunOnGhostLight : NPCModifier
{
    private GhostLightReceiver _myReceiver;

    private GhostLightReceiver.Visibility _myVisibility;

    private void Start()
    {
        _myReceiver = GetComponent<GhostLightReceiver>();
        _myVisibility = _myReceiver.CurrentVisibility;
    }

    private void Update()
    {
        if (_myVisibility != _myReceiver.CurrentVisibility)
        {
            switch (_myReceiver.CurrentVisibility)
            {
                case GhostLightReceiver.Visibility.Fading:
                    NPC.Health.Invulnerable = true;
                    NPC.StunRemaining = 0f;
                    break;
                case GhostLightReceiver.Visibility.Invisible:
                    NPC.Health.Invulnerable = true;
                    NPC.StunRemaining = 0f;
                    break;
                case GhostLightReceiver.Visibility.Visible:
                    NPC.Health.Invulnerable = false;
                    NPC.StunFor(1f);
                    // Replaces the one-second stun with infinity, so it lasts until visibility
                    // turns to Fading or Invisible.
                    NPC.StunRemaining = float.PositiveInfinity;
                    break;
            }
            _myVisibility = _myReceiver.CurrentVisibility;
        }
    }
}
