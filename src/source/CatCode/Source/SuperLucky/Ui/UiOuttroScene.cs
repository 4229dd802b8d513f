/*
 * Waits each frame until the camera motor reports ready and a player controller exists, then
 * clears the background to transparent black, pops in the button visual and starts the outro
 * sequence. The sequence locks the player in place and starts a fade to black that also dims the
 * god-ray glow. Once the fade ends, the logo and then the text pop in. In parallel it waits for
 * the progress key, then plays the press sound, activates the configured object, fires the logo
 * animator trigger and hands control back to the player.
 */
using System.Collections;
using UnityEngine;
using Melbetix.SuperLucky.Camera;
using Melbetix.SuperLucky.Effects;
using Melbetix.SuperLucky.Gameplay.Player;
using Melbetix.SuperLucky.PostProcess;
using Melbetix.Unity.Audio;

namespace Melbetix.SuperLucky.Ui
{
  public class UiOuttroScene : PlayerControlOverride
  {
    [SerializeField]
    Animator _logoAnimator;
    [SerializeField]
    GameObject _buttonVisual;
    [SerializeField]
    Renderer _background;
    [SerializeField]
    GameObject _toBloopLogo;
    [SerializeField]
    GameObject _toBloopText;
    [SerializeField]
    GameObject _objectToActivateOnButtonPress;
    [SerializeField]
    string _startTrigger = "Start";
    [SerializeField]
    string _buttonPressSound = "UI_Select";
    [SerializeField]
    float _bloopSpeed = 1f;
    [SerializeField]
    float _fadeSpeed = 1f;
    [SerializeField]
    float _waitBetweenBloopSpeed = 1f;

    /// <summary>
    /// Unity runs this Start as a coroutine. The wait is needed because TakePlayerControl reads
    /// PlayerController.Instance without a null check.
    /// </summary>
    IEnumerator Start()
    {
      while (CameraMotor.Instance == null ||
             !CameraMotor.Instance.ReadyToGo ||
             PlayerController.Instance == null)
      {
        yield return null;
      }
      SetBackgroundAlpha(0f);
      if (_buttonVisual != null)
      {
        ScaleTo.PlayTween(_buttonVisual.transform, _buttonVisual.transform.localScale, 0.1f, 1.2f, _bloopSpeed);
        _buttonVisual.SetActive(true);
      }
      StartCoroutine(OuttroSequence());
    }

    void TakePlayerControl()
    {
      var player = PlayerController.Instance;
      // Every lock and override is keyed by this component, so ReleasePlayerControl must pass the
      // same instance to remove them.
      player.VisualController.DrawBehindDisabler.AddLock(this);
      player.AddPositionLock(this);
      // Resets the state and horizontal velocity so the player cannot keep an in-progress jump or
      // drift while locked.
      player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
      player.SetXZVelocity(Vector3.zero);
      player.AddControlOverride(this);
      TakeControl();
    }

    private void ReleasePlayerControl()
    {
      var player = PlayerController.Instance;
      player.RemovePositionLock(this);
      player.RemoveControlOverride(this);
      player.SetXZVelocity(Vector3.zero);
      player.ForceStateAndJumpType(PlayerControllerState.Default, PlayerJumpType.None);
      // Clears any pending jump input so it is not acted on once control returns.
      player.Input.JumpDown = false;
    }

    void SetBackgroundAlpha(float alpha)
    {
      // This writes sharedMaterials, so every renderer using these materials also changes colour.
      for (var i = 0; i < _background.sharedMaterials.Length; i++)
      {
        _background.sharedMaterials[i].SetColor("_Color", new Color(0f, 0f, 0f, alpha));
      }
    }

    IEnumerator FadeInBlack()
    {
      var postProcess = UnityEngine.Camera.main.GetComponent<PostProcess.PostProcess>();
      var godRayGlow = postProcess != null ? postProcess.GodRayGlow : 0f;
      var duration = _fadeSpeed;

      var fadeIntensity = 0f;
      // Speed is the reciprocal of the duration: _fadeSpeed 2 gives 0.5 per second, so full black
      // after 2 s. Unscaled time keeps the fade running at timeScale 0.
      var fadeSpeed = 1f / duration;
      while (true)
      {
        fadeIntensity = Mathf.Min(1f, fadeIntensity + Time.unscaledDeltaTime * fadeSpeed);
        SetBackgroundAlpha(fadeIntensity);
        if (postProcess != null)
        {
          // Glow drops linearly from the value captured at the start: a starting 0.8 becomes 0.4
          // at half fade.
          postProcess.GodRayGlow = godRayGlow * (1f - fadeIntensity);
        }
        // The exit test comes after the writes, so the last frame applies full alpha and zero
        // glow.
        if (fadeIntensity >= 1f)
        {
          break;
        }
        yield return null;
      }

      if (_toBloopLogo != null)
      {
        ScaleTo.PlayTween(_toBloopLogo.transform, _toBloopLogo.transform.localScale, 0.01f, 1.2f, _bloopSpeed);
        _toBloopLogo.SetActive(true);
      }

      // Unlike the fade, these WaitForSeconds delays use scaled time.
      yield return new WaitForSeconds(_bloopSpeed);
      if (_waitBetweenBloopSpeed > 0)
      {
        yield return new WaitForSeconds(_waitBetweenBloopSpeed);
      }

      if (_toBloopText != null)
      {
        ScaleTo.PlayTween(_toBloopText.transform, _toBloopText.transform.localScale, 0.01f, 1.2f, _bloopSpeed);
        _toBloopText.SetActive(true);
      }
    }

    IEnumerator OuttroSequence()
    {
      TakePlayerControl();
      // The fade is started rather than yielded, so a key press can come before the fade or the
      // pop-ins have finished.
      StartCoroutine(FadeInBlack());

      while (!IsProgressKeyDown())
      {
        yield return null;
      }

      if (!string.IsNullOrEmpty(_buttonPressSound))
      {
        MelbetixAudio.PostEvent(_buttonPressSound, null);
      }

      if (_objectToActivateOnButtonPress != null)
      {
        _objectToActivateOnButtonPress.SetActive(true);
      }

      if (_logoAnimator != null && !string.IsNullOrEmpty(_startTrigger))
      {
        _logoAnimator.SetTrigger(_startTrigger);
      }

      // Control is released only after the press effects have been triggered.
      ReleasePlayerControl();
    }
  }
}
