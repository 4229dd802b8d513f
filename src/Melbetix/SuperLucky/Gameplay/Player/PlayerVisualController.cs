/*
 * Runs its per-frame work in LateUpdate, after Update. It feeds horizontal speed and grounding
 * into the Animator and turns the model. The look direction comes, in order of priority, from a
 * lerp target, then from a direction set through SetLookDirection when UseExternalLookDirection is
 * on, otherwise from the controller's forward. Start waits one frame and asks GlobalEvents whether
 * to wave. If the wave plays, input is switched off until EndWavePrison is called.
 */
using System.Collections;
using Melbetix.SuperLucky.Utilities;
using Melbetix.Unity.Events;
using UnityEngine;
using UnityEngine.Rendering;

namespace Melbetix.SuperLucky.Gameplay.Player
{
    // The player's looks: drives its Animator from the controller, shows and hides its renderers, turns the model
    // toward a look direction, plays emotions, and holds the level-start wave until the first input.
    public class PlayerVisualController : MonoBehaviour
    {
        public enum Emotion
        {
            Default,
            Happy,
            Sad,
            Angry,
            Surprised
        }

        // Asked on GlobalEvents at level start; any listener may stop the wave.
        public class ShouldThePlayerReallyWave
        {
            public bool ShouldWave { get; private set; }

            public ShouldThePlayerReallyWave()
            {
                ShouldWave = true;
            }

            public void DoNotWave()
            {
                ShouldWave = false;
            }
        }

        public Animator Animator;
        public Transform PerchTransform;
        public GameObject DrawBehindEffect;
        public bool WaveOnLevelStart = true;
        public float LookLerpSpeed = 5f;
        public bool UseExternalLookDirection;
        public string NextLandEffect;
        /// <summary>
        /// Set once the level-start wave is over or skipped. Nothing in this class sets it back to
        /// false.
        /// </summary>
        public bool _HACKhasReceivedLevelStartEventORINPUTHACK;

        private Renderer[] _renderers;
        private Vector3 _lookDirection = Vector3.forward;
        private Vector3 _lookLerpTarget;
        /// <summary>
        /// While true, LateUpdate slerps toward _lookLerpTarget and ignores both the controller's
        /// forward and any external direction.
        /// </summary>
        private bool _hasLookLerpTarget;

        public PlayerController Controller { get; private set; }
        public ExistenceLock DrawBehindDisabler { get; private set; }
        public float CurrentAnimSpeed { get; private set; }
        public Emotion CurrentEmotion { get; private set; }
        public bool IsHidden { get; private set; }

        /// <summary>
        /// Rotations are applied to the Animator's transform, or to this object's transform when
        /// there is no Animator.
        /// </summary>
        private Transform Model
        {
            get { return Animator != null ? Animator.transform : transform; }
        }

        private void Awake()
        {
            Controller = GetComponentInParent<PlayerController>();
            if (Animator == null)
            {
                Animator = GetComponentInChildren<Animator>();
            }
            // Passing true includes inactive renderers, so Show, Hide and shadow changes also
            // reach parts that are switched off. Renderers added after Awake are not included.
            _renderers = GetComponentsInChildren<Renderer>(true);
            // The callback receives the lock state. The draw-behind effect is deactivated while
            // the state is true and reactivated when it turns false.
            DrawBehindDisabler = new ExistenceLock(locked =>
            {
                if (DrawBehindEffect != null)
                {
                    DrawBehindEffect.SetActive(!locked);
                }
            });
            _lookDirection = transform.forward;
        }

        private IEnumerator Start()
        {
            // Resuming a frame later lets other objects finish their Awake and Start, so
            // GlobalEvents listeners can be in place before the question is sent.
            yield return null;
            var question = new ShouldThePlayerReallyWave();
            // With no GlobalEvents instance nobody can answer, so ShouldWave stays true.
            if (GlobalEvents.HasInstance)
            {
                GlobalEvents.Node.SendEvent(question);
            }
            // The wave needs a controller with input, because input is what gets locked. If either
            // is missing, or any listener called DoNotWave, no wave plays and the flag is set at
            // once.
            if (WaveOnLevelStart && question.ShouldWave && Controller != null && Controller.Input != null)
            {
                SetAnimTrigger("Wave");
                // Input stays off until EndWavePrison runs. Nothing in this class calls it.
                Controller.Input.InputEnabled = false;
            }
            else
            {
                _HACKhasReceivedLevelStartEventORINPUTHACK = true;
            }
        }

        public void EndWavePrison()
        {
            // Calling this when no wave was started still sets the flag and turns input on.
            _HACKhasReceivedLevelStartEventORINPUTHACK = true;
            if (Controller != null && Controller.Input != null)
            {
                Controller.Input.InputEnabled = true;
            }
        }

        private void LateUpdate()
        {
            if (Controller == null)
            {
                return;
            }
            // Only horizontal local speed drives the Speed parameter. For example, a local
            // velocity of (3, -5, 4) gives 5, ignoring the fall.
            Vector3 velocity = Controller.LocalVelocity;
            velocity.y = 0f;
            CurrentAnimSpeed = velocity.magnitude;
            if (Animator != null)
            {
                Animator.SetFloat("Speed", CurrentAnimSpeed);
                Animator.SetBool("Grounded", Controller.MoveState == PlayerMoveState.Grounded);
            }

            if (_hasLookLerpTarget)
            {
                // Each frame closes the fraction LookLerpSpeed times dt of the remaining angle,
                // clamped to 1. At 5 and 60 fps that is about 8% per frame. The target stays
                // active until SetLookDirection, or a flat-zero SetLookForwardLerpTarget, clears
                // it.
                _lookDirection = Vector3.Slerp(_lookDirection, _lookLerpTarget, Mathf.Clamp01(LookLerpSpeed * Time.deltaTime));
            }
            else if (!UseExternalLookDirection)
            {
                // Without UseExternalLookDirection, this overwrites anything SetLookDirection
                // stored, so a direction set that way lasts only until the next LateUpdate.
                _lookDirection = Controller.transform.forward;
            }
            // The controller's own transform is never turned here. Near-zero directions are
            // skipped because LookRotation needs a non-zero vector.
            if (Model != Controller.transform && _lookDirection.sqrMagnitude > 0.001f)
            {
                Model.rotation = Quaternion.LookRotation(_lookDirection);
            }
        }

        public void SetLookDirection(Vector3 direction)
        {
            // The direction is flattened to the horizontal plane. A vertical or zero direction is
            // ignored, keeping both the old direction and any lerp target.
            direction.y = 0f;
            if (direction.sqrMagnitude > 0.001f)
            {
                _lookDirection = direction.normalized;
                _hasLookLerpTarget = false;
            }
        }

        public void SetLookForward(Vector3 forward)
        {
            SetLookDirection(forward);
            // The rotation is applied now instead of at the next LateUpdate. With no Controller
            // the comparison is against null, so the model is always rotated.
            if (Model != (Controller != null ? Controller.transform : null) && _lookDirection.sqrMagnitude > 0.001f)
            {
                Model.rotation = Quaternion.LookRotation(_lookDirection);
            }
        }

        public void SetLookForwardLerpTarget(Vector3 forward)
        {
            forward.y = 0f;
            // A zero or purely vertical vector turns the lerp off instead of setting a target.
            _hasLookLerpTarget = forward.sqrMagnitude > 0.001f;
            _lookLerpTarget = forward.normalized;
        }

        public void SetAnimTrigger(string trigger)
        {
            if (Animator != null && !string.IsNullOrEmpty(trigger))
            {
                Animator.SetTrigger(trigger);
            }
        }

        public void SetAnimBool(string name, bool value)
        {
            if (Animator != null && !string.IsNullOrEmpty(name))
            {
                Animator.SetBool(name, value);
            }
        }

        public void DoEmotion(Emotion emotion)
        {
            CurrentEmotion = emotion;
            // The trigger name is "Emotion_" plus the enum name, so Happy fires "Emotion_Happy".
            // The Animator's trigger names have to match.
            SetAnimTrigger("Emotion_" + emotion);
        }

        public void Landed()
        {
            // NextLandEffect is a one-shot extra trigger. It fires on the next landing, after
            // Land, and is then cleared.
            SetAnimTrigger("Land");
            if (!string.IsNullOrEmpty(NextLandEffect))
            {
                SetAnimTrigger(NextLandEffect);
                NextLandEffect = null;
            }
        }

        public void Show()
        {
            SetRenderersEnabled(true);
        }

        public void Hide()
        {
            SetRenderersEnabled(false);
        }

        private void SetRenderersEnabled(bool enabled)
        {
            // IsHidden follows the request even when no renderers were found.
            IsHidden = !enabled;
            for (int i = 0; i < _renderers.Length; i++)
            {
                if (_renderers[i] != null)
                {
                    _renderers[i].enabled = enabled;
                }
            }
        }

        public void SetRenderCharacterShadow(bool on)
        {
            for (int i = 0; i < _renderers.Length; i++)
            {
                if (_renderers[i] != null)
                {
                    _renderers[i].shadowCastingMode = on ? ShadowCastingMode.On : ShadowCastingMode.Off;
                }
            }
        }
    }
}
