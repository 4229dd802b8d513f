/*
 * Holds a named request with a list of text options, stamped with Unity's game time at
 * construction. Choosing an option passes its index to the completion callback; Cancel only marks
 * the request inactive.
 */
using System;

namespace Melbetix.SuperLucky.Global
{
	public static class SimulatedRequests
	{
		public static PendingRequest CreateRequest<T>(string eventName, Action<T> callback, params T[] options)
		{
			return null;
		}

		public class PendingRequest
		{
			public PendingRequest(string eventName, string[] options, System.Action<int> onComplete)
			{
				IsActive = true;
				Name = eventName;
				CreationTime = UnityEngine.Time.time;

				Options = options;
				_onComplete = onComplete;
			}
			public string Name { get; private set; }
			public float CreationTime { get; private set; }
			public string[] Options { get; private set; }
			public int HoveredOption { get; set; }

			public bool IsActive { get; private set; }

			private System.Action<int> _onComplete;

			/// <summary>
			/// Does not call the completion callback, and SelectOption still works after it.
			/// </summary>
			public void Cancel()
			{
				IsActive = false;
			}

			/// <summary>
			/// The index is passed through unchecked against Options; with no callback, an error is
			/// logged instead.
			/// </summary>
			public void SelectOption(int index)
			{
				if (_onComplete != null)
				{
					_onComplete(index);
				}
				else
				{
					Melbetix.Unity.Debug.DebugMelbetix.LogErrorFormat("PendingEvent {0} @ {1} with options [{2}] has no OnComplete handler!", Name, CreationTime, string.Join(",", Options));
				}
			}
		}
	}
}
