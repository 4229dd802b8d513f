/*
 * Listens for every name in _allSharedTriggersReceived and sends _triggerToSend once each listed
 * name has arrived at least once, in any order. Received names accumulate and are never cleared.
 */
using Melbetix.SuperLucky.EditorHelpers;
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.Triggerable
{
	[AddComponentMenu("")]
	[Obsolete("Use SharedTriggerable instead")]
	public class SendTriggerOnAllTriggersReceived : MonoBehaviour
	{
		[SerializeField]
		string _triggerToSend;

		[SerializeField]
		[Header("Shared Triggers Received")]
		List<string> _allSharedTriggersReceived = new List<string>();

		List<string> _cumulativeSharedTriggersReceived = new List<string>();

		void Start()
		{
			for (int i = 0; i < _allSharedTriggersReceived.Count; ++i)
			{
				string trigger = _allSharedTriggersReceived[i];
				// trigger is declared inside the loop body, so each lambda captures its own name
				// and not the shared counter.
				Melbetix.Unity.Events.SharedTrigger.Listen(this, () => CumulativeTriggerReceived(trigger), trigger);
			}
		}

		void CumulativeTriggerReceived(string trigger)
		{
			if (_cumulativeSharedTriggersReceived.Contains(trigger) == false)
			{
				_cumulativeSharedTriggersReceived.Add(trigger);
			}

			// Once every name has arrived, each further listed trigger meets this test again and
			// resends. A duplicate name in the list keeps the counts from ever matching.
			if (_cumulativeSharedTriggersReceived.Count == _allSharedTriggersReceived.Count)
			{
				Melbetix.Unity.Events.SharedTrigger.Send(this, _triggerToSend, this.gameObject);
			}
		}
	}
}
