/// <summary>
/// PlatformActionEvent carries an action type to listeners. TriggerOnPlatformAction subscribes to
/// it in Start and calls OnActionTrigger when the event's type equals its own nonzero ActionType,
/// limited by TriggersRemaining.
/// </summary>
public class PlatformActionEvent
{
	public PlatformActionType ActionType { get; private set; }

	public PlatformActionEvent(PlatformActionType actionType)
	{
		ActionType = actionType;
	}
}

public class TriggerOnPlatformAction : Element
{
	public PlatformActionType ActionType;

	/// <summary>
	/// A negative value means unlimited triggers. A positive value counts down once per match: with
	/// 2, two events fire, then 0 blocks the rest.
	/// </summary>
	public int TriggersRemaining = -1;

	protected virtual void OnPlatformAction(PlatformActionEvent e)
	{
		// An ActionType of zero never matches, so the trigger is off.
		if (ActionType != 0 && e.ActionType == ActionType)
		{
			if (TriggersRemaining > 0)
			{
				TriggersRemaining--;
			}
			else if (TriggersRemaining == 0)
			{
				return;
			}
			OnActionTrigger();
		}
	}

	protected virtual void OnActionTrigger()
	{
	}

	protected virtual void Start()
	{
		Events.RegisterEventHandler<PlatformActionEvent>(OnPlatformAction);
	}
}
