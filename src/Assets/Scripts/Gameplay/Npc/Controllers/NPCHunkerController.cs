/*
 * Runs an NPC that alternates between a spiked pulse attack and a hunkered, vulnerable state, with
 * its pulses timed to the music beat. PulseExpandEvent drives the attack: a warning plays the
 * attack animation, and the shrinking phase sets Hunkering. The Hunkering setter calls
 * OnHunkeringChanged, which schedules the next pulse, sets the harm, stun, squish and animation
 * flags, scales the spikes and broadcasts an NPCHunkerEvent. DoUpdate ends the hunker after
 * HunkerDuration plus HunkerEndDuration and otherwise starts the next pulse when it is due.
 */
using Melbetix.Unity;
using Melbetix.SuperLucky.Gameplay.Npc;
using UnityEngine;

using System.Collections.Generic;

/// <summary>
/// Sent on every hunker change, carrying the NPC and whether it is now hunkering.
/// </summary>
public class NPCHunkerEvent
{
    public NPCHunkerEvent(NPCElement npc, bool hunkerState)
    {
        NPC = npc;
        HunkerState = hunkerState;
    }

    public NPCElement NPC { get; private set; }
    public bool HunkerState { get; private set; }
}

public class NPCHunkerController : NPCControllerElement
{
    public float HunkerDuration = 3f;

    public float HunkerEndDuration = 1f;

    public float PulseDelay = 6f;

    public string HunkerAnimBool = "Stunned";

    public bool CanBeDefeatedInHunker = true;

    public const float HunkerSpikeScale = 0.1f;

    public bool HunkerShake;

    public string RearmEffect;

    public PulsingExpanding ToExpand;
    
    public NPCInteractWithCameraModifier InteractModifier;

    public ResponseDiesBySquishingElement DiesBySquishing;

    [SerializeField]
    private List<ScaleMeConstantly> _spikeScaleControllers = new List<ScaleMeConstantly>();

    private float _hunkerBeginTime;

    private bool _startedEndingHunker;

    private float _nextPulse;

    private List<GenericTween.TweenInstance> _activeTweens = new List<GenericTween.TweenInstance>();
    
    /// <summary>
    /// Each call first cancels any tweens still running from an earlier call. With state true, each
    /// scaler is snapped to scalar and enabled. With state false, each enabled scaler tweens to
    /// scalar over 0.35 s and, if reallySetState is set, is disabled after 0.35 s unless a later
    /// call has canceled that tween.
    /// </summary>
    private void SetScaleControllerState(bool state, float scalar, bool reallySetState = true)
    {
        for (int i = 0; i < _activeTweens.Count; i++)
        {
            _activeTweens[i].IsCanceled = true;
        }
        _activeTweens.Clear();

        for (int i = 0; i < _spikeScaleControllers.Count; i++)
        {
            ScaleMeConstantly scaler = _spikeScaleControllers[i];

            if (scaler != null)
            {
                if (state)
                {
                    scaler.Scale = Vector3.one * scalar;
                    scaler.enabled = true;
                }
                else if (scaler.enabled)
                {
                    var tween = GenericTween.ScaleTo(scaler.transform, scaler.Scale, Vector3.one * scalar,
                        scale => { scaler.Scale = scale; }, 0.35f);
                    _activeTweens.Add(tween);
                    if (reallySetState)
                    {
                        HelperFunctions.DelayAction(scaler, () =>
                        {
                            if (!tween.IsCanceled)
                                scaler.enabled = false;
                        }, 0.35f);
                    }
                }
            }
        }
    }

    private bool _hunkering;

    public bool Hunkering
    {
        get
        {
            return _hunkering;
        }

        set
        {
            if (_hunkering != value)
            {
                _hunkering = value;
                OnHunkeringChanged();
            }
        }
    }

    void OnHunkeringChanged()
    {
        if (_hunkering)
        {
            _hunkerBeginTime = Time.time;
            _startedEndingHunker = false;

            // On hunker start the next pulse comes after the hunker plus PulseDelay, which is 9 s
            // with default values. On hunker end it comes after 6 s. Either time is then snapped
            // to the nearest full beat, so it can shift slightly either way.
            _nextPulse = Time.time + HunkerDuration + PulseDelay;
        }
        else
        {
            _nextPulse = Time.time + PulseDelay;
        }

        _nextPulse = MusicClockSubscriber.TimeToNearestBeat(_nextPulse, BeatType.Full);

        if (NPC != null)
        {
            NPC.MostlyHarmless = _hunkering;

            if (NPC.Visual != null && NPC.Visual.Animator != null)
            {
                if (!string.IsNullOrEmpty(HunkerAnimBool))
                {
                    NPC.Visual.Animator.SetBool(HunkerAnimBool, _hunkering);
                }

                NPC.Visual.ResetTrigger(NPC.Visual.AnimationResetTriggerName);

                NPC.Visual.CanSetCurrentSpeed = !_hunkering;

                if (_hunkering)
                {
                    NPC.Visual.SetCurrentSpeed(0f, false, 0.35f);
                }
            }
        }

        if (InteractModifier != null)
        {
            InteractModifier.enabled = !_hunkering;
        }

        if (DiesBySquishing != null)
        {
            // Squishing and stunning are allowed only while the NPC is hunkering, and only when
            // CanBeDefeatedInHunker is set.
            DiesBySquishing.CanBeSquished = CanBeDefeatedInHunker && _hunkering;
        }

        NPC.CanBeStunned = CanBeDefeatedInHunker && _hunkering;

        // The spikes shrink to HunkerSpikeScale while hunkering and tween back to full size when
        // hunkering ends.
        SetScaleControllerState(_hunkering, _hunkering ? HunkerSpikeScale : 1f);

        Events.SendEvent(new NPCHunkerEvent(NPC, _hunkering));
    }
    
    private bool _attacking;

    private bool _endingHunker;

    /// <summary>
    /// A Warning sets _attacking, which stops DoUpdate's passive behaviour until a later event
    /// clears it; every other state clears it. Expanding snaps the spikes small and enables them,
    /// and Shrinking starts the hunker.
    /// </summary>
    void OnExpand(PulseExpandEvent e)
    {
        _attacking = e.State == PulseExpandState.Warning;
        if (_attacking)
        {
            NPC.Visual.ResetTrigger(NPC.Visual.AnimationResetTriggerName);
            NPC.Visual.TriggerAttack();
            NPC.WaitFor(1f);
        }
        else if (e.State == PulseExpandState.Expanding)
        {
            // we are in the middle of the shrinking/expanding period
            SetScaleControllerState(true, HunkerSpikeScale);
        }
        else if (e.State == PulseExpandState.Shrinking)
        {
            // we are trying to shrink back now, so hunker...
            Hunkering = true;
        }
    }

    void Start()
    {
        Events.RegisterEventHandler<Melbetix.SuperLucky.Gameplay.Player.PlayerCollisionEvent>(OnPlayerCollision);
        Events.RegisterEventHandler<PulseExpandEvent>(OnExpand);
        if (DiesBySquishing != null)
        {
            DiesBySquishing.CanBeSquished = false;
        }
        // Any scalers already enabled tween to full size and are then disabled.
        SetScaleControllerState(false, 1.0f);
    }

    void OnNPCStateChanged(NPCStateChangedEvent e)
    {
        if (e.NPC.State == NPCState.Stunned)
        {
            Hunkering = true;
        }
    }

    void OnPlayerCollision(Melbetix.SuperLucky.Gameplay.Player.PlayerCollisionEvent e)
    {
        if (e.CollisionType == Melbetix.SuperLucky.Gameplay.Player.PlayerCollisionType.TailSwipe)
        {
            e.ReceiveImpact();
            if (Hunkering)
            {
                // A tail swipe while hunkering reruns OnHunkeringChanged. This resets
                // _hunkerBeginTime, which restarts the hunker timer, and sends another event.
                OnHunkeringChanged();
            }
            else if (!NPC.CanBeStunned && !_attacking)
            {
                // The wobble plays only when the NPC cannot be stunned and is not attacking.
                NPC.Visual.TriggerWobble();
            }
        }
    }

    public override void DoUpdate(float deltaTime)
    {
        if (Hunkering)
        {
            // Example with default values and a hunker beginning at 10 s: the ending sequence runs
            // once at 13 s (spikes tween to 0.75 but stay enabled, optional shake, rearm effect,
            // reset trigger at 13.5 s). Hunkering clears at 14 s, and passive behaviour resumes in
            // that same frame.
            if (Time.time >= _hunkerBeginTime + HunkerDuration)
            {
                // Ok, try to come back as we expect the hunker time is done.
                if (!_startedEndingHunker)
                {
                    _startedEndingHunker = true;

                    // Shake us
                    SetScaleControllerState(false, 0.75f, false);
                    if (HunkerShake)
                    {
                        NPC.Shake(HunkerEndDuration);
                    }

                    HelperFunctions.DelayAction(NPC, new System.Action(NPC.Visual.TriggerReset), HunkerEndDuration * 0.5f);
                    EffectUtil.PlayEffect(this, RearmEffect, false, false);
                }

                if (Time.time >= _hunkerBeginTime + HunkerDuration + HunkerEndDuration)
                {
                    Hunkering = false;
                }
                else
                {
                    return;
                }
            }
            else
            {
                return;
            }
        }
        else
        {
            // A pulse starts only when none is running and _nextPulse has passed.
            if (ToExpand != null && !ToExpand.DoingSequence && Time.time > _nextPulse)
            {
                ToExpand.Expand();
            }
        }

        if (_attacking)
        {
            return;
        }

        UpdatePassive(deltaTime);
    }
}
