/*
 * Shows one level's progress. RefreshUI writes the record's highest collected primary count into
 * TotalPrimaryText and turns each collectable's Target on or off, depending on whether the record
 * reports an item with that collectable's Name as collected.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

public class UILevelInfo : MonoBehaviour
{
	[Serializable]
	public class UniqueCollectable
	{
		public string Name;
		public GameObject Target;
	}

	public string LevelName;
	public ShadowText TotalPrimaryText;

	private LevelProgressionRecord _levelProgress;

	public List<UniqueCollectable> UniqueCollectables = new List<UniqueCollectable>();

	private void Start()
	{
		throw new NotImplementedException("This class is no longer used. If needed, re-implement with the new system.");
    }

	void RefreshUI()
	{
		TotalPrimaryText.SetText(_levelProgress.MaximumCollectedPrimary.ToString());
		for (int i = 0; i < UniqueCollectables.Count; i++)
		{
			var col = UniqueCollectables[i];
			// Each entry is matched to the record by its Name string, so a Name that differs from
			// the record's item name leaves its Target hidden.
			col.Target.SetActive(_levelProgress.HasCollectedItem(col.Name));
		}
	}
}
