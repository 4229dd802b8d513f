/*
 * Shows or hides this object with bloop animations as its selection changes. The UISelectEvent
 * handler sets _highlight, and ManualUpdate copies it into _visualHighlight and starts a show or
 * hide coroutine on each change. A counter lets a newer coroutine cancel an older pending one.
 * While the book is turning or running a routine, the object can be hidden unless it, or the
 * linked component, is forced visible.
 */
using System.Collections;
using UnityEngine;

public class UIBloopOnSelect : Element, IManualUpdate
{
	public UIBloopOnSelect ForceVisibleIfOtherIsForcedVisible;
	public AnimationBloop.BloopMode InBloop = AnimationBloop.BloopMode.SpawnSpringy;
	public AnimationBloop.BloopMode OutBloop = AnimationBloop.BloopMode.Despawn;
	public float BloopInDelay = 0.35f;
	public float DeactivationDelay = 0.35f;
	public bool HideWhileBookIsDoingRoutine = false;
	public bool ForceVisible = false;

	private bool _highlight;
	private bool _visualHighlight;
	/// <summary>
	/// Incremented on every visual highlight change. A coroutine that finds a different value when
	/// it resumes has been superseded and exits without touching the object.
	/// </summary>
	private int _targetRoutine;
	private int _lastNoticedDifference;
	private bool _started;
	
	public void ManualUpdate()
	{
		// Does nothing until Start has read the initial highlight state.
		if(_started == false)
		{
			return;
		}
		if (HideWhileBookIsDoingRoutine)
		{
			bool shouldBeVisible = ForceVisible || (ForceVisibleIfOtherIsForcedVisible != null && ForceVisibleIfOtherIsForcedVisible.ForceVisible);
			if (shouldBeVisible == false && UIBook.IsInstanceTurningOrDoingRoutine)
			{
				if (_visualHighlight)
				{
                    _visualHighlight = false;
                    OnHighlightChanged();
                }
                return;
			}
        }
        if (_visualHighlight != _highlight)
		{
			_visualHighlight = _highlight;
			OnHighlightChanged();
		}
    }

	IEnumerator BloopInRoutine()
	{
		int routine = _targetRoutine;
		yield return new WaitForSeconds(BloopInDelay);
		// Shows the object only if it is still meant to be highlighted after the delay and no
		// later change has started another coroutine.
		if (!_visualHighlight || routine != _targetRoutine)
		{
			yield break;
		}
		gameObject.SetActive(true);
		AnimationBloop.DoBloop(this, InBloop);
	}

	IEnumerator BloopOutRoutine()
	{
		int routine = _targetRoutine;
		AnimationBloop.DoBloop(this, OutBloop);
		yield return new WaitForSeconds(DeactivationDelay);
		// The out animation plays at once, but the object is deactivated only if no later change
		// has reversed the highlight during the delay.
		if (_visualHighlight || routine != _targetRoutine)
		{
			yield break;
		}
		gameObject.SetActive(false);
	}

    void OnSelectionChanged(UISelectEvent e)
	{
		_highlight = e.Selected;
	}

	public void OnHighlightChanged()
	{
		_targetRoutine++;
		if (_visualHighlight)
		{
			StaticCoroutine.Do(BloopInRoutine());
		}
		else
		{
			StaticCoroutine.Do(BloopOutRoutine());
		}
	}

	void OnHighlightChangedEvent(UISelectEvent e)
	{
		_highlight = e.Selected;
	}

	void Start()
	{
		_started = true;
		Events.RegisterEventHandler<UISelectEvent>((e) => OnHighlightChangedEvent(e));
		// Both flags start equal to the stored highlight, so no show or hide animation plays at
		// startup.
		_highlight = _visualHighlight = UIStoreHighlightChanged.IsObjectHighlighted(gameObject);
		if (HideWhileBookIsDoingRoutine && UIBook.IsInstanceTurningOrDoingRoutine)
		{
			_visualHighlight = false;
		}
		if (!_visualHighlight)
		{
			gameObject.SetActive(false);
		}
	}
}
