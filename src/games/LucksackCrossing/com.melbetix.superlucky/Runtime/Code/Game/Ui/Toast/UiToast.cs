/*
 * Shows one toast at a time through an Animator and queues further requests to show in arrival
 * order. The static Show forwards to the last instance that ran Awake. A request whose non-empty
 * id matches the toast on screen updates it in place, or is kept as pending content while the
 * toast is hidden or hiding. Any other request goes into a list of reusable slots ordered by a
 * rising counter. Each frame, Update reads the animator's integer state, times how long the toast
 * has been Visible and clears the BeVisible flag when that time is up. Once the animator is fully
 * Hidden, it shows the pending content or the oldest queued toast.
 */
using System.Collections.Generic;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace Melbetix.SuperLucky.Ui
{
  public class UiToast : MonoBehaviour
  {
    /// <summary>
    /// A reusable queue slot. An OrderNumber below zero marks it free, and Clear frees the slot but
    /// keeps its Id and Content.
    /// </summary>
    private class ToastData
    {
      public int OrderNumber { get; private set; }
      public string Id { get; private set; }
      public ToastContent Content { get; private set; }

      public void Clear()
      {
        OrderNumber = -1;
      }

      public void Initialize(int number, string id, ToastContent content)
      {
        OrderNumber = number;
        Id = id;
        Content = content;
      }
    }

    /// <summary>
    /// Cast straight from the animator's integer parameter, so the animator must use 0 for Hidden
    /// through 3 for Hiding.
    /// </summary>
    private enum VisibleState
    {
      Hidden,
      Showing,
      Visible,
      Hiding,
    }

    /// <summary>
    /// Set in Awake, and Show dereferences it, so a toast component must have woken before the
    /// first Show call.
    /// </summary>
    private static UiToast _instance;

    [SerializeField]
    private TextMeshPro _content;
    [SerializeField]
    private TextMeshPro _title;
    [SerializeField]
    private Image _image;
    [SerializeField]
    private GameObject _imagePanel;
    [SerializeField]
    private Animator    _animator;
    [SerializeField]
    private string      _beVisibleProperty = "BeVisible";
    [SerializeField]
    private string      _bloopTrigger      = "Bloop";
    [SerializeField]
    private string      _visibleStateProperty = "State";
    [SerializeField, Tooltip("If there's nothing else in the queue, wait this long before disappearing.")]
    private float _idleVisibilityTime = 5f;
    [SerializeField, Tooltip("If there's something else in the queue, wait this long before swapping.")]
    private float _multiVisibilityTime = 3f;

    private string _currentId;
    private List<ToastData> _toastData = new List<ToastData>();
    private ToastContent _pendingContent;
    private bool _hasPendingContent;
    private Coroutine _hideRoutine;
    /// <summary>
    /// Rising counter given to each new slot; the slot with the lowest number is shown next, which
    /// gives first-in, first-out order.
    /// </summary>
    private int _currentIndexNumber;
    /// <summary>
    /// Set while anything is queued or pending. Update looks for the next toast only when this is
    /// set, and UpdateVisible uses it to pick the shorter visibility time.
    /// </summary>
    private bool _hasToastData;
    private float _visibleBeginTime;
    private VisibleState _previousState;

    private void SetVisible(bool state)
    {
      if (_animator == null)
      {
        return;
      }

      _animator.SetBool(_beVisibleProperty, state);
    }

    private bool GetVisibleBool()
    {
      if (_animator == null)
      {
        return false;
      }

      return _animator.GetBool(_beVisibleProperty);
    }

    private VisibleState GetVisibleState()
    {
      return (VisibleState)_animator.GetInteger(_visibleStateProperty);
    }

    /// <summary>
    /// Returns false only when id is non-empty and equals the id on screen. Otherwise, a queued
    /// slot with the same non-empty id has its content replaced but keeps its place in line. A new
    /// request takes a free slot, or a newly added one, with the next order number. Null or empty
    /// ids never match, so each such request gets its own slot.
    /// </summary>
    private bool EnqueueIfNotActive(string id, ToastContent content)
    {
      if (!string.IsNullOrEmpty(id) &&
          id == _currentId)
      {
        return false;
      }

      int currIdx = -1;
      for (int i = 0; i < _toastData.Count; ++i)
      {
        ToastData data = _toastData[i];
        if (!string.IsNullOrEmpty(data.Id) &&
            data.Id == id)
        {
          currIdx = i;
          break;
        }
      }

      if (currIdx < 0)
      {
        ++_currentIndexNumber;
        ToastData open = null;

        for (int i = 0; i < _toastData.Count; ++i)
        {
          var curr = _toastData[i];
          if (curr.OrderNumber < 0)
          {
            open = curr;
            break;
          }
        }

        if (open == null)
        {
          open = new ToastData();
          _toastData.Add(open);
        }

        open.Initialize(_currentIndexNumber, id, content);
      }
      else
      {
        ToastData curr = _toastData[currIdx];
        curr.Initialize(curr.OrderNumber, id, content);
      }

      _hasToastData = true;
      return true;
    }

    private void SetContent(string id, ToastContent content)
    {
      _currentId = id;
      _hasPendingContent = false;

      if (_content != null)
      {
        _content.text = content.Content;
      }

      if (_title != null)
      {
        _title.text = content.Title;
      }

      if (_imagePanel != null)
      {
        _imagePanel.SetActive(content.Sprite != null);
      }

      if (content.Sprite != null &&
          _image != null)
      {
        _image.sprite = content.Sprite;
      }
    }

    private void TryTrigger(string trigger)
    {
      if (_animator == null || string.IsNullOrEmpty(trigger))
      {
        return;
      }

      _animator.SetTrigger(trigger);
    }

    private void Awake()
    {
      _instance = this;
    }

    private void UpdateVisible()
    {
      if (GetVisibleBool())
      {
        // Example: with the toast visible since 10s and more queued, the hide time is 13s; with
        // nothing queued, it is 15s.
        float hideTime = _visibleBeginTime;
        if (_hasToastData)
        {
          hideTime += _multiVisibilityTime;
        }
        else
        {
          hideTime += _idleVisibilityTime;
        }

        if (Time.unscaledTime > hideTime)
        {
          SetVisible(false);
        }
      }
    }

    /// <summary>
    /// Re-shows the current id with content that arrived for it while it was hiding, then checks
    /// whether any queued slots remain.
    /// </summary>
    private void UpdateHiddenWithPendingText()
    {
      SetContent(_currentId, _pendingContent);
      _hasPendingContent = false;
      SetVisible(true);

      _hasToastData = false;
      for (int i = 0; i < _toastData.Count; ++i)
      {
        if (_toastData[i].OrderNumber > 0)
        {
          _hasToastData = true;
          break;
        }
      }
    }

    /// <summary>
    /// Picks the used slot with the smallest order number; for numbers 4, 2 and 7 it takes the slot
    /// holding 2. More than one used slot means others remain after this one, so the flag stays
    /// set.
    /// </summary>
    private void UpdateHiddenNoPendingText()
    {
      int openCount = 0;
      int orderIndex = -1;
      int orderNumber = 0;

      _hasToastData = false;
      for (int i = 0; i < _toastData.Count; ++i)
      {
        ToastData data = _toastData[i];
        if (data.OrderNumber < 0)
        {
          continue;
        }

        if (orderIndex < 0 ||
            data.OrderNumber < orderNumber)
        {
          orderIndex = i;
          orderNumber = data.OrderNumber;
        }

        ++openCount;
      }

      if (openCount > 1)
      {
        _hasToastData = true;
      }

      if (orderIndex >= 0)
      {
        ToastData data = _toastData[orderIndex];
        SetContent(data.Id, data.Content);
        data.Clear();

        SetVisible(true);
      }
    }

    private void Update()
    {
      VisibleState newState = GetVisibleState();

      if (newState != _previousState)
      {
        _previousState = newState;

        // The start time is stamped only on the change into Visible, so the timeout counts from
        // when the show animation has finished.
        if (newState == VisibleState.Visible)
        {
          _visibleBeginTime = Time.unscaledTime;
        }
      }

      // The queue is served only when the animator is fully Hidden and the BeVisible flag is off,
      // so a toast that was just re-shown is not replaced before the animator leaves Hidden.
      if (newState == VisibleState.Visible)
      {
        UpdateVisible();
      }
      else if (_hasToastData &&
               newState == VisibleState.Hidden &&
               !GetVisibleBool())
      {
        if (!_hasPendingContent)
        {
          UpdateHiddenNoPendingText();
        }
        else
        {
          UpdateHiddenWithPendingText();
        }
      }
    }

    /// <summary>
    /// Queued requests return here. Only a repeat of the on-screen id goes further: while Hidden or
    /// Hiding, its content is stored as pending for Update; otherwise the text is swapped at once
    /// and the bloop trigger fires.
    /// </summary>
    private void ShowRawInternal(string id, ToastContent content)
    {
      if (EnqueueIfNotActive(id, content))
      {
        return;
      }

      VisibleState visibleState = GetVisibleState();
      if (visibleState == VisibleState.Hidden ||
          visibleState == VisibleState.Hiding)
      {
        _hasPendingContent = true;
        _pendingContent = content;
        _hasToastData = true;
      }
      else
      {
        SetContent(id, content);
        TryTrigger(_bloopTrigger);
      }
    }

    public static void Show(string id, ToastContent content)
    {
      _instance.ShowRawInternal(id, content);
    }
  }
}
