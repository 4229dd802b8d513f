/*
 * Drives the look and feel of one NPC (animator parameters, particle and sound effects, head aim,
 * body turning, stun spin and walking loop) from the gameplay state held by the sibling
 * NPCElement. Start resolves the animator, hashes every configured parameter name into an ID,
 * captures the head's rest pose and subscribes to the NPC's target, state, knockback, waiting and
 * bonk events; those handlers fire one-shot triggers and effects. Per frame, LateUpdate reads NPC
 * state to run the stun-end warning, the distance parameter, the walking loop, the look target and
 * the knockback spin. UpdateAnimSpeed and RotateTowardsTarget are public and are driven by callers
 * rather than by this class itself.
 */
using Melbetix.Core;
using Melbetix.SuperLucky.Gameplay.Interactions;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

/// <summary>
/// Base client for Npcs. Manages looking at things, etc.
/// </summary>
public class NPCVisualElement : Element
{

    /// <summary>
    /// Half-angle, in degrees, of the cone around the head's rest pose that TryLookAt keeps the
    /// head inside.
    /// </summary>
    public const float MaximumHeadRotation = 45f;
    public const float HeadLerpSpeed = 10f;
    public const float StunEndWarningDuration = 0.5f;
    public const float SpinDecayDuration = 1f;
    public const float EndSpinSpeed = 360f;
    public const float StartSpinSpeed = 2500f;
    public const float PointOfInterestLookInterval = 0.5f;

    /// <summary>
    /// Effect names used when the matching per-NPC string field is empty; PlayEffect falls back to
    /// them only where a default is passed in.
    /// </summary>
    public const string DefaultKnockbackImpactEffect = "Enemy/Mob_Stun_Bounce_Land";
    public const string DefaultDisappearEffect = "Enemy Death Star Impact";
    public const string DefaultAppearEffect = "Enemy/EnemyAppear";
    public const string DefaultRunEffect = "Enemy/EnemyRun";
    public const string DefaultSquishEffect = "Enemy/Enemy Squish";
    public const string DefaultDeathEffect = "EnemyDeathGeneric";
    public const string DefaultAlertEffect = "EnemyAggroGeneric";
    public const string DefaultKickEffect = "Enemy/Mob_Kick";
    public const string DefaultSpinEffect = "Enemy/Mob_Spin";
    public const string DefaultPersistentStunEffect = "Enemy/Mob_Dizzy_Offset";

    public const float ColorFlashDuration = 0.35f;

    /// <summary>
    /// Smoothed animation speed must exceed this before LateUpdate starts the walking loop; at or
    /// below it the loop is stopped.
    /// </summary>
    public float MinimumSpeedForWalkingLoop = 0.5f;
    public float WalkingLoopFadeInDuration = 0.15f;
    public float WalkingLoopFadeOutDuration = 0.15f;
    public bool IsRootAnimation = false;

    /// <summary>
    /// Neither this nor the two walking-loop fade durations above is read by the methods of this
    /// class.
    /// </summary>
    public float BodyLerpSpeed = 10f;
    public float AnimationSpeedRatio = 1f;
    public float AnimationSpeedLerp = 4f;
    public bool AnimationSpeedIsHorizontal = true;

    /// <summary>
    /// Effect name handed to LoopingEffect.Create in Start; the resulting loop is parented to this
    /// transform.
    /// </summary>
    public string WalkingLoop;

    /// <summary>
    /// Optional. Without it head aiming and HeadOffset are inert, and Start falls back to identity
    /// rest rotations.
    /// </summary>
    public Transform HeadTransform;
    /// <summary>
    /// When set, LateUpdate gives this transform priority over the NPC's target and the point of
    /// interest as the look target.
    /// </summary>
    public Transform ForcedLookTarget;
    /// <summary>
    /// If left unassigned, Start searches children for an Animator; every Try* helper skips work
    /// while it is still null.
    /// </summary>
    public Animator Animator;
    public string AnimationSpeedPropertyName = "Speed";
    [Tooltip("If true, anim parameter Distance is updated to match distance to active player Target represented by range 0 (farthest / no target) to 1 (closest) based on Min/Max distance vars")]
    [SerializeField]
    private bool _setTargetPlayerDistanceParam;

    [Tooltip("If SetTargetDistanceParam is true, this represents the min distance squared to consider for highest value of 1")]
    [SerializeField]
    private float _minTargetDistanceSqr = 40f;

    [Tooltip("If SetTargetDistanceParam is true, this represents the max distance squared to consider for lowest value of 0")]
    [SerializeField]
    private float _maxTargetDistanceSqr = 70f;

    public string AnimationDistancePropertyName = "Distance";
    public string AnimationAlertTriggerName = "Alert";
    public string AnimationAttackTriggerName = "Attack";
    public string AnimationSquishTriggerName = "Squish";
    public string AnimationTauntTriggerName = "Taunt";
    public string AnimationReactTriggerName = "React";
    public string AnimationJumpTriggerName = "Jump";
    public string AnimationDanceTriggerName = "";
    public string AnimationInteractTriggerName = "";
    public string AnimationSurpriseTriggerName = "React";
    public string AnimationWobbleTriggerName = "Wobble";
    public string AnimationResetTriggerName = "Reset";
    public string AnimationKickDeathTriggerName = "";
    public string AnimationBonkReactTriggerName = "Bonked";
    public string AnimationStunnedBooleanName = "Stunned";
    public string AnimationSpinningBooleanName = "Spin";
    public string AnimationHasTargetBooleanName = "HasTarget";
    public string AnimationHasTargetFloatName = "";
    public string AnimationTriggerToSendOnStart;

    public string SquishEffect;
    public string DeathEffect;
    public string DeathEffectLayer;
    public string DeathEffectLayer2;
    public string SquishDeathBeginEffect;
    public string SquishDeathBeginEffectLayer;
    public string SquishDeathEndEffect;
    public string SquishDeathEndEffectLayer;
    public string KickDeathBeginEffect;
    public string KickDeathBeginEffectLayer;
    public string KickDeathEndEffect;
    public string KickDeathEndEffectLayer;
    public string AlertEffect;
    public string AlertEffect2;
    public string AttackEffect;
    public string StunEffect;
    public string StunEndEffect;
    public string WaitEndEffect;
    public string StunPersistentEffect;
    public string WobbleEffect;
    public string ReactEffect;
    public string ReactEffect2;

    public bool DeathEffectEnabled = true;

    public ConstantlyPlaySoundsWhileInRange IdleSoundController;
    public bool DisableKnockbackVisuals = false;
    /// <summary>
    /// When false, stun and UpdateAnimSpeed stop feeding the measured movement speed to the
    /// animator, and UpdateAnimSpeed reports CurrentRootAnimationSpeed instead.
    /// </summary>
    public bool CanSetCurrentSpeed = true;
    /// <summary>
    /// Refreshed by the repeated FindPointOfInterest job; it serves as the look target when there
    /// is neither a forced target nor an NPC target.
    /// </summary>
    public Transform TransformOfInterest { get; private set; }
    public bool PlaysRunEffect = true;

    /// <summary>
    /// Last value sent toward the speed parameter. The damped path of SetCurrentSpeed leaves it
    /// unchanged when it returns early.
    /// </summary>
    public float CurrentSpeed { get; private set; }

    /// <summary>
    /// Set from outside; UpdateAnimSpeed reports it instead of measured movement when
    /// IsRootAnimation is true or CanSetCurrentSpeed is false.
    /// </summary>
    private float _currentRootAnimationSpeed = 0.0f;
    public float CurrentRootAnimationSpeed
    {
        get { return _currentRootAnimationSpeed; }
        set { _currentRootAnimationSpeed = value; }
    }

    /// <summary>
    /// Created once in Start; LateUpdate calls Play and Stop on it every frame without a null
    /// check.
    /// </summary>
    private LoopingEffect _walkingLoop;
    private NPCElement _npc;

    /// <summary>
    /// Lazily fetches and caches the NPCElement on this GameObject. Start disables this component
    /// when the lookup yields nothing.
    /// </summary>
    public NPCElement NPC
    {
        get
        {
            if (_npc == null)
            {
                _npc = GetComponent<NPCElement>();
            }
            return _npc;
        }
    }
    /// <summary>
    /// Run trail particle system, created on the first SetTrailState(true) and reused afterwards by
    /// toggling its emission.
    /// </summary>
    private ParticleSystem _runTrail;
    /// <summary>
    /// Head's local rotation at Start. Multiplied by the parent's current rotation it gives the
    /// rest pose that bounds head turning.
    /// </summary>
    private Quaternion _baseHeadRotation;
    /// <summary>
    /// Head's world rotation relative to the NPC root at Start; TryLookAt applies it after
    /// LookRotation so the head keeps its authored orientation.
    /// </summary>
    private Quaternion _offsetRotation;
    /// <summary>
    /// Smoothed head rotation carried across frames so each TryLookAt call blends from the previous
    /// result instead of snapping.
    /// </summary>
    private Quaternion _currentHeadRotation;
    /// <summary>
    /// Root position from the previous UpdateAnimSpeed call, used to derive velocity from
    /// displacement.
    /// </summary>
    private Vector3 _lastPosition;
    private float _currentAnimationSpeed;
    private float _targetAnimationSpeed;

    /// <summary>
    /// Resolved on demand by EnsureFlashController rather than in Start.
    /// </summary>
    private FlashColorController _flashController;
    /// <summary>
    /// Stun effect kept alive across stuns: created on the first stun, then only shown or hidden.
    /// </summary>
    private GameObject _persistentStunEffect;

    // animation properties
    private int _animationSpeedPropertyID;
    /// <summary>
    /// Animator parameter hashes, computed once in Start from the matching name fields; each stays
    /// 0 when no animator was found.
    /// </summary>
    private int _animationDistancePropertyID;
    private int _animationAlertTriggerID;
    private int _animationAttackTriggerID;
    private int _animationSquishTriggerID;
    private int _animationTauntTriggerID;
    private int _animationReactTriggerID;
    private int _animationJumpTriggerID;
    private int _animationDanceTriggerID;
    private int _animationInteractTriggerID;
    private int _animationSurpriseTriggerID;
    private int _animationWobbleTriggerID;
    private int _animationResetTriggerID;
    private int _animationKickDeathTriggerID;
    private int _animationBonkReactTriggerID;
    private int _animationStunnedBooleanID;
    private int _animationSpinningBooleanID;
    private int _animationHasTargetBooleanID;
    private int _animationHasTargetFloatID;

    private LookAtTarget _lookAtTarget;
    /// <summary>
    /// Time.time at the moment a knockback spin began; the decay curve in LateUpdate is measured
    /// from it.
    /// </summary>
    private float _spinBeginTime;
    /// <summary>
    /// True while the knockback spin is running, so the spin start time is recorded only on the
    /// first spinning frame.
    /// </summary>
    private bool _isSpinning;

    /// <summary>
    /// Reuses a FlashColorController already on the GameObject, keeping its own settings; only a
    /// newly added one gets the damage color property and InstantOn.
    /// </summary>
    private void EnsureFlashController()
    {
        if (_flashController == null)
        {
            _flashController = gameObject.GetComponent<FlashColorController>();
            if (_flashController == null)
            {
                _flashController = gameObject.AddComponent<FlashColorController>();
                _flashController.FlashColorProperty = "_DamageColor";
                _flashController.InstantOn = true;
            }
        }
    }

    public void FlashColor(Color color)
    {
        EnsureFlashController();
        _flashController.FlashColor(color);
    }

    public void FlashColor()
    {
        EnsureFlashController();
        _flashController.FlashColor();
    }

    /// <summary>
    /// With lerp, Unity's damped SetFloat eases the parameter toward speed over lerpSpeed seconds.
    /// That path returns before touching CurrentSpeed when there is no animator or hash, while the
    /// direct path always stores CurrentSpeed.
    /// </summary>
    public void SetCurrentSpeed(float speed, bool lerp = false, float lerpSpeed = 0.35f)
    {
        if (lerp)
        {
            if (_animationSpeedPropertyID == 0)
            {
                return;
            }

            if (Animator == null)
            {
                return;
            }

            CurrentSpeed = speed;
            Animator.SetFloat(_animationSpeedPropertyID, speed, lerpSpeed, Time.deltaTime);
        }
        else
        {
            CurrentSpeed = speed;
            TrySetFloat(_animationSpeedPropertyID, speed);
        }
    }

    /// <summary>
    /// Plays targetEffect when it is non-empty, otherwise defaultEffect, and returns the spawned
    /// object. With both empty it returns null and plays nothing, so a null default makes an effect
    /// purely optional.
    /// </summary>
    private GameObject PlayEffect(string targetEffect, string defaultEffect)
    {
        if (!string.IsNullOrEmpty(targetEffect))
        {
            return EffectUtil.PlayEffect(this, targetEffect, false, false);
        }
        else if (!string.IsNullOrEmpty(defaultEffect))
        {
            return EffectUtil.PlayEffect(this, defaultEffect, false, false);
        }

        return null;
    }

    /// <summary>
    /// World-space vector from the NPC root to the head, or zero without a head transform.
    /// </summary>
    public Vector3 HeadOffset
    {
        get { return HeadTransform != null ? HeadTransform.position - transform.position : Vector3.zero; }
    }

    private void TrySetTrigger(int triggerID)
    {
        if (triggerID != 0 /* if id is 0 it wont be valid tag, leftover from migration from speed property names instead of id */ && Animator != null)
        {
            Animator.SetTrigger(triggerID);
        }
    }

    private void TrySetBool(int id, bool state)
    {
        if (id != 0 /* if id is 0 it wont be valid tag, leftover from migration from speed property names instead of id */ && Animator != null)
        {
            Animator.SetBool(id, state);
        }
    }

    private void TrySetFloat(int id, float value)
    {
        if (id != 0 && Animator != null)
        {
            Animator.SetFloat(id, value);
        }
    }

    /// <summary>
    /// Name-based counterparts of the hashed helpers, for callers with arbitrary trigger names;
    /// empty names and a missing animator are ignored.
    /// </summary>
    public void TriggerAnim(string triggerName)
    {
        if (!string.IsNullOrEmpty(triggerName) && Animator != null)
        {
            Animator.SetTrigger(triggerName);
        }
    }

    public void ResetTrigger(string triggerName)
    {
        if (!string.IsNullOrEmpty(triggerName) && Animator != null)
        {
            Animator.ResetTrigger(triggerName);
        }
    }

    /// <summary>
    /// Alert uses DefaultAlertEffect when AlertEffect is empty, while AlertEffect2 plays only when
    /// configured.
    /// </summary>
    public void TriggerAlert()
    {
        TrySetTrigger(_animationAlertTriggerID);
        PlayEffect(AlertEffect, DefaultAlertEffect);
        PlayEffect(AlertEffect2, null);
    }

    public void TriggerAttack()
    {
        TrySetTrigger(_animationAttackTriggerID);
        PlayEffect(AttackEffect, null);
    }

    public void TriggerReset()
    {
        TrySetTrigger(_animationResetTriggerID);
    }

    /// <summary>
    /// The trigger is used only while the animator exists and is enabled; otherwise the transform
    /// itself is tweened. The squish effect plays in both cases.
    /// </summary>
    public void TriggerSquish()
    {
        if (Animator != null && Animator.enabled)
        {
            TrySetTrigger(_animationSquishTriggerID);
        }
        else
        {
            // Hard coded squish anim for when there is no animator
            Go.to(transform, 0.15f, new GoTweenConfig().scale(new Vector3(1.25f, 0.15f, 1.25f), true).setEaseType(GoEaseType.SineOut));
        }
        PlayEffect(SquishEffect, DefaultSquishEffect);
    }

    public void TriggerTaunt()
    {
        TrySetTrigger(_animationTauntTriggerID);
    }

    /// <summary>
    /// Unlike TriggerAlert, this passes the effect names straight to EffectUtil without the
    /// PlayEffect emptiness check.
    /// </summary>
    public void TriggerReact()
    {
        TrySetTrigger(_animationReactTriggerID);
        EffectUtil.PlayEffect(this, ReactEffect, false, false);
        EffectUtil.PlayEffect(this, ReactEffect2, false, false);
    }

    public void TriggerDance()
    {
        TrySetTrigger(_animationDanceTriggerID);
    }

    public void TriggerJump()
    {
        TrySetTrigger(_animationJumpTriggerID);
    }

    public void TriggerInteract()
    {
        TrySetTrigger(_animationInteractTriggerID);
    }

    public void TriggerSurprise()
    {
        TrySetTrigger(_animationSurpriseTriggerID);
    }

    public void TriggerWobble()
    {
        TrySetTrigger(_animationWobbleTriggerID);
        EffectUtil.PlayEffect(this, WobbleEffect, false, false);
    }

    public void SetSpinning(bool state)
    {
        TrySetBool(_animationSpinningBooleanID, state);
    }

    /// <summary>
    /// Creates the trail only when run effects are allowed and a trail is being enabled. Later
    /// calls toggle emission, which stays off whenever PlaysRunEffect is false, even for state
    /// true.
    /// </summary>
    public void SetTrailState(bool state)
    {
        if (PlaysRunEffect && state && _runTrail == null)
        {
            GameObject g = EffectUtil.PlayEffect(this, DefaultRunEffect, false, false);
            if (g != null)
            {
                _runTrail = g.GetComponent<ParticleSystem>();
            }
        }

        if (_runTrail != null)
        {
            _runTrail.enableEmission = state && PlaysRunEffect;
        }
    }

    /// <summary>
    /// Acquiring a target plays the alert, may jump and mutes idle sounds; losing it plays the
    /// surprise trigger and unmutes them. Both animator target parameters are then synced.
    /// </summary>
    void OnTargetChange(NPCTargetChangedEvent e)
    {
        if (NPC.Target != null)
        {
            TriggerAlert();
            // Skips the alert jump when the NPC already jumped this frame, so one frame never sees
            // two jumps.
            if (NPC.JumpsOnAlert && Time.frameCount != NPC.LastJumpFrame)
            {
                NPC.Jump(1);
            }

            if (IdleSoundController != null)
            {
                IdleSoundController.enabled = false;
            }
        }
        else
        {
            TriggerSurprise();

            if (IdleSoundController != null)
            {
                IdleSoundController.enabled = true;
            }
        }

        // Mirrors target presence as a bool and as a 1 or 0 float so either animator setup can
        // read it.
        TrySetBool(_animationHasTargetBooleanID, NPC.Target != null);
        TrySetFloat(_animationHasTargetFloatID, NPC.Target != null ? 1 : 0);
    }

    void OnFinishedWaiting(NPCFinishedWaitingEvent e)
    {
        EffectUtil.PlayEffect(this, WaitEndEffect, false, false);
    }

    /// <summary>
    /// Ensures the stun-end warning plays once per stun; LateUpdate sets it when the warning fires
    /// and clears it while enough stun time remains.
    /// </summary>
    private bool _didStunEndWarning = false;

    /// <summary>
    /// Hides the persistent stun effect early so the stun-end effect reads as the warning.
    /// </summary>
    private void PlayStunEndWarning()
    {
        // play stun end warning
        if (_persistentStunEffect != null)
        {
            _persistentStunEffect.SetActive(false);
        }

        EffectUtil.PlayEffect(this, StunEndEffect, false, false);
    }

    /// <summary>
    /// Handles four cases: Dying plays begin-of-death effects and a dark red flash; Dead, if
    /// enabled, plays end-of-death and generic death effects; Stunned shows the stun visuals; any
    /// other state entered from Stunned clears them. The stunned bool is synced afterwards in every
    /// case.
    /// </summary>
    void OnStateChange(NPCStateChangedEvent e)
    {
        if (NPC.State == NPCState.Dying)
        {
            switch (NPC.DeathType)
            {
                case DeathType.Squished:
                    EffectUtil.PlayEffect(this, SquishDeathBeginEffect, false, false);
                    EffectUtil.PlayEffect(this, SquishDeathBeginEffectLayer, false, false);
                    break;
                case DeathType.Kicked:
                    EffectUtil.PlayEffect(this, KickDeathBeginEffect, false, false);
                    EffectUtil.PlayEffect(this, KickDeathBeginEffectLayer, false, false);
                    TrySetTrigger(_animationKickDeathTriggerID);
                    break;
            }

            // A dying NPC of any death type flashes the same dark red.
            FlashColor(new Color(0.5f, 0f, 0f));
        }
        else if (NPC.State == NPCState.Dead && DeathEffectEnabled)
        {
            // Death types other than Squished and Kicked get only the generic death effects below.
            switch (NPC.DeathType)
            {
                case DeathType.Squished:
                    EffectUtil.PlayEffect(this, SquishDeathEndEffect, false, false);
                    EffectUtil.PlayEffect(this, SquishDeathEndEffectLayer, false, false);
                    break;
                case DeathType.Kicked:
                    EffectUtil.PlayEffect(this, KickDeathEndEffect, false, false);
                    EffectUtil.PlayEffect(this, KickDeathEndEffectLayer, false, false);
                    break;
            }

            PlayEffect(DeathEffectLayer, null);
            PlayEffect(DeathEffectLayer2, null);
            // Only the main death effect has a default, so some death effect plays unless both it
            // and the default are empty.
            GameObject g = PlayEffect(DeathEffect, DefaultDeathEffect);
            if (g != null)
            {
                PlaySoundOnStart s = g.GetComponent<PlaySoundOnStart>();
                if (s != null)
                {
                    // Raises pitch with the combo count: combo 3 adds 3 × 0.25 = 0.75 to the
                    // sound's pitch shift.
                    s.PitchShift += NPC.Combo * 0.25f;
                }
            }
        }
        else if (NPC.State == NPCState.Stunned)
        {
            // Created and parented to the NPC on the first stun, then reused, so repeated stuns
            // never stack copies.
            if (_persistentStunEffect == null)
            {
                _persistentStunEffect = PlayEffect(StunPersistentEffect, DefaultPersistentStunEffect);
                if (_persistentStunEffect != null)
                {
                    _persistentStunEffect.transform.parent = transform;
                    _persistentStunEffect.transform.position = transform.position;
                    _persistentStunEffect.transform.localRotation = Quaternion.identity;
                }
            }
            
            if (_persistentStunEffect != null)
            {
                _persistentStunEffect.SetActive(true);
            }

            if (CanSetCurrentSpeed)
            {
                // Passing false as lerp means ColorFlashDuration is not used here; the speed
                // parameter drops straight to 0.
                SetCurrentSpeed(0, false, ColorFlashDuration);
            }

            EffectUtil.PlayEffect(this, StunEffect, false, false);
            if (NPC.SpinsWhenStunned)
            {
                GameObject g = EffectUtil.PlayEffect(this, DefaultSpinEffect, false, false);
                if (g != null)
                {
                    ParticleSystem s = g.GetComponent<ParticleSystem>();
                    if (s != null)
                    {
                        // Scales the spin particles by the NPC's z scale so they match the body
                        // size; an NPC at scale 2 doubles the start size.
                        s.startSize *= transform.localScale.z;
                    }
                }
            }
            FlashColor(Color.grey);
        }
        else if (NPC.PreviousState == NPCState.Stunned)
        {
            // Entered on any state change whose previous state was Stunned, for example when the
            // stun ends and the NPC resumes.
            if (_persistentStunEffect != null)
            {
                _persistentStunEffect.SetActive(false);
            }

            TriggerTaunt();
            SetSpinning(false);
        }

        // The stunned bool stays false while knocked back, so the stun animation waits for
        // OnKnockbackImpact.
        TrySetBool(_animationStunnedBooleanID, NPC.State == NPCState.Stunned && !NPC.KnockedBack);
    }

    void OnKnockbackImpact(NPCKnockbackImpactEvent e)
    {
        if (NPC.State == NPCState.Stunned && !DisableKnockbackVisuals)
        {
            EffectUtil.PlayEffect(this, DefaultKnockbackImpactEffect, false, false);
        }

        // On impact the stunned bool follows only the state, without the knockback exclusion used
        // in OnStateChange.
        TrySetBool(_animationStunnedBooleanID, NPC.State == NPCState.Stunned);
    }

    void OnBonkInteraction(BonkInteractionEvent e)
    {
        TrySetTrigger(_animationBonkReactTriggerID);
    }

    /// <summary>
    /// Aims the head at target, limited to the rest-pose cone. It returns true only when the target
    /// lies within MaximumHeadRotation; with lookAsCloseAsYouCan an outside target still turns the
    /// head to the cone's edge, otherwise an outside target leaves the head unchanged.
    /// </summary>
    bool TryLookAt(Vector3 target, bool lookAsCloseAsYouCan)
    {
        if (HeadTransform != null && HeadTransform.parent != null)
        {
            Quaternion targetRotation = Quaternion.LookRotation(target - HeadTransform.position, NPC.UpVector) * _offsetRotation;
            bool lookingSuccess = false;

            if (Quaternion.Angle(targetRotation, HeadTransform.parent.rotation * _baseHeadRotation) < MaximumHeadRotation)
            {
                lookingSuccess = true;
            }
            else if (lookAsCloseAsYouCan)
            {
                // Clamps the desired rotation to at most 45 degrees away from the rest pose,
                // toward the target.
                targetRotation = Quaternion.RotateTowards(HeadTransform.parent.rotation * _baseHeadRotation, targetRotation, MaximumHeadRotation);
            }

            if (lookingSuccess || lookAsCloseAsYouCan)
            {
                // Frame-rate scaled blend: at 60 fps the head covers about 10 × 0.0167 ≈ 17% of
                // the remaining angle each frame.
                _currentHeadRotation = Quaternion.Lerp(_currentHeadRotation, targetRotation, HeadLerpSpeed * Time.deltaTime);
                // Clamped again after blending, so the applied rotation never leaves the cone even
                // when the rest pose moved since the last frame.
                _currentHeadRotation = Quaternion.RotateTowards(HeadTransform.parent.rotation * _baseHeadRotation, _currentHeadRotation, MaximumHeadRotation);
                HeadTransform.rotation = _currentHeadRotation;
            }

            return lookingSuccess;
        }

        return false;
    }

    /// <summary>
    /// Aims at a point one unit ahead along the rest pose's forward axis, allowing the cone clamp.
    /// </summary>
    bool TryLookAtDefault()
    {
        if (HeadTransform != null && HeadTransform.parent != null)
        {
            return TryLookAt(HeadTransform.position + HeadTransform.parent.rotation * _baseHeadRotation * Vector3.forward, true);
        }
        return false;
    }

    /// <summary>
    /// Accepts only camera, player and enemy points of interest and rejects ones that belong to
    /// this NPC itself.
    /// </summary>
    bool PointOfInterestFilter(PointOfInterest p)
    {
        if (p.Type != PointOfInterestType.Camera && p.Type != PointOfInterestType.Player && p.Type != PointOfInterestType.Enemy)
        {
            return false;
        }

        NPCElement enemy = p.FindComponentUpwards<NPCElement>();
        if (enemy != null && enemy == NPC)
        {
            //Skip examining self
            return false;
        }

        return true;
    }

    /// <summary>
    /// Runs as a repeated delayed job registered in Start. Outside visual simulation range
    /// TransformOfInterest is left as it was; inside it the nearest accepted point wins, with the
    /// main camera as fallback.
    /// </summary>
    void FindPointOfInterest()
    {
        if (NPC.InVisualSimulationRange)
        {
            // The search starts one unit ahead of the NPC and looks along its forward direction.
            PointOfInterest poi = PointOfInterest.CalculateNearest(transform.position + transform.forward, transform.forward, PointOfInterest.DefaultMaximumDistance, false, PointOfInterestFilter, null);
            if (poi != null)
            {
                TransformOfInterest = poi.transform;
            }
            else
            {
                TransformOfInterest = null;
            }

            if (TransformOfInterest == null && Camera.main != null)
            {
                TransformOfInterest = Camera.main.transform;
            }
        }
    }

    void Start()
    {
        // Without an NPCElement nothing here can work, so the component disables itself before
        // registering any jobs or event handlers.
        if (NPC == null)
        {
            enabled = false;
            return;
        }

        _walkingLoop = LoopingEffect.Create(WalkingLoop, transform);

        // Point-of-interest lookups run on this repeated schedule instead of every frame.
        DelayedWork.AddRepeated(new DelayedWorkAction(this, FindPointOfInterest, null), 200);

        _lookAtTarget = GetComponent<LookAtTarget>();

        if (HeadTransform != null)
        {
            _currentHeadRotation = HeadTransform.rotation;
            _baseHeadRotation = HeadTransform.localRotation;
            // Must be captured before the head moves: it records the authored head orientation
            // relative to the root, which TryLookAt reapplies on every look.
            _offsetRotation = Quaternion.Inverse(NPC.transform.rotation) * HeadTransform.rotation;
        }
        else
        {
            _currentHeadRotation = _baseHeadRotation = Quaternion.identity;
        }

        // Seeds the previous position so the first UpdateAnimSpeed call does not measure a jump
        // from the origin.
        _lastPosition = transform.position;

        if (Animator == null)
        {
            Animator = GetComponentInChildren<Animator>();
        }

        if (Animator != null)
        {
            // Hashes are computed only when an animator exists; without one every ID stays 0 and
            // the Try* helpers skip their calls.
            _animationSpeedPropertyID = Animator.StringToHash(AnimationSpeedPropertyName);
            _animationDistancePropertyID = Animator.StringToHash(AnimationDistancePropertyName);
            _animationAlertTriggerID = Animator.StringToHash(AnimationAlertTriggerName);
            _animationAttackTriggerID = Animator.StringToHash(AnimationAttackTriggerName);
            _animationSquishTriggerID = Animator.StringToHash(AnimationSquishTriggerName);
            _animationTauntTriggerID = Animator.StringToHash(AnimationTauntTriggerName);
            _animationReactTriggerID = Animator.StringToHash(AnimationReactTriggerName);
            _animationJumpTriggerID = Animator.StringToHash(AnimationJumpTriggerName);
            _animationDanceTriggerID = Animator.StringToHash(AnimationDanceTriggerName);
            _animationInteractTriggerID = Animator.StringToHash(AnimationInteractTriggerName);
            _animationSurpriseTriggerID = Animator.StringToHash(AnimationSurpriseTriggerName);
            _animationWobbleTriggerID = Animator.StringToHash(AnimationWobbleTriggerName);
            _animationResetTriggerID = Animator.StringToHash(AnimationResetTriggerName);
            _animationKickDeathTriggerID = Animator.StringToHash(AnimationKickDeathTriggerName);
            _animationBonkReactTriggerID = Animator.StringToHash(AnimationBonkReactTriggerName);
            _animationStunnedBooleanID = Animator.StringToHash(AnimationStunnedBooleanName);
            _animationSpinningBooleanID = Animator.StringToHash(AnimationSpinningBooleanName);
            _animationHasTargetBooleanID = Animator.StringToHash(AnimationHasTargetBooleanName);
            _animationHasTargetFloatID = Animator.StringToHash(AnimationHasTargetFloatName);

            // Optional trigger fired once the animator is resolved.
            if (!string.IsNullOrEmpty(AnimationTriggerToSendOnStart))
            {
                Animator.SetTrigger(AnimationTriggerToSendOnStart);
            }
        }

        // Handlers are registered last, after the animator IDs exist, so incoming events find
        // their parameters ready.
        Events.RegisterEventHandler<NPCTargetChangedEvent>(OnTargetChange);
        Events.RegisterEventHandler<NPCStateChangedEvent>(OnStateChange);
        Events.RegisterEventHandler<NPCKnockbackImpactEvent>(OnKnockbackImpact);
        Events.RegisterEventHandler<NPCFinishedWaitingEvent>(OnFinishedWaiting);
        Events.RegisterEventHandler<BonkInteractionEvent>(OnBonkInteraction);
    }

    /// <summary>
    /// Adds a PlayEffectOnEnable set to DefaultAppearEffect with Primed set, only when none is
    /// present; repeated disables add at most one.
    /// </summary>
    void OnDisable()
    {
        PlayEffectOnEnable playEffectOnEnable = GetComponent<PlayEffectOnEnable>();
        if (playEffectOnEnable == null)
        {
            playEffectOnEnable = gameObject.AddComponent<PlayEffectOnEnable>();
            playEffectOnEnable.Effect = DefaultAppearEffect;
            playEffectOnEnable.Primed = true;
        }
    }

    /// <summary>
    /// Turns the NPC toward target by a frame-scaled fraction of the remaining angle around
    /// NPC.UpVector. With flat both heights are zeroed so height differences do not tilt the body.
    /// </summary>
    public void RotateTowardsTarget(Vector3 target, float lerpSpeed, bool flat)
    {
        Vector3 currentPosition = transform.position;
        Quaternion currentRotation = transform.rotation;

        if (flat)
        {
            currentPosition.y = target.y = 0.0f;
        }

        // Skips the turn when the target coincides with the NPC, since a zero look direction has
        // no defined rotation.
        if (target != currentPosition)
        {
            currentRotation = Quaternion.Lerp(currentRotation, Quaternion.LookRotation(target - currentPosition, NPC.UpVector), lerpSpeed * Time.deltaTime);
        }

        transform.rotation = currentRotation;
    }

    /// <summary>
    /// Turns toward the NPC's current waypoint.
    /// </summary>
    public void RotateTowardsTarget(float lerpSpeed, bool flat)
    {
        RotateTowardsTarget(NPC.Waypoint, lerpSpeed, flat);
    }

    /// <summary>
    /// Derives speed from root displacement since the previous call, so it must be called once per
    /// frame to stay accurate. Example: 0.1 units in a 0.02 s frame gives 5 units/s; with ratio 1
    /// and lerp 4, the smoothed value moves 8% of the gap, from 0 to 0.4.
    /// </summary>
    public void UpdateAnimSpeed()
    {
        Vector3 position = transform.position;
        // Divides by Time.deltaTime; LateUpdate returns early on non-positive frame times, but
        // this method has no such check of its own.
        Vector3 velocity = (position - _lastPosition) / Time.deltaTime;
        if (AnimationSpeedIsHorizontal)
        {
            // Ignores vertical motion so jumping and falling do not speed up the walk animation.
            velocity.y = 0;
        }
        _lastPosition = position;
        _targetAnimationSpeed = velocity.magnitude * AnimationSpeedRatio;
        _currentAnimationSpeed = Mathf.Lerp(_currentAnimationSpeed, _targetAnimationSpeed, AnimationSpeedLerp * Time.deltaTime);
        // Measured speed feeds the animator only for non-root-motion NPCs that allow it; otherwise
        // the externally set root animation speed is sent.
        if (CanSetCurrentSpeed == true && IsRootAnimation == false)
        {
            SetCurrentSpeed(_currentAnimationSpeed, false, ColorFlashDuration);
        }
        else
        {
            SetCurrentSpeed(_currentRootAnimationSpeed, false, ColorFlashDuration);
        }
    }

    /// <summary>
    /// Skipped entirely when time does not advance.
    /// </summary>
    void LateUpdate()
    {
        if (Time.deltaTime <= 0)
        {
            return;
        }

        if (NPC.State == NPCState.Stunned)
        {
            // Fires the warning once as the remaining stun falls below 0.5 s and re-arms it
            // whenever more time remains, such as after a re-stun.
            if (NPC.StunRemaining < StunEndWarningDuration)
            {
                if (!_didStunEndWarning)
                {
                    _didStunEndWarning = true;
                    PlayStunEndWarning();
                }
            }
            else
            {
                _didStunEndWarning = false;
            }
        }

        // Set target distance param if enabled
        if (_setTargetPlayerDistanceParam)
        {
            // Maps the squared distance to the target player onto 1 (closest) to 0 (farthest); it
            // stays 0 without a player target.
            float targetDistanceParam = 0f;

            if (NPC.Target != null && NPC.Target.GetComponent<PlayerController>() != null)
            {
                float targetDistance = (NPC.Target.transform.position - transform.position).sqrMagnitude;
                // With the defaults 40 and 70, a squared distance of 55 becomes 15 and yields 1 −
                // 15/30 = 0.5; anything at or below 40 gives 1 and anything at or above 70 gives
                // 0.
                targetDistance = Mathf.Clamp(targetDistance, _minTargetDistanceSqr, _maxTargetDistanceSqr) - _minTargetDistanceSqr;
                targetDistanceParam = 1f - (targetDistance / (_maxTargetDistanceSqr - _minTargetDistanceSqr));
            }

            Animator.SetFloat(_animationDistancePropertyID, targetDistanceParam);
        }

        // Outside visual simulation range the walking loop is silenced and the look and spin logic
        // below is skipped.
        if (NPC == null || NPC.InVisualSimulationRange == false)
        {
            _walkingLoop.Stop(0.0f);
            return;
        }

        // Simulated NPCs get the walking loop and a look target; non-simulated ones lose their
        // look target and may run the knockback spin.
        if (NPC.ShouldSimulate)
        {
            if (_currentAnimationSpeed > MinimumSpeedForWalkingLoop)
            {
                _walkingLoop.Play();
            }
            else
            {
                _walkingLoop.Stop(0.0f);
            }
            if (_lookAtTarget != null)
            {
                // Look priority: forced target, then the NPC's target (the player's head when the
                // target is the player), then the current point of interest.
                if (ForcedLookTarget != null)
                {
                    _lookAtTarget.LookTarget = ForcedLookTarget;
                }
                else if (NPC.Target != null)
                {
                    _lookAtTarget.LookTarget = NPC.Target.transform;
                    if (NPC.Target.GetComponent<PlayerController>() != null && PlayerController.Instance.HeadTransform != null)
                    {
                        _lookAtTarget.LookTarget = PlayerController.Instance.HeadTransform;
                    }
                }
                else
                {
                    _lookAtTarget.LookTarget = TransformOfInterest;
                }
            }
        }
        else
        {
            if (_lookAtTarget != null)
            {
                _lookAtTarget.LookTarget = null;
            }

            if (NPC.SpinsWhenStunned)
            {
                // Spins only while stunned, knocked back and not held by the player.
                bool shouldSpin = NPC.State == NPCState.Stunned && NPC.KnockedBack && !PlayerController.IsHolding(transform);
                if (shouldSpin && !_isSpinning)
                {
                    _spinBeginTime = Time.time;
                }

                if (shouldSpin)
                {
                    _isSpinning = true;

                    // Cubic decay over SpinDecayDuration: at 0 s the speed is 2500°/s; at 0.5 s
                    // the ratio is 0.5³ = 0.125, giving 360 + 2140 × 0.125 = 627.5°/s; from 1 s on
                    // it stays at 360°/s.
                    float spinRatio = 1f - Mathf.Min(1f, (Time.time - _spinBeginTime) / SpinDecayDuration);
                    spinRatio *= spinRatio * spinRatio;
                    transform.rotation *= Quaternion.AngleAxis(Mathf.Lerp(EndSpinSpeed, StartSpinSpeed, spinRatio) * Time.deltaTime, Vector3.up);
                }
                else
                {
                    _isSpinning = false;
                }

                // Keeps the animator's spin bool in step with the physical spin every frame.
                SetSpinning(_isSpinning);
            }

            // Non-simulated NPCs never play the walking loop.
            _walkingLoop.Stop(0.0f);
        }
    }
}
