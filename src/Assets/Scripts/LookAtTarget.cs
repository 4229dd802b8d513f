/*
 * Turns a set of bones toward a look target in LateUpdate, after the Animator has posed them, and
 * fades the effect in and out. Start wraps each configured transform in a LookTransform, which
 * takes per-bone options from a HeadLookSettings component when one is present, and then resolves
 * links between the wrapped bones. Each frame LateUpdate chooses a look position: the target, the
 * last target position or a point straight ahead. It then moves every LookStrength toward 1 or 0
 * and calls LerpTo. LerpTo keeps its own smoothed rotation and blends it onto the bone by
 * LookStrength.
 */
using System;
using System.Collections.Generic;
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Gameplay.Player;
using UnityEngine;

public class LookAtTarget : MonoBehaviour {
  private class LookTransform {
    public LookTransform(Transform targetTransform, Transform lookForward, float lerpSpeed) {
      this.LerpSpeed = lerpSpeed;
      this.LookForward = lookForward;

      HeadLookSettings settings = targetTransform.GetComponent<HeadLookSettings>();
      if (settings != null) {
        this.LerpSpeed = settings.LerpSpeed;
        this.MaximumRotation = settings.MaximumRotation;
        this.UseLocalRotation = settings.UseLocalRotation;
        this.AllowZRotation = settings.AllowZRotation;
        this.UseEulerMask = settings.UseEulerMask;
        this.EulerMask = settings.EulerMask;
        this.LinkedTransform = settings.LinkedTransform;
        this.LinkRatio = settings.LinkRatio;
      }

      this.Target = targetTransform;
      this.TargetParent = targetTransform.parent;
      // The local rotation at construction is the rest pose that the MaximumRotation clamp
      // measures from, taken in the parent's current frame.
      _baseRotation = this.Target.localRotation;

      if (lookForward != null) {
        // Records the bone's rotation relative to its LookForward reference, so a rotation that
        // aims LookForward at the target can be turned into the rotation the bone needs.
        _offsetRotation = Quaternion.Inverse(lookForward.rotation) * this.Target.rotation;
      }
    }

    private Quaternion _realRotation = Quaternion.identity;
    private Quaternion _offsetRotation = Quaternion.identity;
    private Quaternion _baseRotation = Quaternion.identity;
    private Quaternion _tempRotation = Quaternion.identity;

    public Transform Target {
      get;
      private set;
    }

    public Transform TargetParent {
      get;
      set;
    }

    public Transform LookForward {
      get;
      private set;
    }

    public float LerpSpeed {
      get;
      private set;
    }

    public float MaximumRotation {
      get;
      private set;
    }

    public bool UseLocalRotation {
      get;
      private set;
    }

    public bool AllowZRotation {
      get;
      private set;
    }

    public bool UseEulerMask {
      get;
      private set;
    }

    public Vector3 EulerMask {
      get;
      private set;
    }

    public Transform LinkedTransform {
      get;
      private set;
    }

    public LookTransform LinkedLookTransform {
      get;
      set;
    }

    public float LinkRatio {
      get;
      private set;
    }

    public float LookStrength {
      get;
      set;
    }

    public void ResetRealRotation() {
      // Restarts smoothing from the bone's current pose, so gaining a new target does not blend
      // from an old stored rotation.
      this._realRotation = this.UseLocalRotation ? this.Target.localRotation : this.Target.rotation;
    }

    public void LerpTo(Vector3 lookPosition, float deltaTime) {
      if (this.Target != null) {
        Quaternion rotation;
        // A linked bone does not aim by itself; it copies the LookForward rotation of the bone it
        // is linked to. If that link was never resolved, the bone is left untouched.
        if (this.LinkedTransform != null) {
          if (this.LinkedLookTransform != null && this.LinkedLookTransform.LookForward != null) {
            rotation = this.LinkedLookTransform.LookForward.rotation;
          }
          else {
            return;
          }
        }
        else {
          rotation = Quaternion.LookRotation(lookPosition - this.Target.position);
        }
        rotation *= this._offsetRotation;

        // Any axis whose mask component is 0 keeps the bone's current world Euler angle; only the
        // nonzero axes follow the look rotation.
        if (this.UseEulerMask) {
          Vector3 mask = this.EulerMask;
          Vector3 current = this.Target.eulerAngles;
          Vector3 additive = rotation.eulerAngles;

          if (mask.x == 0) {
            additive.x = current.x;
          }
          if (mask.y == 0) {
            additive.y = current.y;
          }
          if (mask.z == 0) {
            additive.z = current.z;
          }
          rotation = Quaternion.Euler(additive);
        }

        if (this.UseLocalRotation && this.TargetParent != null) {
          // With UseLocalRotation, _realRotation is stored in the parent's space between frames.
          // It is brought into world space here and converted back at the end, so it follows the
          // parent as it moves.
          this._realRotation = this.TargetParent.rotation * this._realRotation;
        }
        if (this.MaximumRotation > 0 && this.TargetParent != null) {
          // Limits the aim to MaximumRotation degrees from the rest pose in the parent's current
          // frame. The smoothed result is clamped again below.
          rotation = Quaternion.RotateTowards(TargetParent.rotation * this._baseRotation, rotation, this.MaximumRotation);
        }

        if (this.LinkedTransform != null) {
          // For example, a LinkRatio of 0.5 takes the bone halfway from its smoothed rotation to
          // the linked rotation.
          rotation = Quaternion.Lerp(this._realRotation, rotation, this.LinkRatio);
        }

        // The blend factor is deltaTime times LerpSpeed, for example 0.016 × 8 ≈ 0.13 of the
        // remaining gap per frame. Quaternion.Lerp clamps the factor at 1.
        this._realRotation = Quaternion.Lerp(this._realRotation, rotation, deltaTime * this.LerpSpeed);

        if (this.MaximumRotation > 0 && this.TargetParent != null) {
          this._realRotation = Quaternion.RotateTowards(TargetParent.rotation * this._baseRotation, this._realRotation, this.MaximumRotation);
        }

        // Saves the world rotations along the link chain before this bone turns. If a linked bone
        // is a descendant, turning this bone would carry it along; the saved rotations are put
        // back after the turn.
        LookTransform linkedTransform = this.LinkedLookTransform;
        while (linkedTransform != null) {
          if (linkedTransform.Target != null) {
            linkedTransform._tempRotation = linkedTransform.Target.rotation;
          }
          linkedTransform = linkedTransform.LinkedLookTransform;
        }

        // LookStrength 0 leaves the animated pose as it is; 1 applies the full smoothed look
        // rotation.
        this.Target.rotation = Quaternion.Lerp(this.Target.rotation, this._realRotation, this.LookStrength);

        linkedTransform = this.LinkedLookTransform;
        while (linkedTransform != null) {
          if (linkedTransform.Target != null) {
            linkedTransform.Target.rotation = linkedTransform._tempRotation;
          }
          linkedTransform = linkedTransform.LinkedLookTransform;
        }

        if (this.UseLocalRotation && this.TargetParent != null) {
          _realRotation = Quaternion.Inverse(TargetParent.rotation) * _realRotation;
        }
      }
    }

    public void LerpToResetPosition(float progress) {
      this.Target.localRotation = Quaternion.Lerp(this._realRotation, this.Target.localRotation, progress);
    }
  }

  public Transform LookTarget;

  [NonSerialized]
  public bool IgnoreLookTarget;

  [SerializeField]
  protected Animator _animator;

  public float LerpSpeed = 8.0f;

  public float TargetReleaseDuration = 0.5f;
  public float TargetGainDuration = 0.5f;

  public bool AllowLinkedTransforms = true;

  [SerializeField]
  private List<Transform> _transforms = new List<Transform>();
  private readonly List<LookTransform> _lookTransforms = new List<LookTransform>();

  protected void Start() {
    if (this._animator == null) {
      this._animator = HelperFunctions.FindComponentInChildren<Animator>(this);
    }

    for (int i = 0; i < this._transforms.Count; i++) {
      Transform original = this._transforms[i];
      if (original != null) {
        // An optional child named "_LookForward" sets the aiming reference; without it, this
        // component's transform is used.
        Transform lookForward = original.Find("_LookForward");
        if (lookForward == null) {
          lookForward = this.transform;
        }
        LookTransform lookTransform = new LookTransform(original, lookForward, this.LerpSpeed);
        _lookTransforms.Add(lookTransform);
      }
    }

    // Scan for linked look transforms
    for (int i = 0; i < this._lookTransforms.Count; i++) {
      LookTransform current = this._lookTransforms[i];
      if (current.LinkedTransform == null) {
        continue;
      }

      for (int j = 0; j < this._lookTransforms.Count; j++) {
        if (i == j) {
          continue;
        }
        LookTransform linked = this._lookTransforms[j];
        if (current.LinkedTransform == linked.Target) {
          current.LinkedLookTransform = linked;
          break;
        }
      }
    }
  }

  protected virtual void LateUpdate() {
    bool hasTarget = this.LookTarget != null && !this.IgnoreLookTarget;

    if (hasTarget && this._animator != null && this._animator.enabled) {
      // A current state on layer 0 tagged "NoHeadLook" suspends looking for as long as that state
      // plays.
      if (this._animator.GetCurrentAnimatorStateInfo(0).IsTag("NoHeadLook")) {
        hasTarget = false;
      }
    }

    Vector3 position;
    // _hadTarget stays true from gaining a target until every LookStrength has faded to 0. Only
    // the first frame with a target resets the smoothed rotations.
    if (hasTarget && !this._hadTarget) {
      this._hadTarget = true;
      for (int i = 0; i < this._lookTransforms.Count; i++) {
        this._lookTransforms[i].ResetRealRotation();
      }
    }

    // LookTarget is still used while it is ignored or suppressed, so the bones keep facing it
    // while they fade out.
    if (this.LookTarget != null) {
      position = this.LookTarget.transform.position;
      this._lastLookPosition = position;
    }
    else if (this._hadTarget) {
      position = this._lastLookPosition;
    }
    else {
      // With no target now or during a fade-out, the bones aim at a point 100 units straight
      // ahead.
      position = this.transform.position + this.transform.forward * 100.0f;
    }

    bool incomplete = false;
    // Per-frame step for LookStrength. For example, a 0.5 s duration with a 0.02 s frame gives
    // 0.04, so a full fade takes 25 frames. A duration of 0 gives an infinite step, and
    // MoveTowards then jumps to the end at once.
    float strength = (1.0f / (hasTarget ? TargetGainDuration : TargetReleaseDuration) * Time.deltaTime);
    for (int i = 0; i < this._lookTransforms.Count; i++) {
      LookTransform targetTransform = this._lookTransforms[i];

      if (hasTarget) {
        // When links are not allowed, linked bones fade out while unlinked bones fade in.
        if (this.AllowLinkedTransforms || targetTransform.LinkedLookTransform == null) {
          targetTransform.LookStrength = Mathf.MoveTowards(targetTransform.LookStrength, 1.0f, strength);
          incomplete = true;
        }
        else {
          // Ignore this transform if we don't allow linked transforms.
          targetTransform.LookStrength = Mathf.MoveTowards(targetTransform.LookStrength, 0.0f, strength);
          if (targetTransform.LookStrength > 0) {
            incomplete = true;
          }
        }
      }
      else {
        targetTransform.LookStrength = Mathf.MoveTowards(targetTransform.LookStrength, 0.0f, strength);
        if (targetTransform.LookStrength > 0) {
          incomplete = true;
        }
      }

      targetTransform.LerpTo(position, Time.deltaTime);
    }

    // Once nothing is fading, the next target counts as newly gained and resets the smoothed
    // rotations again.
    if (!incomplete) {
      this._hadTarget = false;
    }
  }

  private Vector3 _lastLookPosition;
  private bool _hadTarget;
}
