/*
 * A button that restores the default bindings for player, global and UI input and then saves them,
 * ignoring repeated clicks.
 */
using UnityEngine;
using Melbetix.SuperLucky.Input;
using TMPro;

namespace Melbetix.SuperLucky.Ui
{
  public class UiResetKeyBindingOnClick : UIButton
  {
    [SerializeField]
    private TextMeshPro _label = null;

    private float _lastTimeReset = 0;
    private float _resetTimer = .25f;
    protected override void OnClick()
    {
      // Clicks within 0.25 s of the last accepted click are dropped; using unscaled time keeps
      // this working while the game is paused.
      if (Time.unscaledTime < _lastTimeReset + _resetTimer)
        return;
      _lastTimeReset = Time.unscaledTime;

      base.OnClick();

      PlayerInputManager.InitializeBindings();
      GlobalInputManager.InitializeBindings();
      UIInputManager.InitializeBindings();
      // Saving happens only after all three sets of bindings have been reset.
      GlobalInputManager.SaveBindings();
    }

  }
}
