/*
 * Switches an NPC between snoozing, in which it can be squished and stunned and has limited sight,
 * and chasing, in which those are off and LookAtTarget is enabled. When InvulnerableWhileChasing
 * is set, Start applies the state for the current target and every target change applies it again,
 * so the NPC snoozes exactly when it has no target.
 */
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

/// <summary>
/// Much the same as a chaser, but makes more use of passive animations
/// and is invulnerable while chasing.
/// The snooze animation always triggers "TargetState"
/// </summary>
public class NPCSnoozingController : NPCControllerElement
{
    /// <summary>
    /// When this is false, neither Start nor OnTargetChanged calls SetSnoozing.
    /// </summary>
    public bool InvulnerableWhileChasing = true;

    public List<GameObject> ToShowWhileSnoozing = new List<GameObject>();
    public List<GameObject> ToHideWhileSnoozing = new List<GameObject>();

    #region NPC event handling

    private void OnTargetChanged(NPCTargetChangedEvent e) {
        if(InvulnerableWhileChasing) {
            SetSnoozing(e.NPC.Target == null);
        }
    }

    #endregion

    public void SetSnoozing(bool isSnoozing)
    {
        // Squish death and stunning are possible only while snoozing, which makes the chasing NPC
        // invulnerable to them.
        ResponseDiesBySquishingElement response = GetComponent<ResponseDiesBySquishingElement>();
        if(response != null) {
            response.enabled = isSnoozing;
        }
        NPC.CanBeStunned = isSnoozing;
        NPCTargetPlayerElement targeting = GetComponent<NPCTargetPlayerElement>();
        if(targeting != null) {
            targeting.LimitedSightRange = isSnoozing;
        }
        LookAtTarget lookAtTarget = GetComponent<LookAtTarget>();
        if(lookAtTarget != null) {
            lookAtTarget.enabled = !isSnoozing;
        }
        // Null entries in either list are skipped.
        for(int i = 0; i < ToShowWhileSnoozing.Count; i++) {
            GameObject obj = ToShowWhileSnoozing[i];
            if(obj == null) {
                continue;
            }
            obj.SetActive(isSnoozing);
        }
        for(int i = 0; i < ToHideWhileSnoozing.Count; i++) {
            GameObject obj = ToHideWhileSnoozing[i];
            if(obj == null) {
                continue;
            }
            obj.SetActive(!isSnoozing);
        }
    }

    #region NPCControllerElement implementation

    public override void DoUpdate(float deltaTime) {

    }

    #endregion

    #region MonoBehaviour callbacks

    private void Start() {
        Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChanged);
        if(InvulnerableWhileChasing) {
            SetSnoozing(NPC.Target == null);
        }
    }

    #endregion
}
