/*
 * Drives a floating counter for shimmers and lives through fades, animator triggers and text
 * updates, with one live instance reachable through Instance. ShowNewShimmer, ShowNewLife,
 * ShowLife and ShowPause enter or refresh the display, and Update later fades out whatever has
 * been shown longer than FadeOutDelay. A life gain first shows the old total while the LifeAddText
 * tween runs, and BloopNewLifeAfterGain writes the real total when that tween completes. Each
 * delayed action checks the state or time before acting, since the display may have moved on
 * meanwhile.
 */
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Records;
using Melbetix.Unity.Debug;
using TMPro;
using UnityEngine;

// Displays information on the player's shimmers and lives totals. It operates as a state machine with a few useful things to notice:
// * It jumps right to the correct state when:
//  * Showing new shimmers; fade in, update any relevant text, go to ShowingShimmers
//  * Adding a life *from* shimmers; go to Hidden, fade in, go to ShowingLife (SEQUENCE CHOREOGRAPHERS! Do it!)
// * It processes some simple state transitions in Update; if nothing good is being shown, it goes to Hiding, then back to Hidden. If anything new is
//   shown, it becomes Hiding, then to the correct state.
public class UIPlayerHover : MonoBehaviour {

    public enum UIState {
        ShowingShimmers,
        ShowingLife,
        Hiding,
        Hidden
    }

    public static UIPlayerHover Instance { get; private set; }

    public bool OverrideExistingInstance;

    public Animator ShimmerAnimator;
    public Animator ShimmerTextAnimator;
    public Animator LifeAnimator;
    public Animator LifeTextAnimator;

    public float DefaultTimeToShow = 2.0f;

    public FlashColorController ShimmerFlashColorController;
    public FlashColorController LifeFlashColorController;
    public float           FadeInDuration = 0.15f;
    public float           FadeOutDuration = 0.35f;

    public float ShimmerTransitionFadeOutDuration = 0.15f;
    public float LifeShowFromShimmersDelay = 0.25f;

    public float FadeOutDelay = 2.0f;

    public float LifeAddYHeight = 0.75f;
    public float LifeAddDelay = 0.5f;

    public GameObject LifeMeshObject;
    public TextMeshPro ShimmerCountText;
    public TextMeshPro LifeCountText;
    public TextMeshPro LifeAddText;
    public int MaximumLifeDisplay = 99;

    public string LifeGainEffect = "Player/Level_Up_03";
    public string LifeShimmerTransitionEffect = "Items/LifeGainTransitionPrep";

    public float ShimmerScalePerShimmer = 0.2f;
    public float MaximumShimmerScale = 2.0f;

    private UIState _state = UIState.Hidden;
    /// <summary>
    /// Update measures FadeOutDelay from this, so callers that refresh without changing state reset
    /// it by hand.
    /// </summary>
    private float _lastStateChange = 0.0f;
    /// <summary>
    /// Grows by ShimmerScalePerShimmer per shimmer up to MaximumShimmerScale, and returns to 1 only
    /// once hiding completes: with 0.2 and 2.0, five shimmers reach the cap.
    /// </summary>
    private float _shimmerScale = 1.0f;
    private GenericTween.TweenInstance _lifeAddTween;
    /// <summary>
    /// These track the target of the last fade, not whether that fade has finished.
    /// </summary>
    private bool _shimmersVisible, _lifeVisible;
    private Vector3 _baseShimmerScale;
    /// <summary>
    /// Set only inside ShowPause, so BloopNewLifeAfterGain fires the Pause trigger instead of the
    /// normal bloop.
    /// </summary>
    private bool _doPauseBloop;
    private bool _isPaused;
    /// <summary>
    /// Holds the latest scheduled scale-out time; an earlier delayed check that sees a later value
    /// does nothing.
    /// </summary>
    private float _hideTime;

    /// <summary>
    /// The timestamp only moves on a real change, which is why same-state refreshes set
    /// _lastStateChange themselves.
    /// </summary>
    public UIState State { get { return _state; } private set {
        if (_state != value) {
            _state = value;
            _lastStateChange = Time.time;
        }
        } }

    /// <summary>
    /// Runs LifeShowFromShimmersDelay after a shimmer-caused life gain; if the display is still on
    /// lives, it fades shimmers out and runs the ordinary life bloop.
    /// </summary>
    public void OnShimmerTransitionFinish() {
        if (State == UIState.ShowingLife) {
            FadeShimmers(1.0f, 0.0f, ShimmerTransitionFadeOutDuration);
            BloopNewLife(false);
        }
    }

    private void SetLifeDisplay(int count) {
        if (LifeCountText == null) {
            return;
        }

        // Clamped for display only: with MaximumLifeDisplay 99, a total of 120 shows as 99.
        LifeCountText.text = Mathf.Min(MaximumLifeDisplay, count).ToString();
    }

    private void FadeShimmers(float from, float to, float duration) {
        if (ShimmerFlashColorController == null) {
            return;
        }

        ShimmerFlashColorController.FadeAlpha(from, to, duration);
        _shimmersVisible = to > 0.0f;
        if (ShimmerCountText != null) {
            ShimmerCountText.gameObject.SetActive(_shimmersVisible);
            if (!_shimmersVisible) {
                ShimmerCountText.transform.localPosition = Vector3.zero;
                ShimmerCountText.transform.localScale = Vector3.one;
            }
        }
    }

    private void FadeLife(float from, float to, float duration) {
        if (LifeFlashColorController == null) {
            return;
        }

        LifeFlashColorController.FadeAlpha(from, to, duration);
        _lifeVisible = to > 0.0f;
    }

    private void UpdateShimmerText(string newText = null) {
        if (ShimmerCountText != null) {
            // A null or empty argument falls back to the level's total coin count.
            if (string.IsNullOrEmpty(newText)) {
                newText = SuperLuckyRecordManager.Instance.LevelStats.TotalCoins.GetIntValue().ToString();
            }
            ShimmerCountText.text = newText;
        }
        if (ShimmerFlashColorController != null) {
            ShimmerFlashColorController.FlashColor();
        }
        if (ShimmerAnimator != null) {
            ShimmerAnimator.SetTrigger("Action");
        }
        if (ShimmerTextAnimator != null) {
            ShimmerTextAnimator.SetTrigger("Action");
        }
    }

    public void ShowNewShimmer() {
        switch(State) {
            case UIState.Hidden:
                FadeShimmers(0.0f, 1.0f, FadeInDuration);
                UpdateShimmerText();
                State = UIState.ShowingShimmers;
                break;
            case UIState.Hiding:
                // Mid-hide, the shimmers snap back to full alpha instead of fading in from zero.
                FadeShimmers(1.0f, 1.0f, 0.0f);
                UpdateShimmerText();
                State = UIState.ShowingShimmers;
                break;
            case UIState.ShowingShimmers:
                UpdateShimmerText();
                // Already showing shimmers, so only the text and the hide timer are refreshed.
                _lastStateChange = Time.time;
                break;
        }
        _shimmerScale = Mathf.Min(_shimmerScale + ShimmerScalePerShimmer, MaximumShimmerScale);
        if (ShimmerFlashColorController != null) {
            ShimmerFlashColorController.gameObject.transform.localScale = _baseShimmerScale * _shimmerScale;
        }
    }

    /// <summary>
    /// Shows the final life total: it marks any pending add tween canceled, then fires either the
    /// Pause trigger or the Action bloop with a scale-out scheduled for later. It also hides
    /// LifeAddText and flashes the life display.
    /// </summary>
    private void BloopNewLifeAfterGain() {
        if (_lifeAddTween != null) {
            _lifeAddTween.IsCanceled = true;
            _lifeAddTween = null;
        }
        if (LifeAnimator != null) {
            if (_doPauseBloop) {
                LifeAnimator.SetTrigger("Pause");
            } else {
                LifeAnimator.SetTrigger("Action");
                LifeAnimator.SetBool("ScaleOut", false);
                // Each call pushes _hideTime forward. With DefaultTimeToShow 2 and calls at t=0
                // and t=1, the check at t=2 sees 3 and skips, and the check at t=3 scales out
                // unless paused.
                _hideTime = Time.time + DefaultTimeToShow;
                HelperFunctions.DelayAction(this, () => {
                    if (!_isPaused && Time.time >= _hideTime) {
                        LifeAnimator.SetBool("ScaleOut", true);
                    }
                }, DefaultTimeToShow);
                EffectUtil.PlayEffect(LifeAnimator, LifeGainEffect);
            }
        }
        if (LifeAddText != null) {
            LifeAddText.gameObject.SetActive(false);
        }
        if (LifeFlashColorController != null) {
            LifeFlashColorController.FlashColor();
        }
        if (LifeTextAnimator != null) {
            LifeTextAnimator.SetTrigger("Action");
        }
        SetLifeDisplay(SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.GetIntValue());
    }

    private void LifeAddTweenCallback(float t) {
        if (LifeAddText != null) {
            // At t = 0.5 the text sits LifeAddYHeight above its origin, and at t = 0 or 1 it is
            // back at zero.
            LifeAddText.transform.localPosition = Vector3.up * Mathf.Sin(t * Mathf.PI) * LifeAddYHeight;
        }
    }

    /// <summary>
    /// The shimmer path defers the life display to OnShimmerTransitionFinish. The direct path fades
    /// lives in, shows the old total and starts the add tween that ends in BloopNewLifeAfterGain.
    /// </summary>
    private void BloopNewLife(bool causedByShimmers) {
        // do the bloop!
        if (LifeAnimator != null) {
            LifeAnimator.SetTrigger("Action");
            LifeAnimator.SetBool("ScaleOut", false);
        }

        if (causedByShimmers) {
            if (ShimmerFlashColorController != null) {
                UpdateShimmerText("100");
                EffectUtil.PlayEffect(ShimmerFlashColorController, LifeShimmerTransitionEffect);
            }
            if (ShimmerAnimator != null) {
                ShimmerAnimator.SetTrigger("Transition");
            }

            HelperFunctions.DelayAction(this, OnShimmerTransitionFinish, LifeShowFromShimmersDelay);
        } else {
            // set us up the fade
            switch (State) {
                case UIState.Hiding:
                    // Mid-hide, the life display snaps back to full alpha.
                    FadeLife(1.0f, 1.0f, 0.0f);
                    break;
                case UIState.ShowingLife:
                    // It only fades in again if the last life fade targeted zero.
                    if (!_lifeVisible) {
                        FadeLife(0.0f, 1.0f, FadeInDuration);
                    }
                    break;
                default:
                    FadeLife(0.0f, 1.0f, FadeInDuration);
                    break;
            }
            // Shows one fewer than the real total, so the gain appears when the tween completes:
            // with 5 lives, 4 shows first, then 5.
            SetLifeDisplay(SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.GetIntValue() - 1);

            // A newer gain replaces the pending tween; the old one is marked canceled before the
            // new one is stored.
            if (_lifeAddTween != null) {
                _lifeAddTween.IsCanceled = true;
            }
            if (LifeAddText != null) {
                LifeAddText.gameObject.SetActive(true);
                _lifeAddTween = GenericTween.Create(LifeAddText, LifeAddTweenCallback, LifeAddDelay);
                _lifeAddTween.OnComplete += BloopNewLifeAfterGain;
            }
        }
    }

    /// <summary>
    /// When showing, the pause bloop keeps the life display scaled in and _isPaused blocks pending
    /// scale-outs. When hiding, it scales the display out and lifts that block.
    /// </summary>
    public void ShowPause(bool show = true) {
        SetLifeDisplay(SuperLuckyRecordManager.Instance.ProfileStats.TotalLives.GetIntValue());
        if (show) {
            _doPauseBloop = true;
            _isPaused = true;
            BloopNewLifeAfterGain();
            if (LifeAnimator != null) {
                LifeAnimator.SetBool("ScaleOut", false);
            }
            _doPauseBloop = false;
        } else {
            if (LifeAnimator != null) {
                LifeAnimator.SetBool("ScaleOut", true);
            }
            _isPaused = false;
        }
    }

    public void ShowLife() {
        BloopNewLifeAfterGain();
    }

    public void ShowNewLife(bool causedByShimmers = false) {
        switch (State) {
            case UIState.Hidden:
                // A shimmer-caused gain fades shimmers in, not lives, because lives appear only
                // after the transition delay.
                if (causedByShimmers) {
                    FadeShimmers(0.0f, 1.0f, FadeInDuration);
                } else {
                    FadeLife(0.0f, 1.0f, FadeInDuration);
                }
                BloopNewLife(causedByShimmers);
                State = UIState.ShowingLife;
                break;
            case UIState.Hiding:
                if (causedByShimmers) {
                    FadeShimmers(1.0f, 1.0f, 0.0f);
                } else {
                    FadeLife(1.0f, 1.0f, 0.0f);
                }
                BloopNewLife(causedByShimmers);
                State = UIState.ShowingLife;
                break;
            case UIState.ShowingShimmers:
                // Only a direct gain clears the shimmers; a shimmer-caused one keeps them up for
                // the transition effect.
                if (!causedByShimmers) {
                    FadeShimmers(1.0f, 0.0f, FadeOutDuration);
                }
                BloopNewLife(causedByShimmers);
                State = UIState.ShowingLife;
                break;
            case UIState.ShowingLife:
                BloopNewLife(false);
                _lastStateChange = Time.time;
                break;
        }
    }

    /// <summary>
    /// Only the two showing states time out here; Hiding and Hidden are left to the delayed action
    /// below.
    /// </summary>
    void Update() {
        bool moveToHide = false;
        switch (State) {
            case UIState.ShowingShimmers:
                if (Time.time > _lastStateChange + FadeOutDelay) {
                    moveToHide = true;
                    FadeShimmers(1.0f, 0.0f, FadeOutDuration);
                }
                break;
            case UIState.ShowingLife:
                if (Time.time > _lastStateChange + FadeOutDelay) {
                    moveToHide = true;
                    FadeLife(1.0f, 0.0f, FadeOutDuration);
                }
                break;
        }
        if (moveToHide) {
            State = UIState.Hiding;
            // After the fade, the display becomes Hidden only if nothing re-entered a showing
            // state meanwhile, and the shimmer scale resets at that point.
            HelperFunctions.DelayAction(this, () => {
                if (State == UIState.Hiding) {
                    State = UIState.Hidden;
                    _shimmerScale = 1.0f;
                }
            }, FadeOutDuration);
        }
    }

    void Start() {
        // With OverrideExistingInstance, the newer instance disables the older one's object;
        // otherwise the newer one disables itself and stops here.
        if (Instance != null) {
            if (OverrideExistingInstance) {
                Instance.gameObject.SetActive(false);
            } else {
                gameObject.SetActive(false);
                return;
            }
        }
        Instance = this;

        if (ShimmerFlashColorController != null) {
            // Captured before any shimmer scaling, since ShowNewShimmer multiplies this base.
            _baseShimmerScale = ShimmerFlashColorController.transform.localScale;
        }

        // Both parts start transparent, and ShowPause(false) scales the life animator out and
        // clears the pause flag.
        FadeShimmers(0.0f, 0.0f, 0.0f);
        FadeLife(0.0f, 0.0f, 0.0f);

        ShowPause(false);
    }
}
