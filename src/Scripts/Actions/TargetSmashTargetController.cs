/*
 * Represents one target in the smash minigame. SetState turns it between its back (Bad) and its
 * front (Good) with a rotation tween. Damage on a Good target reports a hit to the minigame, while
 * damage on a Bad target hurts the player. The global boss phase event chooses which GoodFaces
 * object is shown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.Interactions;
using Melbetix.Unity;
using Melbetix.Unity.Events;
using UnityEngine;

public class TargetSmashTargetController : Element
{
    public enum FaceState
    {
        Empty,
        Good,
        Bad
    }

    public GameObject BadFace;
    public List<GameObject> GoodFaces = new List<GameObject>();
    public TargetSmashMinigameController Minigame;
    public int TimesToFlash = 2;
    public float FlashHoldDuration = 0.15f;
    public float FlashDelay = 0.25f;
    public LightSequenceController LightController;
    public float TweenDuration = 0.35f;
    public string SuccessEffect = "Enemy/GlorpEyeExplode";
    public string SuccessEffect2 = "BallMatch_Score";
    public string FailureEffect = "Shameful Failure";

    private Quaternion _initialRotation;
    private FaceState _state;

    public FaceState State
    {
        get
        {
            return _state;
        }
    }

    private void OnDamage(DamageInteractionEvent e)
    {
        if (State == FaceState.Good)
        {
            EffectUtil.PlayEffect(this, SuccessEffect);
            EffectUtil.PlayEffect(this, SuccessEffect2);
            if (Minigame != null)
            {
                Minigame.OnTargetHit();
            }
        }
        else if (State == FaceState.Bad)
        {
            EffectUtil.PlayEffect(this, FailureEffect);
            // SetState maps Empty to Bad, so on a target that is already Bad this call returns
            // without changing anything.
            SetState(FaceState.Empty);
            // The damage event is sent through the player's events, with this target as its
            // source.
            PlayerController.Instance.Events.SendEvent(new DamageInteractionEvent(this, DamageType.Default));
        }
    }

    private void OnBossPhaseChange(BossPhaseChangedEvent e)
    {
        ShowFaces(e.NewPhase);
    }
    
    public void SetState(FaceState newState)
    {
        // Only two states are ever stored, because Empty is folded into Bad.
        if (newState == FaceState.Empty) newState = FaceState.Bad;
        if (_state == newState) return;

        // The rotation depends on the old state. Leaving Bad turns the target to its initial
        // rotation (the front); leaving Good turns it 180 degrees around y to the back.
        var targetRotation = (_state == FaceState.Empty || _state == FaceState.Bad) ? _initialRotation : (_initialRotation * Quaternion.AngleAxis(180, Vector3.up));
        _state = newState;
        Go.to(transform, TweenDuration, new GoTweenConfig().localRotation(targetRotation));
        if (_state == FaceState.Good && LightController != null)
        {
            LightController.Flash(TimesToFlash, FlashHoldDuration, FlashDelay);
            // After the flashes, the light controller returns to its sequence. With the defaults
            // that happens after (0.15 + 0.25) × 2 = 0.8 s.
            LightController.DelayAction(LightController.Sequence, (FlashHoldDuration + FlashDelay) * TimesToFlash);
        }
    }

    private void ShowFaces(int index)
    {
        // An out-of-range index leaves the shown faces as they are.
        if (index < 0 || index >= GoodFaces.Count) return;
        for (int i = 0; i < GoodFaces.Count; ++i)
        {
            var face = GoodFaces[i];
            if (face == null) continue;
            face.SetActive(i == index);
        }
    }
    private void Start()
    {
        Events.RegisterEventHandler<DamageInteractionEvent>(OnDamage);
        GlobalEvents.Node.RegisterEventHandler<BossPhaseChangedEvent>(OnBossPhaseChange);
        _initialRotation = transform.localRotation;
        // The initial rotation is the front, so turning 180 degrees at start shows the back,
        // matching the Bad state.
        transform.localRotation *= Quaternion.AngleAxis(180, Vector3.up);
        _state = FaceState.Bad;
        ShowFaces(0);
        
    }
}
