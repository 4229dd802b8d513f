/*
 * Collects undo callbacks and, on Undo, runs each in the order added, logging any exception so the
 * later callbacks still run, then empties the list.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UndoList : MonoBehaviour
{
	private List<Action> _undoList = new List<Action>();

	public void AddAction(Action action)
	{
		if (action != null)
			_undoList.Add(action);
	}

	public void Undo()
	{
		for (int i = 0; i < _undoList.Count; ++i)
		{
			try
			{
				_undoList[i]();
			}
			catch (Exception e)
			{
				Debug.LogException(e);
			}
		}
		_undoList.Clear();
	}
}
