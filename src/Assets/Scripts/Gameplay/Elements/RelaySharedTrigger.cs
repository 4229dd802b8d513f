using UnityEngine;
using Melbetix.Unity.Events;
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Events;

public class RelaySharedTrigger : MonoBehaviour
{
	public GameObject Target;

	private LocalEvents _targetLocalEvents;
	private bool _triedForLocalEvents;
	
	public EventNode GetRelay()
	{
		if (Target != null)
		{
			//From the target we want its LocalEvents node, and will get nothing if we fail.
			
			if (_targetLocalEvents == null && !_triedForLocalEvents)
			{
				_triedForLocalEvents = true;
				_targetLocalEvents = Target.transform.FindLocalEvents();
			}
			
			if (_targetLocalEvents != null)
			{
				return _targetLocalEvents.Events;
			}
		}
		return null;
	}
}
