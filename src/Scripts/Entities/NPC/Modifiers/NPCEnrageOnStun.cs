/*
 * Puts an NPC into a one-time enraged mode when it becomes stunned, and optionally when it takes
 * damage while alive. Enrage swaps a material and toggles objects, plays an effect, raises motor,
 * chase and turning settings, makes the player the target if there is none, and sets animation
 * state. Separately, Update shortens whatever stun is left once a knockback ends.
 */
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

public class NPCEnrageOnStun : NPCModifier
{
    /// <summary>
    /// This flag is read only in Start, so changing it later neither adds nor removes the damage
    /// handler.
    /// </summary>
    [SerializeField]
    bool _alsoEnrageOnDamage;

    public GameObject ToDisableOnEnrage;
    public GameObject ToEnableOnEnrage;
    public bool LimitedSightRange;
    public Renderer RendererToSwapMaterial;
    public Material SwapMaterial;
    public string EnragedAnimTrigger;
    public string EnragedAnimBool;
    public string EnrageEffect;
    public float EnragedSpeed = 6.0f;
    public float EnragedTurningSpeed = 360.0f;
    public float EnragedDeceleration = 10.0f;
    public bool DoNotSlowDownWhileChasing = true;
    [SerializeField]
    bool _enragedAnimBoolValue = true;

    bool _wasKnockedBack;

    /// <summary>
    /// Once true it stays true, so Enrage applies its changes only once however many events arrive.
    /// </summary>
    public bool Enraged
    {
        get; private set;
    }

    protected void OnHealthStateChange(HealthStateChangeEvent e)
    {
        // Unity's overloaded equality makes this == null true for a destroyed component that is
        // still receiving events.
        if (this == null || !enabled || NPC == null || !e.WasAlive)
            return;
        
        if (!_alsoEnrageOnDamage || !e.IsDamaging)
            return;

        Enrage();
    }

    public void Enrage()
    {
        if (Enraged)
            return;
        
        Enraged = true;

        if (RendererToSwapMaterial != null && SwapMaterial != null)
        {
            RendererToSwapMaterial.sharedMaterial = SwapMaterial;
        }

        if (ToDisableOnEnrage != null)
        {
            ToDisableOnEnrage.SetActive(false);
        }

        if (ToEnableOnEnrage != null)
        {
            ToEnableOnEnrage.SetActive(true);
        }

        EffectUtil.PlayEffect(this, EnrageEffect);

        var motor = NPC.ActiveMotor;
        if (motor != null)
        {
            motor.Deceleration = EnragedDeceleration;
            // Rotation speed is set on the concrete motor types, so each type is checked in turn;
            // any other motor only gets the new deceleration.
            var groundMotor = motor as GroundWaypointMotor;
            if (groundMotor != null)
            {
                groundMotor.RotationSpeed = EnragedTurningSpeed;
                groundMotor.DoNotSlowDownWhileChasing = DoNotSlowDownWhileChasing;
            }
            else
            {
                var airMotor = motor as AirWaypointMotor;
                if (airMotor != null)
                {
                    airMotor.RotationSpeed = EnragedTurningSpeed;
                }
            }
        }

        var chaser = NPC.GetComponent<NPCChasingController>();
        if (chaser != null)
        {
            chaser.ChaseSpeed = EnragedSpeed;
        }

        var targetPlayer = NPC.GetComponent<NPCTargetPlayerElement>();
        if (targetPlayer != null)
        {
            targetPlayer.LimitedSightRange = LimitedSightRange;
        }

        // An existing target is kept; only a missing target is replaced with the player.
        if (NPC.Target == null)
        {
            NPC.Target = Melbetix.SuperLucky.Gameplay.Player.PlayerController.Instance.gameObject;
        }

        var visual = NPC.Visual;
        if (visual != null)
        {
            visual.TriggerAnim(EnragedAnimTrigger);
            var anim = visual.Animator;
            if (anim != null)
            {
                anim.SetBool(EnragedAnimBool, _enragedAnimBoolValue);
            }
        }
    }

    void OnStateChanged(NPCStateChangedEvent e)
    {
        if (e.NPC.State == NPCState.Stunned)
        {
            Enrage();
        }
    }

    /// <summary>
    /// With a default close to zero, landing after a knockback ends the stun almost at once.
    /// </summary>
    public float MaxStunDurationWhenLandingAfterKnockback = 0.001f;

    void Update()
    {
        if (NPC.IsAlive)
        {
            if (NPC.KnockedBack)
            {
                _wasKnockedBack = true;
            }
            else if (_wasKnockedBack)
            {
                _wasKnockedBack = false;
                NPC.StunRemaining = Mathf.Min(NPC.StunRemaining, MaxStunDurationWhenLandingAfterKnockback);
            }
        }
    }

    void Start()
    {
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChanged);
        if (_alsoEnrageOnDamage)
        {
            Events.RegisterEventHandler<HealthStateChangeEvent>(OnHealthStateChange);
        }
    }
}
