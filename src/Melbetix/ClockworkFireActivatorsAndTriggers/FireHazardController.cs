using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Cycles Off, Warning and On on clockwork minor ticks, each phase lasting its tick count. With the
/// defaults (2 Off, 1 Warning, 3 On) the cycle repeats every 6 ticks.
/// </summary>
public class FireHazardController : ClockworkReceiver
{
    /// <summary>
    /// We should not emit damage on frame 0 because we're potentially
    /// still loading things and that might stall for a useless second.
    /// </summary>
    public int InitialDelay = 0;

    /// <summary>
    /// When this fire hazard goes "on", we optionally toggle the DamageTrigger
    /// associated with it. This is a GameObject which plays the "DamageTriggerAuto"
    /// sound and emits an invisible box collider to deal damage to the player.
    /// </summary>
    public GameObject DamageTrigger;

    /// <summary>
    /// <para>
    /// We want to occasionally allow the player to bounce on the flames
    /// as the level designer sees fit. Thus, we emit an anchor to show
    /// the position of the emission shape.
    /// </para>
    /// <para>
    /// If one is not set, we just use the object's own transform.
    /// </para>
    /// </summary>
    public Transform ParticleSystemAttachAnchor;

    /// <summary>
    /// Unity doesn't make it easy to scale the emission shape relative
    /// to the object containing the particle system. So we can create
    /// multiple particle systems and attach them to our hazard object
    /// as needed. This GameObject list contains particle prefabs that
    /// will be created during Start. One or more individual ParticleSystem's
    /// should take care of the visual effect.
    /// </summary>
    public List<GameObject> ParticleSystemsToAttach = new List<GameObject>();

    ///// EVALUATED ON START

    public List<ParticleSystem> ParticleSystems = new List<ParticleSystem>();

    /// <summary>
    /// A count of zero or less makes NextState skip that phase. The first phase after Start lasts
    /// InitialDelay + 1 ticks instead.
    /// </summary>
    public int WarningTicks = 1;
    public int OnTicks = 3;
    public int OffTicks = 2;

    public enum State
    {
        Off,
        Warning,
        On
    }

    /// <summary>
    /// If we're attached to an NPC, tell it to wait this long once we trigger a warning or activate the fire.
    /// </summary>
    [Tooltip("If we're attached to an NPC, tell it to wait this long once we trigger a warning or activate the fire.")]
    public float NPCWaitDuration = 3f;

    public string WarningEffect = "FireHeadPrefireOpen";
    public string OnEffect = "FireheadFireStart";
    public string OffEffect = "FireheadPostfireClose";
    public string FireStopEffect = "FireheadFireStop";
    public string OnLoopSound = "FireheadFireLoop";

    public Animator animator;

    private State _state;
    private int _stateTicksRemaining;
    private bool _enableEmission = true;
    public bool EmissionEnabled
    {
        get { return _enableEmission; }
    }
    /// <summary>
    /// Set on every entry into On, even without visual simulation. OnEffect plays only on a
    /// transition into On, and FireStopEffect plays once on leaving it.
    /// </summary>
    private bool _wasOn = false;
    private LoopingEffect _loopingSound;

    private void SetParticleState(bool enableEmission)
    {
        _enableEmission = enableEmission;
        for (int i = 0; i < ParticleSystems.Count; i++)
        {
            ParticleSystem sys = ParticleSystems[i];
            if (sys == null)
                continue;
            sys.enableEmission = enableEmission;
        }
    }

    private void SetDamageTriggerState(bool state)
    {
        if (DamageTrigger != null)
            DamageTrigger.SetActive(state);
    }

    private void DoFireOffSound()
    {
        if (_wasOn)
        {
            _wasOn = false;
            EffectUtil.PlayEffect(this, FireStopEffect);
        }
    }

    private void TriggerNPCWait()
    {
        NPCElement npc =
            HelperFunctions.FindComponentUpwards<NPCElement>(this);

        if (npc != null)
            npc.WaitFor(NPCWaitDuration, true);
    }

    /// <summary>
    /// Reloads the tick count for the phase just entered. Re-entering the same state runs this
    /// again, but OnEffect is not replayed while _wasOn is set.
    /// </summary>
    private void OnStateChange()
    {
        switch (_state)
        {
            case State.Off:
                _stateTicksRemaining = OffTicks;
                SetParticleState(false);
                SetDamageTriggerState(false);
                SetAnimState("Reset");

                if (HelperFunctions.ShouldVisuallySimulate(this))
                    EffectUtil.PlayEffect(this, OffEffect);

                if (_loopingSound != null)
                    _loopingSound.Stop(0);

                DoFireOffSound();

                break;

            case State.Warning:
                _stateTicksRemaining = WarningTicks;
                SetParticleState(false);
                SetDamageTriggerState(false);
                SetAnimState("Action");

                if (HelperFunctions.ShouldVisuallySimulate(this))
                    EffectUtil.PlayEffect(this, WarningEffect);

                if (_loopingSound != null)
                    _loopingSound.Stop(0);

                DoFireOffSound();

                TriggerNPCWait();
                break;

            case State.On:
                _stateTicksRemaining = OnTicks;
                SetParticleState(true);
                SetDamageTriggerState(true);
                //Monster fight doesn't really want to always show the warning anim on spawn
                if (WarningTicks <= 0)
                {
                   // With no Warning phase the Action trigger would otherwise never fire.
                   SetAnimState("Action");
                }

                if (HelperFunctions.ShouldVisuallySimulate(this))
                {
                    if (!_wasOn)
                        EffectUtil.PlayEffect(this, OnEffect);

                    // Created on the first visible On and kept for reuse. Off and Warning only
                    // stop it.
                    if (_loopingSound == null)
                        _loopingSound = LoopingEffect.Create(OnLoopSound, this.transform);
                    _loopingSound.Play();
                }

                _wasOn = true;

                TriggerNPCWait();

                break;
        }
    }

    private void SetAnimState(string trigger)
    {
        if (animator != null)
        {
            // Clearing both triggers keeps an unconsumed trigger from an earlier phase from firing
            // after this one.
            animator.ResetTrigger("Reset");
            animator.ResetTrigger("Action");
            animator.SetTrigger(trigger);
        }
    }

    private void NextState()
    {
        switch (_state)
        {
            case State.Off:
                // If neither Warning nor On has ticks, the state stays Off and the Off phase
                // restarts.
                if (WarningTicks > 0)
                    _state = State.Warning;
                else if (OnTicks > 0)
                    _state = State.On;
                break;
            case State.Warning:
                if (OnTicks > 0)
                    _state = State.On;
                else
                    _state = State.Off;
                break;
            case State.On:
                // If Off and Warning both have no ticks, the state stays On. The loop sound keeps
                // playing without OnEffect.
                if (OffTicks > 0)
                    _state = State.Off;
                else if (WarningTicks > 0)
                    _state = State.Warning;
                break;
        }
        OnStateChange();
    }

    protected override void Start()
    {
        base.Start();

        for (int i = 0; i < ParticleSystemsToAttach.Count; i++)
        {
            GameObject obj = ParticleSystemsToAttach[i];
            if (obj == null)
                continue;
            Transform trans;
            if (this.ParticleSystemAttachAnchor != null)
                trans = this.ParticleSystemAttachAnchor;
            else
                trans = this.transform;
            Vector3 pos = trans.position;
            // The prefab's own rotation is applied relative to the anchor. Parenting keeps the
            // effect following the anchor.
            Quaternion rot = trans.rotation * obj.transform.rotation;
            GameObject effect = GameObject.Instantiate(obj, pos, rot);
            effect.transform.parent = trans;
            ParticleSystem[] childParticleSystems = effect.GetComponentsInChildren<ParticleSystem>();
            // These are appended to any systems already listed, so all of them are toggled
            // together.
            ParticleSystems.AddRange(childParticleSystems);
        }

        // _state starts as Off, the enum default. Without an Off phase the hazard advances
        // straight into Warning or On.
        if (this.OffTicks <= 0)
        {
            NextState();
        }
        else
        {
            OnStateChange();
        }

        // This overrides the count OnStateChange just set. The first phase lasts InitialDelay + 1
        // ticks, for example 1 tick when InitialDelay is 0, whatever its configured length.
        _stateTicksRemaining = InitialDelay + 1;
    }

    protected override void DoMinorTick(int localTick, float ratio)
    {
        // A count of N advances on the Nth tick. A count of zero or less advances on the next
        // tick.
        if (--_stateTicksRemaining <= 0)
            NextState();
    }
}
