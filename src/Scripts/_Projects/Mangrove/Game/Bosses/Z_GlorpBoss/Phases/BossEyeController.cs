/*
 * Handles damage and vulnerability for one eye of a boss within a boss phase. Each
 * DamageInteractionEvent goes to TakeDamage. A hit counts only if the eye is undamaged, vulnerable
 * and past a 0.25 s cooldown. A counted hit marks the eye damaged and no longer vulnerable, which
 * recolors it. It also sends the boss an "eye_damaged" string event, fires the animator hit
 * triggers and plays the hurt sound. A boss phase change clears the damage and makes the eye
 * vulnerable again, so each phase allows one hit. Start registers the handler, registers the eye
 * with a SwampMonsterController if one is found, and records the starting scale.
 */
using System;
using Melbetix.Events;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity.Audio;
using Melbetix.Unity.Debug;
using UnityEngine;

[Serializable]
public class BossEyeControllerSettings
{
    public float BlinkDelay;
    public float BlinkShutDuration;
}

public class BossEyeController : BossPhaseAction<BossEyeControllerSettings>
{
    public bool Damaged { get; private set; }
    /// <summary>
    /// Starts false, so setting Vulnerable to true in Start counts as a change and applies
    /// _onColor.
    /// </summary>
    private bool _vulnerable = false;

    public bool Vulnerable
    {
        get
        {
            return _vulnerable;
        }
        set
        {
            // The eye is recolored only when the value actually changes; assigning the same value
            // does nothing.
            if(_vulnerable != value)
            {
                _vulnerable = value;
                SetEyeColor(_vulnerable ? _onColor : _offColor);
            }
        }
    }

    [SerializeField]
    private Transform _eyeTransform;

    [SerializeField]
    private Collider _vulnerableCollider;

    public Animator Animator;
    public string FallTrigger;
    public string FallTrigger2;
    public string HitTrigger;

    public const float BlinkSpeed = 0.1f;
    public const float BlinkHoldDuration = 0.5f;
    public const float FallDuration = 0.35f;
    public const float RiseDuration = 1.0f;
    public const float FallDistance = 20.0f;

    private AbstractGoTween _activeTween;

    private float _nextBlinkStateChange;

    private Color _onColor = Color.black;
    private Color _offColor = Color.red;

    private Vector3 _initialScale;

    private SwampMonsterController _swampMonster;

    private bool _shouldPlayHit;
    /// <summary>
    /// Any exception while reaching the renderer or its material is logged and not rethrown, so
    /// callers that already changed _vulnerable carry on.
    /// </summary>
    private void SetEyeColor(Color color)
    {
        try
        {
            if(_eyeTransform != null)
            {
                _eyeTransform.GetComponent<Renderer>().material.color = color;
            }
        } catch(Exception e)
        {
            DebugMelbetix.LogException(e);
        }
    }

    protected override void Start()
    {
        base.Start();

        Events.RegisterEventHandler<DamageInteractionEvent>(OnDamageEvent);

        _swampMonster = HelperFunctions.FindComponent<SwampMonsterController>(this);
        if(_swampMonster != null)
        {
            _swampMonster.RegisterEye(this);
        }

        _initialScale = transform.localScale;

        Vulnerable = true;
    }

    /// <summary>
    /// Cooldown example: with LastTrigger at 10.0, a hit at 10.2 is rejected because 10.2 &lt;
    /// 10.25, and a hit at 10.3 is accepted and becomes the new LastTrigger.
    /// </summary>
    private class BossEyeTriggerData
    {
        public const float EyeDamageCooldown = 0.25f;
        public float LastTrigger;

        public bool IsOnCooldown { get { return Time.time < LastTrigger + EyeDamageCooldown; } }

        public bool TryToTrigger()
        {
            if(IsOnCooldown)
            {
                return false;
            }

            // The timestamp moves only on a successful trigger, so rejected hits do not extend the
            // cooldown.
            LastTrigger = Time.time;
            return true;
        }
    }

    private void MoveTo(Vector3 position, float duration)
    {
        // Moves the parent transform, not the eye itself, by tweening its local position over the
        // given duration.
        Go.to(transform.parent, duration, new GoTweenConfig().localPosition(position));
    }

    private void Fall()
    {
        // _shouldPlayHit is set only by TakeDamage and cleared on phase change, so these triggers
        // fire only after a hit in the current phase; empty trigger names are skipped.
        if(Animator != null && _shouldPlayHit)
        {
            if(!string.IsNullOrEmpty(FallTrigger))
            {
                Animator.SetTrigger(FallTrigger);
            }

            if(!string.IsNullOrEmpty(FallTrigger2))
            {
                Animator.SetTrigger(FallTrigger2);
            }

            if(!string.IsNullOrEmpty(HitTrigger))
            {
                Animator.SetTrigger(HitTrigger);
            }
        }
    }

    private void Rise()
    {

    }

    private void TakeDamage()
    {
        // Thanks to short-circuiting, the cooldown is checked and its timestamp recorded only when
        // the eye is undamaged and vulnerable.
        if(Damaged || !Vulnerable || !InstanceData.Get<BossEyeTriggerData>().TryToTrigger())
        {
            return;
        }

        Damaged = true;
        Vulnerable = false;
        _shouldPlayHit = true;

        Boss.Events.SendStringEvent("eye_damaged");

        Fall();

        MelbetixAudio.PostEventAt("Glorp_Eye_Hurt", transform.position);
    }

    private void TweenToScaleAndBack(Vector3 scale)
    {
        // A new blink starts only when no tween is running. It scales to the target in 0.1 s,
        // holds 0.5 s, then returns to the scale captured in Start in 0.1 s, for 0.7 s in total.
        if(_activeTween == null || _activeTween.state != GoTweenState.Running)
        {
            var blinkChain = new GoTweenChain();
            blinkChain.append(new GoTween(_eyeTransform, BlinkSpeed, new GoTweenConfig().scale(scale)));
            blinkChain.appendDelay(BlinkHoldDuration);
            blinkChain.append(new GoTween(_eyeTransform, BlinkSpeed, new GoTweenConfig().scale(_initialScale)));

            blinkChain.play();
            _activeTween = blinkChain;
        }
    }

    private void OnDamageEvent(DamageInteractionEvent e)
    {
        TakeDamage();
    }

    protected override void OnBossRequestActionEvent(BossRequestActionEvent e)
    {
        base.OnBossRequestActionEvent(e);

    }

    protected override void OnBossPhaseChange(BossPhaseChangedEvent e)
    {
        // Cleared before the base handler runs; Damaged and Vulnerable are reset after it, which
        // also restores _onColor.
        _shouldPlayHit = false;

        base.OnBossPhaseChange(e);

        Damaged = false;
        Vulnerable = true;

        Rise();
    }
}
