/*
 * Runs a smasher that DoUpdate turns toward its target, keeping it harmless, until _nextAttack
 * passes. DoAttack then starts AttackRoutine, which fires the smash trigger, waits
 * SmashRestDuration and fires the rise trigger. CheckAttacking reports whether a smash is under
 * way and sets MostlyHarmless from the animator's state tags. Gaining a target sets the first
 * attack time, and each attack puts the next one on a full music beat. A punch or a squish death
 * swaps the head for a spawned copy that is launched or squished and then destroyed, while the
 * real head shrinks.
 */
using Melbetix;
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.Gameplay.Npc;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

/// <summary>
/// Keeps an NPC pointed at its target, and triggers its AttackState when the target is close-ish<br />
/// Requires some NPCVisualElement States:
/// - TargetState: nonharmful animation that should occur while pointing at a target
/// - AttackState: smashing animation state that should trigger once the target is close
/// </summary>
public class NPCTiltSmasherController : NPCControllerElement
{
    public GameObject HeadSquishPrefab;
    public GameObject HeadLaunchPrefab;
    public Transform HeadTransform;
    public Transform HeadCenterTransform;
    public bool CanRotate = true;
    public bool HarmlessWhileNotSmashing = true;
    public float RotationSpeed = 90f;
    public float AttackDelay = 0.5f;
    public float InitialAttackDelay = 0.5f;
    public float SmashRestDuration = 2.0f;
    public string AttackTrigger = "Smash";
    public string SmashRiseTrigger = "SmashRise";
    public float HeadMinimumLaunchSpeed = 10.0f;
    public float HeadLaunchDistance = 4.0f;
    public float HeadLaunchDuration = 1.0f;
    public float HeadSquishDuration = 0.5f;
    public float HeadLaunchHeight = 4.0f;
    public float HeadRotationSpeed = 360.0f;
    public string HeadPoofEffect = "Enemy/Mob_Death";

    /// <summary>
    /// Time the last smash began; CheckAttacking treats the 0.5 seconds after it as attacking.
    /// </summary>
    private float _lastAttack;
    private float _nextAttack;

    /// <summary>
    /// Spawns a detached head in place of the NPC's own head and shrinks the original away
    /// </summary>
    public GameObject SpawnHead(bool centered) {
        GameObject prefab = centered ? HeadLaunchPrefab : HeadSquishPrefab;
        // Returns null when the needed prefab or HeadCenterTransform is missing, and both callers
        // stop in that case.
        if(prefab == null || HeadCenterTransform == null) {
            return null;
        }
        if(HeadTransform != null) {
            Collider headCollider = HeadTransform.GetComponent<Collider>();
            if(headCollider != null) {
                headCollider.enabled = false;
            }
        }

        // Recovers the head's uniform world scale: scale s maps (1,1,1) to a vector of length
        // s·√3, and 1.732 ≈ √3, so a head scaled by 2 gives 3.464 / 1.732 = 2.
        float scale = (HeadCenterTransform.TransformPoint(Vector3.one) - HeadCenterTransform.position).magnitude / 1.732f;

        GameObject headInstance = GameObject.Instantiate<GameObject>(prefab, HeadCenterTransform.position, HeadCenterTransform.rotation);
        headInstance.transform.localScale = Vector3.one * scale;

        //Attach to head, make sure scale goes to zero
        if(HeadTransform != null) {
            // Only the squish copy is placed as if attached to the real head; the launched copy
            // keeps the head-center pose.
            if(!centered) {
                Attachment attachment = headInstance.GetComponentInChildren<Attachment>();
                if(attachment != null) {
                    attachment.PositionAsIfAttached(HeadTransform);
                }
            }
            // The real head gets a ScaleMeConstantly with Scale 0.001 on each axis.
            ScaleMeConstantly scalar = HeadTransform.EnsureComponent<ScaleMeConstantly>();
            scalar.Scale = Vector3.one * 0.001f;
        }
        return headInstance;
    }

    #region Smash event handling

    private void OnPunchEvent(ProjectilePunchEvent e) {
        // The punch kills the NPC as kicked: dying begins at once and Die follows 1 second later.
        // The head flies off on a high arc, so with direction (1,0,0) and the default values it
        // aims 4 units ahead of and 4 above where it spawns.
        e.MarkAsHandled();
        NPC.BeginDying(DeathType.Kicked);
        HelperFunctions.DelayAction(this, () => NPC.Die(DeathType.Kicked, DamageType.Default), 1.0f);
        PunchHead(e.Direction * HeadLaunchDistance + Vector3.up * HeadLaunchHeight, true);
    }

    #endregion
    #region Smashing control routine

    private bool CheckAttacking() {
        // For 0.5 seconds after DoAttack this counts as attacking without reading the animator.
        // After that, the tag of the layer-0 state decides, and also sets MostlyHarmless: Smashing
        // makes the NPC harmful and SmashingHarmless makes it harmless.
        if(Time.time < _lastAttack + 0.5f) {
            return true; //No, actually we _are_ attacking
        }
        NPCVisualElement visual = NPC.Visual;
        if(visual == null) {
            return false;
        }
        Animator visualAnimator = visual.Animator;
        if(visualAnimator == null) {
            return false;
        }
        AnimatorStateInfo currentState = visualAnimator.GetCurrentAnimatorStateInfo(0);
        if(currentState.IsTag("Smashing")) {
            if(HarmlessWhileNotSmashing) {
                NPC.MostlyHarmless = false;
            }
            return true;
        }
        if(currentState.IsTag("SmashingHarmless")) {
            if(HarmlessWhileNotSmashing) {
                NPC.MostlyHarmless = true;
            }
            return true;
        }
        return false;
    }

    private System.Collections.IEnumerator AttackRoutine() {
        NPCVisualElement visual = NPC.Visual;
        if(visual == null) {
            yield break;
        }

        Animator animator = visual.Animator;
        if(animator == null) {
            yield break;
        }

        if(HarmlessWhileNotSmashing) {
            NPC.MostlyHarmless = false;
        }

        // Clearing the rise trigger first stops one left over from an earlier cycle from being
        // used on this smash.
        animator.ResetTrigger(SmashRiseTrigger);
        animator.SetTrigger(AttackTrigger);

        yield return new WaitForSeconds(SmashRestDuration);

        //Raise up
        animator.SetTrigger(SmashRiseTrigger);
    }

    private void DoAttack() {
        // While an attack is under way _nextAttack is left unchanged, so DoUpdate keeps calling
        // DoAttack each frame until CheckAttacking returns false.
        if(CheckAttacking()) {
            return;
        }
        _lastAttack = Time.time;
        // For example, at time 10 with AttackDelay 0.5 and SmashRestDuration 2, the next attack is
        // set to the full beat nearest 12.5.
        _nextAttack = MusicClockSubscriber.TimeToNearestBeat(Time.time + AttackDelay + SmashRestDuration, BeatType.Full);

        StartCoroutine(AttackRoutine());
    }
    #endregion

    private void PunchHead(Vector3 targetOffset, bool highArc) {
        GameObject head = SpawnHead(true);
        if(head == null) {
            return;
        }
        Rigidbody body = head.GetComponent<Rigidbody>();
        if(body == null) {
            return;
        }
        // The copy is made non-kinematic so that the launch velocity and random spin take effect.
        // It is destroyed with the poof effect after HeadLaunchDuration if it still exists.
        body.isKinematic = false;
        HelperFunctions.LaunchAt(body, head.transform.position + targetOffset, highArc, HeadMinimumLaunchSpeed);
        body.angularVelocity = UnityEngine.Random.onUnitSphere * HeadRotationSpeed;

        StaticCoroutine.Do(() => { 
            if(head != null) {
                EffectUtil.PlayEffect(head.transform, HeadPoofEffect);
                GameObject.Destroy(head);
            }
        }, HeadLaunchDuration);

        NPC.Visual.TriggerSquish();
    }

    #region NPC event handling

    private void OnStateChange(NPCStateChangedEvent e) {
        // A head at least 1 unit above the NPC's root is launched down and along the player's
        // facing; otherwise a squish copy is left in place.
        if(NPC.State == NPCState.Dying && NPC.DeathType == DeathType.Squished) {
            Vector3 targetOffset = HeadTransform.position - transform.position;
            bool isCloseToGround = targetOffset.y < 1.0f;

            if(!isCloseToGround) {
                PunchHead(
                    Melbetix.SuperLucky.Gameplay.Player.PlayerController.Instance.transform.forward * HeadLaunchDistance + Vector3.down * HeadLaunchHeight,
                    false
                );
            } else {
                GameObject head = SpawnHead(false);
                if(head == null) {
                    return;
                }

                //Point away from NPC
                targetOffset.y = 0.0f;
                // A horizontal offset of 1 unit or less gives no clear direction away from the
                // NPC, so the NPC's own rotation is used.
                if(targetOffset.sqrMagnitude > 1.0f) {
                    head.transform.rotation = Quaternion.LookRotation(targetOffset);
                } else {
                    head.transform.rotation = transform.rotation;
                }

                if(isCloseToGround) {
                    // Lowers the copy to the height of the NPC's root.
                    Vector3 headToHighEnd = head.transform.position;
                    headToHighEnd.y = transform.position.y;
                    head.transform.position = headToHighEnd;
                }

                Animator headAnimator = head.GetComponentInChildren<Animator>();
                if(headAnimator != null) {
                    headAnimator.SetTrigger("Squish");
                }

                StaticCoroutine.Do(() => { 
                    if(head != null) {
                        EffectUtil.PlayEffect(head.transform, HeadPoofEffect);
                        GameObject.Destroy(head);
                    }
                }, HeadSquishDuration);
            }
        }
    }

    private void OnTargetChanged(NPCTargetChangedEvent e) {
        //Start attack delay timer when the target changes
        if(e.NPC.Target != null) {
            _nextAttack = Time.time + InitialAttackDelay;
        }
    }

    #endregion
    #region NPCControllerElement implementation

    public override void DoUpdate(float deltaTime) {
        if(!NPC.ShouldSimulate) {
            return;
        }
        if(NPC.Target == null) {
            return;
        }

        if(Time.time > _nextAttack) {
            DoAttack();
        } else {
            if(CanRotate && !CheckAttacking()) {
                if(HarmlessWhileNotSmashing) {
                    NPC.MostlyHarmless = true;
                }
                Vector3 facing = NPC.Target.transform.position - NPC.ActiveMotor.Position;
                facing.y = 0;
                Quaternion targetRotation = Quaternion.LookRotation(facing);
                // Turns horizontally toward the target at RotationSpeed degrees per second (90 at
                // 60 fps is 1.5 degrees per frame), but only between attacks.
                NPC.ActiveMotor.Rotation = Quaternion.RotateTowards(NPC.ActiveMotor.Rotation, targetRotation, Time.deltaTime * RotationSpeed);
            }
        }
    }
    #endregion

    #region MonoBehaviour callbacks

    private void Start() {
        Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChanged);
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);
        Events.RegisterEventHandler<ProjectilePunchEvent>(OnPunchEvent);
    }

    #endregion
}
