/*
 * Tags an element with a quest item's asset name in Awake, then registers it with Receptacle in
 * Start and unregisters it on destroy.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.QuestSystem
{
	public class QuestItemAttachment : Element
	{
		protected void Awake()
		{
			// With no item assigned, the tag keeps whatever value it already had.
			if (this._questItem != null)
			{
				this.QuestItemTag = this._questItem.name;
			}
		}

		private void Start()
		{
			Receptacle.Receptacle.AddRemoveActivatorObject(this, true);
		}

		private void OnDestroy()
		{
			Receptacle.Receptacle.AddRemoveActivatorObject(this, false);
		}

		[HideInInspector]
		public string QuestItemTag;

		[SerializeField]
		private QuestItem _questItem;
	}
}
