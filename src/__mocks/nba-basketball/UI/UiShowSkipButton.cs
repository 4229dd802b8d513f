/*
 * A two-press skip: the first press of the progress key shows the prompt, and a later press starts
 * loading the configured level once.
 */
using Melbetix.SuperLucky;
using Melbetix.SuperLucky.Input;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui
{
  using Game = global::Game;
  public class UiShowSkipButton : MonoBehaviour
  {
    [SerializeField]
    private GameObject _buttonPrompt;

    [SerializeField]
    private string _levelToLoadTo;

    private int _timesPressed;
    /// <summary>
    /// Once this is set, further presses are ignored, so the load starts at most once.
    /// </summary>
    private bool _loadingLevel;

    void Start()
    {
      this._timesPressed = 0;
      this._loadingLevel = false;
    }

    void Update()
    {
      if (GlobalInputManager.IsProgressKeyDown && !this._loadingLevel)
      {
        if (this._timesPressed >= 1 && !this._loadingLevel)
        {
          this._loadingLevel = true;
          // The flag is still set when no level name is given, so later presses do nothing.
          if (!string.IsNullOrEmpty(this._levelToLoadTo))
          {
            StartCoroutine(Game.LoadLevelAsync(this._levelToLoadTo));
          }
        }
        this._timesPressed++;
        this._buttonPrompt.SetActive(true);
      }
    }
  }
}
