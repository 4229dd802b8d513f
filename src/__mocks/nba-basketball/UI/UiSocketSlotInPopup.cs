/*
 * A popup that appears with a scale bloop and a wobble, can trigger an animation, then scales out
 * and deactivates itself. Start detaches it from its parent, records its scale and hides it. Show
 * or ShowPause reactivates it and runs ShowRoutine, whose timings come from the serialized delays.
 */
using UnityEngine;
using System.Collections;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Gameplay.Player;

namespace Melbetix.SuperLucky.Ui
{

  public class UiSocketSlotInPopup : MonoBehaviour
  {
    [SerializeField]
    private Animator _animator = null;
    [SerializeField]
    private GameObject _animatedVisual = null;

    [SerializeField]
    private UIWobble _wobbler = null;

    [SerializeField]
    private bool _detachFromParentOnStart = true;
    [SerializeField]
    private bool _showAbovePlayer = true;
    [SerializeField]
    private float _animationTriggerDelay = 1;
    [SerializeField]
    private float _deactivateDelay = 2;
    [SerializeField]
    private string _activateTrigger = "Activate";

    [SerializeField]
    private Vector3 _wobblerWobbleAmount = new Vector3(-15, 0, 0);


    [SerializeField]
    private Vector3 _hoverOffset = Vector3.up * 3;

    [SerializeField]
    private float _hideScale = 0.01f; // Scale to animate from
    [SerializeField]
    private float _bloopScale = 1.2f; // Scale to animate to before interpolating back to start scale
    [SerializeField]
    private float _scaleDuration = 0.35f; // ScaleTo duration for animating up and then back down
    private Vector3 _localScale; // holds transform.localScale for resetting after animating up and down

    void Start()
    {
      if (_detachFromParentOnStart)
        transform.SetParent(null, false);

      // The scale is recorded before hiding so that every tween returns to the authored scale.
      _localScale = transform.localScale;
      gameObject.SetActive(false);
    }

    public void ShowPause(bool show = true)
    {
      gameObject.SetActive(true);
      // Runs the sequence without the animator trigger or the animated visual.
      StartCoroutine(ShowRoutine(false));
    }
    public void Show()
    {
      gameObject.SetActive(true);
      StartCoroutine(ShowRoutine());
      // The position is set in the same call that starts the routine, so it is in place before any
      // frame renders.
      if (_showAbovePlayer && PlayerController.Instance != null)
        transform.position = PlayerController.Instance.transform.position + _hoverOffset;
    }

    /// <summary>
    /// Timeline with the default values: bloop at 0 s, animation trigger at 1 s, scale-out at 3 s
    /// and deactivation at 3.35 s. Each call starts another routine, so overlapping calls run side
    /// by side.
    /// </summary>
    private IEnumerator ShowRoutine(bool animate = true)
    {
      if (_animatedVisual != null)
        _animatedVisual.SetActive(false);

      ScaleTo.PlayTween(transform, _localScale, _hideScale, _bloopScale, _scaleDuration);

      if (_wobbler != null)
        _wobbler.Wobble(_wobblerWobbleAmount);

      yield return new WaitForSeconds(_animationTriggerDelay);

      if (_animator != null && animate)
        _animator.SetTrigger(_activateTrigger);
      if (_animatedVisual != null && animate)
        _animatedVisual.SetActive(true);

      yield return new WaitForSeconds(_deactivateDelay);

      // This is the second tween call, with false as its last argument. The wait of _scaleDuration
      // that follows lets it run its full length before the object is turned off.
      ScaleTo.PlayTween(transform, _localScale, _hideScale, _bloopScale, _scaleDuration, false);

      yield return new WaitForSeconds(_scaleDuration);

      gameObject.SetActive(false);
    }
  }
}
