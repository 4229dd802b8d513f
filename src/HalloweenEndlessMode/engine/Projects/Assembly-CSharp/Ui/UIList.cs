/*
 * Provides keyboard and controller navigation for a list of menu items, plus the event types the
 * list exchanges with those items. UIList keeps SelectionIndex into ListObjects. Update turns
 * pressed directions into axis values, and DoInput moves the selection after asking each target
 * with a cancellable UISelectAttemptEvent. DoVisualFeedback compares the selection with
 * _lastSelectionIndex to rescale, recolor and notify the old and new items, forwards a confirm
 * press as a UIClickEvent, and moves the indicator and scroll position. Selection attempts that
 * arrive through the event system go through OnUISelectAttempt, which applies the same checks and
 * feedback.
 */
using System.Collections.Generic;
using Melbetix.Core;
using Melbetix.Events;
using Melbetix.SuperLucky.Global;
using Melbetix.SuperLucky.Input;
using Melbetix.SuperLucky.Ui;
using Melbetix.SuperLucky.Utilities;
using Melbetix.Unity.Audio;
using UnityEngine;

/// <summary>
/// Sent to an item when it gains the highlight (Selected true) or loses it.
/// </summary>
public class UISelectEvent
{
    public UISelectEvent(GameObject target, bool selected)
    {
        Target = target;
        Selected = selected;
    }

    public GameObject Target { get; private set; }
    public bool Selected { get; private set; }
}

public class UIHoverEvent
{
    public UIHoverEvent(GameObject target)
    {
        Target = target;
    }

    public GameObject Target { get; private set; }
}

public class UIClickEvent
{
    public UIClickEvent(GameObject target)
    {
        Target = target;
    }

    public GameObject Target { get; private set; }
}

/// <summary>
/// Sent to an item before it becomes selected. A handler calls Cancel to refuse, and the list then
/// keeps its previous selection.
/// </summary>
public class UISelectAttemptEvent
{
    public UISelectAttemptEvent(GameObject target)
    {
        Target = target;
    }

    public GameObject Target { get; private set; }

    public bool Canceled { get; private set; }

    public void Cancel()
    {
        Canceled = true;
    }
}

/// <summary>
/// Sent to the selected item on strong horizontal input. Cancelling it stops the list from treating
/// that input as a column move.
/// </summary>
public class UIAttemptHorizontalInput
{
	public UIAttemptHorizontalInput(float input)
	{
		Input = input;
	}

	public float Input { get; private set; }

	public bool Canceled { get; private set; }

	public void Cancel()
	{
		Canceled = true;
    }
}

public class UIList : Element
{
    public GameObject SelectionIndicator;
    public bool IsHorizontal;
    public GameObject NavBackAction;
    public GameObject TitleObject;

    /// <summary>
    /// Number of items per column. When above zero, horizontal input jumps by this many indexes;
    /// otherwise it only wobbles.
    /// </summary>
    public int CountPerColumn;

    public int SelectionIndex = 0;

    [HideInInspector]
    public ExistenceLock ListNavigationLock;

    public UIWobble WobbleController;

    [SerializeField]
    protected bool _wobbleEvenIfSelectionUnchanged;
    public Vector3 WobbleOnStart;

    public bool ScrollToCenterObject;
    public Transform CenterReference;

    public Transform LayoutStart;
    public Vector3 LayoutOffset;

    [SerializeField]
    UiRemoveListItemOnPlatform _itemRemover;

    /// <summary>
    /// Minimum unscaled time between moves, so held input steps through the list instead of moving
    /// every frame.
    /// </summary>
    float _minDelayBetweenMove = 0.2f;
    float _lastMove;

    /// <summary>
    /// Latch so that one horizontal push gives one column move. It is cleared when the input falls
    /// below the threshold.
    /// </summary>
    bool _hadHorizontalInput;

    Camera _uiCamera;

    [SerializeField]
    bool _resetSelectedOnDisable;

    public float SelectionLerpSpeed = 8f;

    public Vector3 SelectionHoverOffset = Vector3.back;

    public float DefaultScale = 1f;
    public float SelectedScale = 1.5f;

    public List<GameObject> ListObjects = new List<GameObject>();

    public bool wrapInput = true;

    public Color SelectedColor = Color.white;
    public Color UnselectedColor = Color.black;
    public string ColorProperty = "_FaceColor";
    public string UnderlayProperty = "_UnderlayColor";

    /// <summary>
    /// Index the visuals were last applied for. A value of -1 means none, which forces the next
    /// feedback pass to highlight the current index.
    /// </summary>
    protected int _lastSelectionIndex = -1;

    public float WobbleMagnitude = 1f;
    public float ScrollLerpSpeed = 8f;

    private string _sfxChangeSelection = "ui_options_menu_select_Play";

    /// <summary>
    /// Axis values must exceed this magnitude to count. Update only feeds -1, 0 or 1, but DoInput
    /// can be called with other values.
    /// </summary>
    static float _inputThreshold = 0.8f;

    /// <summary>
    /// Replaces only the first matching entry, then re-sends the highlight event to the current
    /// selection.
    /// </summary>
    public void SwapListObject(GameObject oldObj, GameObject newObj)
    {
        for (int i = 0; i < ListObjects.Count; i++)
        {
            if (ListObjects[i] == oldObj)
            {
                ListObjects[i] = newObj;
                break;
            }
        }
        RefreshHighlight();
    }

	/// <summary>
	/// Places non-null items along LayoutOffset in LayoutStart's local space, using its rotation.
	/// Null entries are skipped without advancing the offset.
	/// </summary>
	public void DoLayout()
	{
        if (LayoutStart == null)
        {
            return;
        }
        Vector3 offset = Vector3.zero;
		for (int i = 0; i < ListObjects.Count; i++)
		{
            var obj = ListObjects[i];
            if (obj == null) {
                continue;
            }
			obj.transform.position = LayoutStart.TransformPoint(offset);
            obj.transform.rotation = LayoutStart.rotation;
			offset += LayoutOffset;
		}
    }

    public void UpdateCameraRect()
    {
        if (_uiCamera == null)
        {
            return;
        }
        GameConfiguration.UpdateCameraRect(_uiCamera);
    }

    protected void Wobble(Vector3 direction)
    {
        if (WobbleController == null)
        {
            return;
        }
        WobbleController.Wobble(direction * WobbleMagnitude);
    }

    GameObject GetItem(int index)
    {
        if (index >= 0 && index < ListObjects.Count)
        {
            return ListObjects[index];
        }
        return null;
    }

    /// <summary>
    /// Tweens a uniform scale from the current scale over 0.15 seconds with sine easing.
    /// Out-of-range or null items are ignored.
    /// </summary>
    void TweenTarget(int index, float scale)
    {
        GameObject go = GetItem(index);
        if (go == null)
        {
            return;
        }
        var initialScale = go.transform.localScale;
        Vector3 targetScale = new Vector3(scale, scale, scale);
        var tween = GenericTween.Create(go.transform, new GenericTween.TweenCallback((progress) =>
        {
            go.transform.localScale = Vector3.Lerp(initialScale, targetScale, progress);
        }), 0.15f, true);
        tween.ProgressConverter = HelperFunctions.CalculateSineLerpProgress;
    }

    /// <summary>
    /// Only sets the index; the visuals follow on the next DoVisualFeedback pass.
    /// </summary>
    public virtual void SetSelection(int idx)
    {
        SelectionIndex = idx;
    }

    public void SelectObject(GameObject go)
    {
        if (go == null)
        {
            return;
        }
        for (int i = 0; i < ListObjects.Count; i++)
        {
            if (ListObjects[i] == go)
            {
                SetSelection(i);
                break;
            }
        }
    }

    public void ResetLastSelected()
    {
        _lastSelectionIndex = -1;
    }

    void NotifyHighlight(int index, bool state)
    {
        GameObject go = GetItem(index);
        if (go == null)
        {
            return;
        }
        go.transform.SendEvent(new UISelectEvent(go, state));
    }

    public void RefreshHighlight()
    {
        NotifyHighlight(SelectionIndex, true);
    }

    public void Start()
    {
        _uiCamera = HelperFunctions.FindComponentInChildren<Camera>(transform);
        UpdateCameraRect();
        Wobble(WobbleOnStart);
        ListNavigationLock = new ExistenceLock(OnNavigationLockChanged);
        if (_itemRemover != null)
        {
            _itemRemover.RemoveFromList(this);
        }
        // Every item starts in the unselected colors. The title, reached through index -1, takes
        // the reverse pair with a full-alpha underlay.
        for (int i = 0; i < ListObjects.Count; i++)
        {
            SetColor(i, UnselectedColor, SelectedColor, true);
        }
        if (TitleObject != null)
        {
            SetColor(-1, SelectedColor, UnselectedColor, false);
        }
        Events.RegisterEventHandler<UISelectAttemptEvent>(OnUISelectAttempt);
        // Null entries are dropped after the coloring pass. The index steps back so the item that
        // shifts into the removed slot is still checked.
        for (int i = 0; i < ListObjects.Count; i++)
        {
            var obj = ListObjects[i];
            if (obj == null)
            {
                ListObjects.RemoveAt(i);
                i--;
                continue;
            }
        }
    }

    void OnEnable()
    {
        GameHook.SetFullscreenCursorVisibility(this, true);
        GameConfiguration.OnWindowResized += UpdateCameraRect;
		// Resetting to 0 would look unchanged if 0 was already highlighted, so the last index is
		// cleared to make the next feedback pass reapply the highlight.
		if (_resetSelectedOnDisable)
		{
			SetSelection(0);
            if (_lastSelectionIndex == 0)
            {
                ResetLastSelected();
            }
        }
    }

    void OnDisable()
    {
        GameHook.SetFullscreenCursorVisibility(this, false);
        // Unsubscribes so that a disabled list does not react to window resizes.
        GameConfiguration.OnWindowResized -= UpdateCameraRect;
    }

    void OnUISelectAttempt(UISelectAttemptEvent e)
    {
        // Ignores targets outside this list, and ignores attempts while the list lacks input focus
        // or navigation is locked.
        if (!ListObjects.Contains(e.Target) ||
            !GlobalInputManager.HasFocus(this) ||
            ListNavigationLock.IsLocked)
        {
            return;
        }
        int oldIdx = SelectionIndex;
        int newTargetIdx = ListObjects.IndexOf(e.Target);
        SetSelection(newTargetIdx);

        if (SelectionIndex != oldIdx &&
            !string.IsNullOrEmpty(_sfxChangeSelection))
        {
            MelbetixAudio.PostEvent(_sfxChangeSelection, null);
        }

        DoVisualFeedback();
    }

    /// <summary>
    /// Index -1 maps to the title object's materials. Other out-of-range indexes and null entries
    /// give null.
    /// </summary>
    InstancedMaterials GetInstancedMaterials(int index)
    {
        GameObject target = null;
		if (index < 0)
        {
            if (TitleObject != null)
            {
                return TitleObject.GetComponent<InstancedMaterials>();
            }
            return null;
		}
        if (index >= ListObjects.Count)
        {
            return null;
        }
        target = ListObjects[index];
        if (target == null)
        {
            return null;
        }
        return target.GetComponentInChildren<InstancedMaterials>();
    }

    protected void SetColor(int index, Color color, Color alternate, bool useHalfAlphaForUnderlay, bool forceInitializeMaterials = false)
    {
        var mat = GetInstancedMaterials(index);
        if (mat == null)
        {
            return;
        }
        mat.SetColor(ColorProperty, color, forceInitializeMaterials);
        Color underlay = alternate;
        // The underlay uses the alternate color. With the flag set its alpha is a quarter, so an
        // alternate alpha of 1 gives 0.25.
        if (useHalfAlphaForUnderlay)
        {
            underlay.a = alternate.a * 0.25f;
        }
        mat.SetColor(UnderlayProperty, underlay, forceInitializeMaterials);
    }

    void OnNavigationLockChanged(bool state)
    {
    }

    void Update()
    {
        ListNavigationLock.CheckLocks();
        if (!GlobalInputManager.HasFocus(this))
        {
            return;
        }
        if (NavBackAction)
        {
            // A Back or menu press is passed on as a click on the back action object.
            if (UIInputManager.Back.WasPressed ||
                UIInputManager.ShowMenu.WasPressed)
            {
                NavBackAction.transform.SendEvent(new UIClickEvent(NavBackAction));
            }
        }
        var yInput = 0f;
        var xInput = 0f;
        if (UIInputManager.Up.IsPressed)
        {
            yInput = 1f;
        }
        if (UIInputManager.Down.IsPressed)
        {
            yInput = -1f;
        }
        if (UIInputManager.Left.IsPressed)
        {
            xInput = -1f;
        }
        if (UIInputManager.Right.IsPressed)
        {
            xInput = 1f;
        }
        // A horizontal list swaps axes. Right (x 1) becomes y -1, which moves to the next index,
        // and Up becomes x 1, which is a column move.
        if (IsHorizontal)
        {
            var swap = yInput;
            yInput = -xInput;
            xInput = swap;
        }
        DoInput(xInput, yInput);
    }

    protected void DoInput(float xInput, float yInput)
    {
        if (!GlobalInputManager.HasFocus(this) || ListNavigationLock.IsLocked)
        {
            return;
        }
        if (Mathf.Abs(xInput) > _inputThreshold)
        {
            bool sendResult = true;
            GameObject item = GetItem(SelectionIndex);
            if (item != null)
            {
                var horizInput = new UIAttemptHorizontalInput(xInput);
                item.transform.SendEvent(horizInput);
                if (horizInput.Canceled)
                {
                    sendResult = false;
                }
            }
            // A horizontal move needs a fresh push and an uncanceled horizontal event from the
            // current item.
            if (!_hadHorizontalInput && sendResult)
            {
                _hadHorizontalInput = true;
                if (CountPerColumn > 0)
	            {
		            if (Time.unscaledTime > _lastMove + _minDelayBetweenMove)
		            {
						int oldIdx = SelectionIndex;
		                // Moves one column against the sign of x. With 4 per column and index 5, x
		                // 1 gives 1 and x -1 gives 9. Out-of-range targets only wobble.
		                int newIdx = SelectionIndex - System.Math.Sign(xInput) * CountPerColumn;
		                if (newIdx < 0 || newIdx >= ListObjects.Count)
		                {
		                    Wobble((IsHorizontal ? Vector3.right : Vector3.down) * Mathf.Sign(xInput));
		                }
		                else
		                {
		                    GameObject newItem = GetItem(newIdx);
			                if (newItem != null)
			                {
							    var attemptSelect = new UISelectAttemptEvent(newItem);
				                newItem.transform.SendEvent(attemptSelect);
				                if (!attemptSelect.Canceled)
				                {
								    SetSelection(newIdx);
								    if (SelectionIndex != oldIdx)
								    {
									    if (!string.IsNullOrEmpty(_sfxChangeSelection))
									    {
										    MelbetixAudio.PostEvent(_sfxChangeSelection, null);
									    }
								    }
							    }
							}
		                }
		            }
	            }
	            else
	            {
					Wobble((IsHorizontal ? Vector3.right : Vector3.down) * Mathf.Sign(xInput));
	            }
            }
        }
        else if (Mathf.Abs(xInput) < _inputThreshold)
        {
            _hadHorizontalInput = false;
        }

        if (Mathf.Abs(yInput) > _inputThreshold)
        {
            if (!UIBook.IsInstanceTurningOrDoingRoutine)
            {
                if (Time.unscaledTime > _lastMove + _minDelayBetweenMove)
                {
                    int prevSelect = SelectionIndex;
                    // Negative y steps forward, so Down on a vertical list goes from index 2 to 3.
                    if (yInput < 0)
                    {
                        SelectionIndex++;
                    }
                    else
                    {
                        SelectionIndex--;
                    }
                    bool wobbled = false;
                    // With wrapping, stepping before 0 goes to the last item and stepping past the
                    // end goes to 0, each with a wobble. Without wrapping, the clamp below holds
                    // the ends.
                    if (wrapInput)
                    {
                        if (SelectionIndex < 0)
                        {
                            wobbled = true;
                            SelectionIndex = ListObjects.Count - 1;
                        }
                        else if (SelectionIndex >= ListObjects.Count)
                        {
                            wobbled = true;
                            SelectionIndex = 0;
                        }
                        if (wobbled)
                        {
                            Wobble((IsHorizontal ? Vector3.up : Vector3.right) * Mathf.Sign(yInput));
                        }
                    }
                    // An index still outside the list is clamped and wobbled without asking the
                    // item. An in-range null item or a canceled attempt restores the previous
                    // index.
                    int index = Mathf.Clamp(SelectionIndex, 0, ListObjects.Count - 1);
                    if (SelectionIndex != index)
                    {
                        SetSelection(index);
                        Wobble((IsHorizontal ? Vector3.up : Vector3.right) * Mathf.Sign(yInput));
                    }
                    else
                    {
                        var item = GetItem(index);
                        if (item == null)
                        {
                            SetSelection(prevSelect);
                        }
                        else
                        {
                            UISelectAttemptEvent e = new UISelectAttemptEvent(item);
                            item.transform.SendEvent(e);
                            if (e.Canceled)
                            {
                                SetSelection(prevSelect);
                            }
                        }
                        if (SelectionIndex != prevSelect &&
                            !string.IsNullOrEmpty(_sfxChangeSelection))
                        {
                            MelbetixAudio.PostEvent(_sfxChangeSelection, null);
                        }
                    }
                    // Only vertical moves record the move time, and that time also gates column
                    // moves.
                    _lastMove = Time.unscaledTime;
                }
            }
        }
        DoVisualFeedback();
    }

    void DoVisualFeedback()
    {
        // Runs the change visuals only when the index differs from the last applied one, so a
        // selection that stays the same is not re-tweened each frame.
        if (_lastSelectionIndex != SelectionIndex)
        {
            SelectionChangedVisualFeedback(_lastSelectionIndex, SelectionIndex);
        }
        if (SelectionIndex >= 0 && SelectionIndex < ListObjects.Count)
        {
            GameObject item = ListObjects[SelectionIndex];
            if (item != null)
            {
                if (Melbetix.SuperLucky.Input.UIInputManager.Forward.WasPressed)
                {
                    item.transform.SendEvent(new UIClickEvent(item));
                }
                if (SelectionIndicator != null)
                {
                    // The indicator eases toward the item plus the hover offset turned by the
                    // item's rotation, using Game.SystemDeltaTime.
                    Vector3 targetPosition = item.transform.position + (item.transform.rotation * SelectionHoverOffset);
                    SelectionIndicator.transform.position = Vector3.Lerp(SelectionIndicator.transform.position, targetPosition, SelectionLerpSpeed * Game.SystemDeltaTime);
                }
                if (ScrollToCenterObject && CenterReference != null)
                {
                    // Shifts the list so the selected item moves toward CenterReference, by the
                    // gap between the reference and the item.
                    Vector3 targetPos = transform.position + CenterReference.transform.position - item.transform.position;
                    transform.position = Vector3.Lerp(transform.position, targetPos, ScrollLerpSpeed * Time.deltaTime);
                }
            }
        }
    }

    /// <summary>
    /// Unhighlights the old index first, then records and highlights the new one. Either side is
    /// skipped when its index is negative.
    /// </summary>
    protected virtual void SelectionChangedVisualFeedback(int unselectIndex, int selectIndex)
    {
        if (unselectIndex >= 0)
        {
            TweenTarget(unselectIndex, DefaultScale);
            SetColor(unselectIndex, UnselectedColor, SelectedColor, true);
            NotifyHighlight(unselectIndex, false);
        }
        _lastSelectionIndex = selectIndex;
        if (selectIndex >= 0)
        {
            TweenTarget(selectIndex, SelectedScale);
            SetColor(selectIndex, SelectedColor, UnselectedColor, false);
            NotifyHighlight(selectIndex, true);
        }
    }
}
