/*
 * Shows the player's coin total and animates changes: a change of 0 or 1 appears at once, while
 * larger ones count over a short, capped time as the display swells with the size of the change.
 * One static instance receives calls through Show and ShowPause; a later instance either stands
 * down or, with _overrideExistingInstance, hides the earlier one. At start and after each level
 * load, it reads profile coins in the hub and level coins elsewhere, and hides when neither is
 * available. Counting runs on unscaled time.
 */
using UnityEngine;
using Melbetix.SuperLucky.Records;
using Melbetix.SuperLucky.Global;
using Melbetix.Unity.Audio;

namespace Melbetix.SuperLucky.Ui
{
  public class UiPlayerCoinDisplay : MonoBehaviour
  {
    static UiPlayerCoinDisplay _instance;

    [SerializeField]
    bool _overrideExistingInstance;
    [SerializeField]
    TMPro.TMP_Text _text;
    [SerializeField]
    Animator _animator;
    [SerializeField]
    string _animatorTriggerName = "Changed";
    [SerializeField]
    string _pauseAnimatorBoolName = "Paused";
    [SerializeField]
    string _tickSound;
    [SerializeField]
    string _tickDecreaseSound;
    [SerializeField]
    float _tickRate = 10;
    [SerializeField]
    float _tickDurationPerCoin = 0.1f;
    [SerializeField]
    float _maximumTickDuration = 0.5f;
    [SerializeField]
    float _scalePerCoinCount = 0.1f;
    [SerializeField]
    float _maximumScale = 2f;
    [SerializeField]
    int _maximumCoinCount = 9999999;

    [SerializeField]
    GameObject _hubIcon;
    [SerializeField]
    GameObject _levelIcon;

    [SerializeField]
    UICoinFlyoff _purchaseAmountFlyoff;

    int _animatorTriggerID;
    float _lastShow;
    Vector3 _initialScale;

    float _startCountTime;
    float _endCountTime;

    int _startCountValue;
    int _endCountValue;
    int _lastTickValue;
    float _toTick;

    Vector3 _baseScale;
    bool _endPurchaseFlyoff;
    bool _playTickDecreaseSound;

    public static UiPlayerCoinDisplay Instance
    {
      get { return _instance; }
    }

    /// <summary>
    /// Does nothing until an instance has started. count is the new total and delta the change that
    /// produced it.
    /// </summary>
    public static void Show(int count, int delta, bool playTickDecreaseSound = false)
    {
      if (_instance == null)
      {
        return;
      }
      _instance._playTickDecreaseSound = playTickDecreaseSound;
      _instance.ShowInternal(count, delta);
    }

    public static void ShowPause(bool show = true)
    {
      if (_instance == null)
      {
        return;
      }
      _instance.ShowPauseInternal(show);
    }

    /// <summary>
    /// Prints _lastTickValue rather than count, so callers set that field first. Totals above
    /// _maximumCoinCount show as the cap with a plus sign, e.g. 9999999+.
    /// </summary>
    void SetText(int count)
    {
      if (_text == null)
      {
        return;
      }
      if (_lastTickValue > _maximumCoinCount)
      {
        _text.text = _maximumCoinCount + "+";
      }
      else
      {
        _text.text = _lastTickValue.ToString();
      }
    }

    /// <summary>
    /// Showing activates the object; hiding leaves it active and fires Unpaused.
    /// </summary>
    public void ShowPauseInternal(bool show = true)
    {
      transform.localScale = _baseScale;
      if (show)
      {
        gameObject.SetActive(show);
      }

      SetText(_lastTickValue);
      if (_animator != null)
      {
        _animator.SetBool(_pauseAnimatorBoolName, show);
        if (!show)
        {
          _animator.SetTrigger("Unpaused");
        }
      }
    }

    /// <summary>
    /// Deactivates only when no count sequence is pending, meaning the end time is cleared or has
    /// passed.
    /// </summary>
    void OnScaleOutFinished()
    {
      if (_endCountTime <= 0 || Time.unscaledTime >= _endCountTime)
      {
        gameObject.SetActive(false);
      }
    }

    /// <summary>
    /// A delta of 0 also cancels any running sequence. Otherwise the value counts: with the
    /// defaults, count 120 and delta 20 give min(0.1 * 20, 0.5) = 0.5 s from 100 to 120. A change
    /// that arrives mid-sequence keeps the start time, restarts from the shown value and extends
    /// the end, never past now plus the maximum duration.
    /// </summary>
    void ShowInternal(int count, int deltaCount)
    {
      if (!gameObject.activeSelf)
      {
        transform.localScale = _baseScale;
      }
      gameObject.SetActive(true);

      var inHub = GameConfiguration.IsInHub;
      if (_levelIcon != null)
      {
        _levelIcon.SetActive(!inHub);
      }
      if (_hubIcon != null)
      {
        _hubIcon.SetActive(inHub);
      }

      if (deltaCount == 0)
      {
        _startCountTime = 0;
        _endCountTime = 0;
      }

      if (deltaCount == 1 || deltaCount == 0)
      {
        _endCountValue = count;
        DoTick(count);
      }
      else
      {
        _endCountValue = count;

        var absDelta = Mathf.Abs(deltaCount);
        var tickDuration = Mathf.Min(_tickDurationPerCoin * absDelta, _maximumTickDuration);
        if (Time.unscaledTime < _endCountTime)
        {
          _endCountTime = Mathf.Min(_endCountTime + tickDuration, Time.unscaledTime + _maximumTickDuration);
          _startCountValue = _lastTickValue;
        }
        else
        {
          _startCountTime = Time.unscaledTime;
          _endCountTime = _startCountTime + tickDuration;
          _startCountValue = _endCountValue - deltaCount;
          DoTick(_startCountValue);
        }
      }
    }

    /// <summary>
    /// An instance that finds one already registered and may not override it deactivates and
    /// returns before subscribing to level loads.
    /// </summary>
    void Start()
    {
      _baseScale = transform.localScale;
      _animatorTriggerID = Animator.StringToHash(_animatorTriggerName);

      if (_instance != null)
      {
        if (_overrideExistingInstance)
        {
          _instance.gameObject.SetActive(false);
        }
        else
        {
          gameObject.SetActive(false);
          return;
        }
      }

      _instance = this;
      ApplicationEvents.Node.RegisterEventHandler("after_load_level", OnLevelChanged);

      OnLevelChanged();
    }

    /// <summary>
    /// A delta of 0 makes the refreshed total appear at once, with no count animation.
    /// </summary>
    void OnLevelChanged()
    {
      if (SuperLuckyRecordManager.IsProfileLoaded)
      {
        RecordStatManager.Stat coinStat = null;
        if (GameConfiguration.IsInHub)
        {
          coinStat = SuperLuckyRecordManager.Instance.ProfileStats.TotalCoins;
        }
        else if (SuperLuckyRecordManager.Instance.LevelStats != null)
        {
          coinStat = SuperLuckyRecordManager.Instance.LevelStats.TotalCoins;
        }

        if (coinStat != null)
        {
          ShowInternal(coinStat.GetIntValue(), 0);
          return;
        }
      }

      gameObject.SetActive(false);
    }

    /// <summary>
    /// The falling sound plays only if the last Show asked for it.
    /// </summary>
    void DoTick(int count)
    {
      if (count - _lastTickValue > 0)
      {
        MelbetixAudio.PostEventAt(_tickSound, transform.position, null);
      }
      else if (_playTickDecreaseSound)
      {
        MelbetixAudio.PostEventAt(_tickDecreaseSound, transform.position, null);
      }
      _lastTickValue = count;

      SetText(count);
      if (_animator != null)
      {
        _animator.SetTrigger(_animatorTriggerID);
      }
    }

    /// <summary>
    /// The peak is 1 + |delta| * _scalePerCoinCount, capped at _maximumScale. With the defaults, a
    /// delta of 20 would reach 3 and is held at 2, giving 1.5 at progress 0.5.
    /// </summary>
    void ScaleForCount(int deltaCount, float progress)
    {
      transform.localScale = _baseScale * Mathf.Lerp(
        1f,
        Mathf.Min(1f + Mathf.Abs(deltaCount) * _scalePerCoinCount, _maximumScale),
        progress);
    }

    /// <summary>
    /// Clearing the end time means Update calls this only once per sequence. A flyoff end requested
    /// through EndPurchaseFlyoff takes effect here.
    /// </summary>
    void FinishSequence()
    {
      _endCountTime = _startCountTime = 0;
      _toTick = 0;

      DoTick(_endCountValue);
      ScaleForCount(_endCountValue - _startCountValue, 1f);

      _endCountValue = _startCountValue = 0;

      if (_endPurchaseFlyoff)
      {
        _endPurchaseFlyoff = false;
        if (_purchaseAmountFlyoff != null)
        {
          _purchaseAmountFlyoff.EndFlyoff(false);
        }
      }
    }

    /// <summary>
    /// _toTick gains _tickRate per second, so with the default 10 the shown value steps about ten
    /// times a second toward the point alpha has reached.
    /// </summary>
    void Update()
    {
      if (Time.unscaledTime < _endCountTime)
      {
        var alpha = (Time.unscaledTime - _startCountTime) / (_endCountTime - _startCountTime);

        _toTick += _tickRate * Time.unscaledDeltaTime;
        if (_toTick >= 1f)
        {
          _toTick -= 1;
          var toValue = Mathf.RoundToInt(Mathf.Lerp(_startCountValue, _endCountValue, alpha));
          DoTick(toValue);
          ScaleForCount(toValue - _startCountValue, alpha);
          MelbetixAudio.PostEventAt(_tickSound, transform.position, null);
        }
      }
      else if (_endCountTime > 0)
      {
        FinishSequence();
      }
    }

    void OnDestroy()
    {
      if (ApplicationEvents.HasInstance)
      {
        ApplicationEvents.Node.RemoveEventHandler("after_load_level", OnLevelChanged);
      }
    }

    public void StartPurchaseFlyoff(int amount)
    {
      if (_purchaseAmountFlyoff != null)
      {
        _purchaseAmountFlyoff.ShowFlyoff(amount);
      }
    }

    /// <summary>
    /// Only flags the flyoff; FinishSequence ends it when a count sequence completes.
    /// </summary>
    public void EndPurchaseFlyoff()
    {
      if (_purchaseAmountFlyoff != null && _purchaseAmountFlyoff.IsShowing)
      {
        _endPurchaseFlyoff = true;
      }
    }

    /// <summary>
    /// Acts on the static instance, whichever object it is called on: it ends the old flyoff with
    /// true, hides the old display, then activates and refreshes the new one.
    /// </summary>
    public void SwapInstance(UiPlayerCoinDisplay newInstance)
    {
      if (newInstance == null || newInstance == _instance)
      {
        return;
      }

      if (_instance != null)
      {
        if (_instance._purchaseAmountFlyoff != null)
        {
          _instance._purchaseAmountFlyoff.EndFlyoff(true);
        }
        _instance.gameObject.SetActive(false);
      }

      _instance = newInstance;
      _instance.gameObject.SetActive(true);
      _instance.OnLevelChanged();
    }
  }
}
