/*
 * Works out whether any unlock is still unseen and, if so, raises an UnlockUnseenEvent. The check
 * runs on every enable and on every DLC entitlement change. It asks the listed buttons first, and
 * only if none reports an unseen unlock does it try the hard-coded element ids.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using Melbetix.Events;
using Melbetix.SuperLucky.DownloadableContent;
using Melbetix.SuperLucky.Gameplay.Player;

namespace Melbetix.SuperLucky.UnlockTracking
{
    public class UnlockUnseenNotifier : Element
	{
		/// <summary>
		/// Carries no data; receiving it is the whole signal.
		/// </summary>
		public class UnlockUnseenEvent
		{

		}
		
		[Serializable]
		private struct WatchDlcElement
		{
			public string ElementId;
			public DownloadableContentStateManager.DlcPackageId DlcPackage;
		}

		[SerializeField]
		[Tooltip("UI elements to check if they have unseen unlocks (currently restricted to buttons)")]
		List<UIButton> _buttonsToCheck = new List<UIButton>();
		
		[SerializeField]
		[Tooltip("Prefer using _buttonsToCheck but if you're not able, you can hard-code element Ids in this list")]
		List<WatchDlcElement> _watchForDlcElementsUnseen = new List<WatchDlcElement>();

		IEnumerator SendUnlockUnseenEvent()
		{
			// Avoid triggering immediately, so that listeners can start listening
			yield return new WaitForEndOfFrame();
			
			this.SendEvent(new UnlockUnseenEvent());
		}
		
		void Awake()
		{
			// The handler sits on a static event, so OnDestroy must remove it or the event keeps
			// calling a destroyed component.
			DownloadableContentStateManager.OnEntitlementsChanged += TrySendUnseenEvent;
		}

		void OnDestroy()
		{
			DownloadableContentStateManager.OnEntitlementsChanged -= TrySendUnseenEvent;
		}

		void OnEnable()
		{
			TrySendUnseenEvent();
		}

		void TrySendUnseenEvent()
		{
			bool hasUnseen = false;

			foreach (var button in _buttonsToCheck)
			{
				if (button.HasUnseenUnlocks())
				{
					hasUnseen = true;
					break;
				}
			}

			if (!hasUnseen)
			{
				foreach (var watchElement in _watchForDlcElementsUnseen)
				{
					// An element counts as unseen only when its DLC package is not locked and it
					// has not seen its unlock; elements of locked packages are skipped.
					if (!UnlockableContentManager.Instance.IsDlcLocked(watchElement.DlcPackage)
					    && !UnlockableContentManager.Instance.HasElementSeenUnlock(watchElement.ElementId))
					{
						hasUnseen = true;
						break;
					}
				}
			}

			if (hasUnseen)
			{
				// Every positive check starts its own coroutine, so two checks in one frame send
				// two events.
				StartCoroutine(SendUnlockUnseenEvent());
			}
		}
	}
}
