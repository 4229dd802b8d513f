/*
 * Sends a trigger once after its listened trigger arrives, and stores that fact as a bool through
 * CheckpointManager. After a reload, Start reads the stored true back, so Update re-sends on the
 * first frame.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;

using Melbetix.SuperLucky._Old.Checkpoint;

[RequireComponent( typeof( Resettable ) )]
public class ResettableTrigger : Element
{
	[SharedTrigger( VisualLinkType.Trigger )]
	public string TriggerName;
	[SharedTrigger( VisualLinkType.Trigger, true )]
	public string TriggerToSend;

	private bool _triggered;
	private bool _needToTrigger;

	void Start()
	{
		var resettable = HelperFunctions.FindComponentUpwards<Resettable>( this, false );
		if( resettable == null )
		{
			gameObject.AddComponent<Resettable>();
		}

		if( !string.IsNullOrEmpty( TriggerName ) )
		{
			SharedTrigger.Listen( this, OnTrigger, TriggerName );
		}

		var res = HelperFunctions.EnsureComponent<Resettable>( this );
		if( res != null )
		{
			// Reads the boxed bool stored by Update; with nothing stored, _needToTrigger becomes
			// false.
			CheckpointManager.TryGetResetInfo( res, out _needToTrigger );
		}
	}

	private void OnTrigger()
	{
		_needToTrigger = true;
	}

	void Update()
	{
		if( _needToTrigger && !_triggered )
		{
			// Set before sending so later frames, or repeated incoming triggers, send nothing
			// more.
			_triggered = true;
			SharedTrigger.Send( this, TriggerToSend, gameObject, ClockworkTriggerType.Manual );

			var resettable = HelperFunctions.FindComponentUpwards<Resettable>( this, false );
			if( resettable != null )
			{
				CheckpointManager.SetResetInfo( resettable, _triggered );
			}
		}
	}
}
