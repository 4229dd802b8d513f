/*
 * Makes an object dance to the music clock and spin when the player touches it. Start records the
 * target's base local position and scale, then subscribes OnTick to the chosen beat. Each tick
 * picks the matching Tweens entry and tweens toward that entry's offset and scale, multiplied by
 * TotalTweenScale. OnPlayerEnter plays an effect and particles. If RotatesOnInteract is set, it
 * replaces any dance tween with a two-step spin chain. While that chain is held in _interactTween,
 * ticks are ignored until its completion handler clears it.
 */
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class TweenToMusic : TriggerOnPlayerTrigger
{
    [Serializable]
    public class TweenSettings
    {
        public Vector3 Position;
        public Vector3 Scale = Vector3.one;
    }

    /// <summary>
    /// Entries are indexed by the local tick number, and a tick at or beyond Count does nothing.
    /// </summary>
    public List<TweenSettings> Tweens = new List<TweenSettings>();

    public BeatType Beat;

    [Tooltip("Multiply the values of the tweens by this number.")]
    public float TweenScale = 1f;

    private float _globalTweenScale = 1f;

    public float TotalTweenScale
    {
        // For example, a TweenScale of 2 with the global factor at 1 doubles every offset and
        // every scale deviation.
        get { return TweenScale * _globalTweenScale; }
    }

    public float TweenDuration = 0.25f;

    public bool RotatesOnInteract;
    public Vector3 LocalRotationAxis = Vector3.up;
    public float InteractRotation = 720f;
    public float InteractDuration = 1f;
    public float InteractCooldown = 0.15f;
    public Vector3 InteractOffset = new Vector3();
    public Vector3 InteractScale = Vector3.one;

    public string InteractEffect;
    public ParticleSystem InteractParticleSystem;

    private AbstractGoTween _interactTween;
    private AbstractGoTween _danceTween;
    private Vector3 _basePosition;
    private Vector3 _baseScale;
    /// <summary>
    /// Time.time before which a new player entry is ignored.
    /// </summary>
    private float _nextInteract;

    // Optionally, rotate this other transform, not the one that actually has this behaviour.
    // Good for housing the child particle effects on the same object that's dancing.
    public Transform DancingTransform;

    // We may want to scale this separately from the transform itself, since scaling the object itself will scale where the audio comes from, and we don't want that.
    private Transform TargetTransform
    {
        get
        {
            if (DancingTransform != null)
            {
                return DancingTransform;
            }

            return transform;
        }
    }

    private void Start()
    {
        // All dance and spin targets are relative to these base values, which are captured once
        // here.
        _basePosition = TargetTransform.localPosition;
        _baseScale = TargetTransform.localScale;

        MusicClockSubscriber.On(this).AddCallback(this, OnTick, this.Beat);
    }

    void OnTweenComplete(AbstractGoTween tween)
    {
        _interactTween = null;
    }

    protected override void OnPlayerEnter(PlayerController player)
    {
        // _nextInteract only advances when RotatesOnInteract is set, so objects that don't rotate
        // play their effects on every entry.
        if (Time.time < _nextInteract) return;

        EffectUtil.PlayEffect(this, InteractEffect, false, false);

        if (InteractParticleSystem != null) InteractParticleSystem.Play();
        
        if (!RotatesOnInteract) return;
        
        _nextInteract = Time.time + InteractCooldown;

        if (_interactTween != null)
        {
            // Any spin still running is dropped, and the field is overwritten with the new chain
            // below.
            Go.removeTween(_interactTween);
        }

        if (_danceTween != null)
        {
            Go.removeTween(_danceTween);
            _danceTween = null;
        }
        // Each half takes half of InteractDuration and rotates relatively by half of
        // InteractRotation. With the defaults, that is 0.5 s and 360 degrees per half, 720 degrees
        // in total.
        var spin = new GoTween(TargetTransform, InteractDuration * 0.5f, new GoTweenConfig()
            .localEulerAngles(LocalRotationAxis * InteractRotation * 0.5f, true)
            .localPosition(_basePosition + InteractOffset * TotalTweenScale)
            .scale(Vector3.Scale(_baseScale, InteractScale))
            );

        // The second half finishes the rotation while easing position and scale back to the base
        // values.
        var revert = new GoTween(TargetTransform, InteractDuration * 0.5f, new GoTweenConfig()
            .localEulerAngles(LocalRotationAxis * InteractRotation * 0.5f, true)
            .localPosition(_basePosition)
            .scale(_baseScale)
            .setEaseType(GoEaseType.SineOut)
            );

        GoTweenChain chain = new GoTweenChain();
        chain.append(spin);
        chain.append(revert);

        // Storing the chain makes OnTick skip dance tweens until OnTweenComplete clears it.
        _interactTween = chain;
        chain.setOnCompleteHandler(OnTweenComplete);
        chain.play();
    }

    void OnTick(int localTick)
    {
        if (localTick >= Tweens.Count) return;
        
        // Dancing is suspended while a spin plays so the two tweens don't fight over the
        // transform.
        if (_interactTween != null) return;

        TweenSettings setting = Tweens[localTick];

        if (_danceTween != null)
        {
            // The previous dance tween is removed before starting a new one so only one drives the
            // transform at a time.
            Go.removeTween(_danceTween);
        }

        Vector3 scale = setting.Scale;

        // Only the deviation from one is scaled. For example, a Scale of (1.2, 1, 1) with a
        // TotalTweenScale of 0.5 gives (1.1, 1, 1).
        scale = Vector3.one + (scale - Vector3.one)*TotalTweenScale;

        _danceTween = Go.to(TargetTransform, TweenDuration, new GoTweenConfig()
            .localPosition(_basePosition + setting.Position * TotalTweenScale)
            .scale(Vector3.Scale(_baseScale, scale))
            .setEaseType(GoEaseType.SineOut)
            );
    }
}
