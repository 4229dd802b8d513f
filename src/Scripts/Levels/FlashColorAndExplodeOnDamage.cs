/*
 * Turns the object into a primed bomb. Damage, player contact, NPC alerts, knockback hits, NPC
 * death, ball hits and two shared triggers each call PrimeForDuration with either
 * SlowPrimeDuration or FastPrimeDuration. Priming runs ExplodeRoutine, which flashes at shrinking
 * intervals until the deadline in _explodeTime and then calls Explode; Update can also grow the
 * object in the last seconds. Explode frees kinematic child bodies as debris, applies radius
 * damage and force, plays the effect, sends OutboundExplosionTrigger and destroys the object.
 */
#pragma warning disable

using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melbetix.Events;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.Gameplay.Player;

public class FlashColorAndExplodeOnDamage : Element
{
    public float SlowPrimeDuration = 2f;
    public float FastPrimeDuration = .5f;

    public FlashColorController FlashController;

    public float FlashDurationRatio = 0.75f;
    public float MinimumFlashInterval = 0.2f;
    public float DebrisLifeTime = 4;

    public string ExplosionEffect = "GenericExplosion";

    public float DamageRadius = 3;
    public DamageType DamageType = DamageType.Default;

    public float Force = 8;
    public float ForceRadius = 8;
    public float SplitPieceRotationalVelocity = 180;

    public bool DamagePlayer = true;
    public bool SlowTime = true;

    public float SlowTimeScale = 0.25f;

    [SharedTrigger(VisualLinkType.Trigger, false)]
    public string SlowPrimeTrigger;

    [SharedTrigger(VisualLinkType.Trigger, false)]
    public string FastPrimeTrigger;

    [SharedTrigger(VisualLinkType.Trigger, true)]
    public string OutboundExplosionTrigger;

    public float SlowTimeDuration = 1.5f;

    public float UpwardsModifier;

    public bool TriggerOnDamage = true;
    public bool TriggerOnContact = true;
    public bool TriggerOnAlert = true;
    public bool TriggerOnKnockbackHit = true;
    public bool TriggerOnDeathBegin = true;
    public bool TriggerOnBallHit = true;

    public bool PrimeSlowOnStart;
    public bool PrimeFastOnStart;

    public bool ScaleBeforeExplosion;
    public float ScaleDurationBeforeExplosion = 0.35f;

    public bool ScaleOutDebrisObjects = true;

    public float ExplodedScale = 1.5f;
    private GoTween _scaleTween;

    private bool _primed;
    private bool _exploded;

    float _explodeTime;
    /// <summary>
    /// Seconds left until the deadline, or 0 while not primed; it goes negative once the deadline
    /// has passed.
    /// </summary>
    private float TimeRemaining
    {
        get
        {
            return _primed ? _explodeTime - Time.time : 0;
        }
    }

    public void PrimeForDuration(float duration)
    {
        if (_exploded)
            return;

        // A new priming may only shorten the countdown. For example, primed for 2 seconds with 1.5
        // left, a fast 0.5 restarts the routine with 0.5, while another slow 2 is ignored.
        if (_primed)
        {
            //already exploding

            if (duration > TimeRemaining)
            {
                // don't override a shorter explosion with a longer explosion
                return;
            }
        }

        _primed = true;

        // Stopping the old routine keeps two countdowns from flashing and exploding side by side.
        StopAllCoroutines();
        StartCoroutine(ExplodeRoutine(duration));
    }

    private void OnSlowPrimeTrigger()
    {
        PrimeForDuration(SlowPrimeDuration);
    }

    private void OnFastPrimeTrigger()
    {
        PrimeForDuration(FastPrimeDuration);
    }

    void Update()
    {
        if (_primed == false)
            return;

        if (!ScaleBeforeExplosion)
            return;

        if (_scaleTween != null)
            return;

        // Growth begins only in the last ScaleDurationBeforeExplosion seconds, and the _scaleTween
        // check starts it once.
        if(TimeRemaining > ScaleDurationBeforeExplosion)
        {
            return;
        }

        Flash();
    }

    void Flash()
    {
        var config = new GoTweenConfig()
        .scale(transform.localScale*ExplodedScale).setEaseType(GoEaseType.QuadIn);

        // The tween lasts exactly the remaining time, so the object reaches ExplodedScale times
        // its current scale as it explodes.
        _scaleTween = Go.to(transform, TimeRemaining, config);
    }

    void OnDisable()
    {
        if(_scaleTween!=null)
        {
            Go.removeTween(_scaleTween);
            _scaleTween = null;
        }
    }

    private void OnNPCKnockbackHit(NPCKnockbackImpactEvent e)
    {
        if (TriggerOnKnockbackHit == false)
            return;

        OnFastPrimeTrigger();
    }


    void OnNPCTargetChanged(NPCTargetChangedEvent e)
    {
        if (TriggerOnAlert == false)
            return;

        if (e.NPC.Target != null)
        {
            OnSlowPrimeTrigger();
        }
    }

    void OnDamage(DamageInteractionEvent e)
    {
        if (TriggerOnDamage == false)
            return;

        OnFastPrimeTrigger();
    }

    void OnPlayerCollision(PlayerCollisionEvent e)
    {
        if (TriggerOnContact == false)
            return;

        OnSlowPrimeTrigger();
    }

    void OnNPCStateChanged(NPCStateChangedEvent e)
    {
        if (TriggerOnDeathBegin == false)
            return;

        if(e.NPC.State != NPCState.Dying)
        {
            return;
        }

        OnFastPrimeTrigger();
    }

    void OnBallHit(BallHitEvent e)
    {
        if (TriggerOnBallHit == false)
            return;

        OnFastPrimeTrigger();
    }

    public void Explode()
    {
        if (_exploded)
            return;

        // Setting both flags first makes repeated calls and later primes return early.
        _primed = _exploded = true;

        foreach (var rb in GetComponentsInChildren<Rigidbody>())
        {
            // Only kinematic child bodies become debris. They are unparented so the Destroy below
            // does not remove them, and they are spun at SplitPieceRotationalVelocity in a random
            // direction.
            if (rb.isKinematic)
            {
                rb.isKinematic = false;
                rb.transform.parent = null;
                rb.angularVelocity = UnityEngine.Random.onUnitSphere * SplitPieceRotationalVelocity;

                var collider = rb.GetComponent<Collider>();
                if (collider != null && collider.isTrigger == false)
                {
                    collider.enabled = true;
                }

                // Each piece gets a SelfDestruct with Delay set to DebrisLifeTime, plus ScaleOut
                // when ScaleOutDebrisObjects is set.
                var destroy = rb.gameObject.AddComponent<SelfDestruct>();
                if(ScaleOutDebrisObjects)
                {
                    destroy.ScaleOut = true;
                }
                destroy.Delay = DebrisLifeTime;
            }
        }

        HelperFunctions.DamageInRadius(gameObject, DamageRadius, DamagePlayer, DamageType, gameObject);

        HelperFunctions.ForceInRadius(transform.position, ForceRadius, Force, gameObject, UpwardsModifier);

        EffectUtil.PlayEffect(this, ExplosionEffect);

        Melbetix.Unity.Events.SharedTrigger.Send(this, OutboundExplosionTrigger, gameObject);

        Destroy(gameObject);
    }

    /// <summary>
    /// Moves the deadline without the shorter-only check; a running ExplodeRoutine reads the new
    /// value on its next pass.
    /// </summary>
    public void ResetDuration(float duration)
    {
        _explodeTime = Time.time + duration;
    }

    IEnumerator ExplodeRoutine(float duration)
    {
        _explodeTime = Time.time + duration;

        // The loop condition uses the value read before the last wait, so after the deadline
        // passes, one more pass flashes and waits a non-positive time before Explode runs.
        float timeRemaining = TimeRemaining;

        while (timeRemaining > 0)
        {
            if (FlashController != null)
                FlashController.FlashColor();

            timeRemaining = TimeRemaining;
            var nextFlash = timeRemaining * FlashDurationRatio;

            // Each wait is (1 - FlashDurationRatio) of the remaining time, at least
            // MinimumFlashInterval but never past the deadline. With ratio 0.75 and 2 seconds
            // left, the waits run 0.5, 0.375, 0.28, 0.21, then 0.2 each, so the flashes speed up.
            yield return new WaitForSeconds(Mathf.Min(Mathf.Max(timeRemaining - nextFlash, MinimumFlashInterval), timeRemaining));
        }

        Explode();

        // Explode's Destroy is deferred to the end of the frame, so the routine still reaches the
        // time slowdown.
        if (SlowTime)
        {
            TimeController.SlowTime(SlowTimeScale, SlowTimeDuration, 0);
        }
    }

    void Start()
    {
        Events.RegisterEventHandler<DamageInteractionEvent>(OnDamage);
        Events.RegisterEventHandler<PlayerCollisionEvent>(OnPlayerCollision);
        Events.RegisterEventHandler<NPCTargetChangedEvent>(OnNPCTargetChanged);
        Events.RegisterEventHandler<NPCKnockbackImpactEvent>(OnNPCKnockbackHit);
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnNPCStateChanged);
        Events.RegisterEventHandler<BallHitEvent>(OnBallHit);

        Melbetix.Unity.Events.SharedTrigger.Listen(this, OnSlowPrimeTrigger, SlowPrimeTrigger);
        Melbetix.Unity.Events.SharedTrigger.Listen(this, OnFastPrimeTrigger, FastPrimeTrigger);

        // With both start flags set, the fast prime runs second and replaces the slow one whenever
        // FastPrimeDuration is shorter.
        if (PrimeSlowOnStart)
            OnSlowPrimeTrigger();

        if (PrimeFastOnStart)
            OnFastPrimeTrigger();
    }


    void OnDrawGizmos()
    {
        VisualLinkManager.DrawInput(SlowPrimeTrigger, this, VisualLinkType.Trigger);
        VisualLinkManager.DrawInput(FastPrimeTrigger, this, VisualLinkType.Trigger);

        VisualLinkManager.DrawOutput(OutboundExplosionTrigger, this, VisualLinkType.Trigger);

        // Red marks the damage radius and white marks the force radius.
        Gizmos.color = Color.red;
        Gizmos.DrawWireSphere(this.transform.position, DamageRadius);

        Gizmos.color = Color.white;
        Gizmos.DrawWireSphere(this.transform.position, ForceRadius);
    }
}
