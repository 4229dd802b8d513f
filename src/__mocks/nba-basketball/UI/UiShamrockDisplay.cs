/*
 * Shows the game-wide shamrock count in the hub and a per-level collected display everywhere else,
 * choosing by whether HubDoorsManager.Instance exists. The most recently started instance becomes
 * the static Instance and hides the previous one. The display is re-evaluated on start, on each
 * "after_load_level" event and on each pending swoosh. Pending swooshes are subtracted from the
 * shown count until NotifySwooshComplete plays the bloop.
 */
using Melbetix.SuperLucky.Gameplay;
using Melbetix.SuperLucky.Global;
using UnityEngine;
using TMPro;

namespace Melbetix.SuperLucky.Ui
{
  public class UiShamrockDisplay : MonoBehaviour
  {
    private static UiShamrockDisplay _instance;
    public static UiShamrockDisplay Instance { get { return _instance; } }

    [SerializeField]
    private Animator _animator;
    [SerializeField]
    private ParticleSystem _glowParticle;

    [Header("In Hub")]
    [SerializeField]
    private GameObject _inHubDisplay;
    [SerializeField]
    private TextMeshPro _collectedText;
    [SerializeField]
    private TextMeshPro _totalText;

    [Header("In Level")]
    [SerializeField]
    private GameObject _inLevelDisplay;

    /// <summary>
    /// Counts shamrocks already recorded as collected whose swoosh has not finished yet; the shown
    /// number lags behind by this amount.
    /// </summary>
    private int _pendingSwooshes = 0;

    // Use this for initialization
    void Start()
    {
      // A second display hides the first one instead of destroying it.
      if (_instance != null)
      {
        _instance.gameObject.SetActive(false);
      }
      _instance = this;

      gameObject.SetActive(true);

      ApplicationEvents.Node.RegisterEventHandler("after_load_level", OnLevelChanged);

      this.UpdateDisplayMode();
    }

    private void OnDestroy()
    {
      // This check means teardown does not need the events node to still exist.
      if (ApplicationEvents.HasInstance)
      {
        ApplicationEvents.Node.RemoveEventHandler("after_load_level", OnLevelChanged);
      }
    }

    public void AddPendingSwoosh()
    {
      _pendingSwooshes++;

      this.UpdateDisplayMode();
    }

    public void NotifySwooshComplete()
    {
      // The count never goes below zero, even when a completion arrives with nothing pending.
      if (_pendingSwooshes > 0)
        _pendingSwooshes--;

      if (this.ShowIfInHub())
      {
        if (_animator != null)
        {
          _animator.SetTrigger("PauseBloop");
          if (_glowParticle != null)
          {
            _glowParticle.Play();
          }
        }
      }
    }

    private void OnLevelChanged()
    {
      this.UpdateDisplayMode();
    }

    void OnScaleOutFinished()
    {
      this.gameObject.SetActive(false);
    }

    private void DisableVisual()
    {
      if (_animator != null)
        _animator.SetBool("ScaleOut", true);
    }


    private string NumberOfShamrocksCollectedInGame()
    {
      // Example: 12 collected with 2 swooshes still in flight shows 10.
      return (HubDoorsManager.CalculateTotalCollectedShamrocksInGame() - _pendingSwooshes).ToString();
    }

    private string NumberOfShamrocksInGame()
    {
      return HubDoorsManager.CalculateTotalPotentialShamrocksInGame().ToString();
    }

    private void UpdateText()
    {
      _collectedText.text = NumberOfShamrocksCollectedInGame();
      _totalText.text = NumberOfShamrocksInGame();
    }

    private bool ShowIfInHub()
    {
      var isInHub = (HubDoorsManager.Instance != null);
      if (_animator != null) { _animator.SetBool("Paused", isInHub); }
      // UpdateVisual activates the object again and fires the Changed trigger; only the text
      // refresh depends on the hub check.
      this.gameObject.SetActive(isInHub);

      this.UpdateVisual();

      if (isInHub)
      {
        UpdateText();
      }

      return isInHub;
    }

    private void UpdateDisplayMode()
    {
      var isInHub = ShowIfInHub();
      // The hub display and the level display are never active at the same time.
      _inHubDisplay.SetActive(isInHub);
      _inLevelDisplay.SetActive(!isInHub);
    }

    private void UpdateVisual()
    {
      gameObject.SetActive(true);

      foreach (var c in _inLevelDisplay.GetComponentsInChildren<UiCollectedItem>())
      {
        c.UpdateVisual();
      }

      // Animator triggers are only set while the object is active.
      if (_animator != null && this.gameObject.activeSelf)
      {
        _animator.SetTrigger("Changed");
      }
    }

    private void ShowInternal(bool show)
    {
      if (show)
      {
        UpdateVisual();
      }
    }

    private void ShowPauseInternal(bool show)
    {
      // In the hub, ShowIfInHub has already set Paused. Elsewhere, pausing shows the object, and
      // unpausing also fires Unpaused.
      if (ShowIfInHub())
      {
        return;
      }
      if (show)
      {
        gameObject.SetActive(true);
      }

      if (_animator != null)
      {
        _animator.SetBool("Paused", show);
        if (!show)
        {
          _animator.SetTrigger("Unpaused");
        }
      }
    }

    /// <summary>
    /// The static entry points do nothing when no live instance exists.
    /// </summary>
    public static void Show(bool show)
    {
      if (_instance != null)
      {
        _instance.ShowInternal(show);
      }
    }

    public static void ShowPause(bool show)
    {
      if (_instance != null)
      {
        _instance.ShowPauseInternal(show);
      }
    }
  }
}
