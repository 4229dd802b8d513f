/*
 * Two-state switch: the on and off listeners record a pending request, and the next Update sends
 * the matching trigger and stores the resulting state through CheckpointManager. Start reads the
 * stored state back into the pending request, so a reloaded switch re-sends its last state on its
 * first frame.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;

using Melbetix.SuperLucky._Old.Checkpoint;

[RequireComponent( typeof( Resettable ) )]
public class ResettableTriggerSwitch : Element
{
	/// <summary>
	/// Used both for the pending request and for the state that is stored per Resettable.
	/// </summary>
	class SwitchInfo
	{
		public bool Triggered;
		public bool SwitchOn;
	}

	[SharedTrigger( VisualLinkType.Trigger )]
	public string TriggerNameSwitchOn;
	[SharedTrigger( VisualLinkType.Trigger )]
	public string TriggerNameSwitchOff;
	[SharedTrigger( VisualLinkType.Trigger, true )]
	public string TriggerToSendSwitchOn;
	[SharedTrigger( VisualLinkType.Trigger, true )]
	public string TriggerToSendSwitchOff;

	private SwitchInfo _switchState = new SwitchInfo();
	/// <summary>
	/// Written by the listeners and by Start, consumed by Update; only its Triggered flag makes
	/// Update act.
	/// </summary>
	private SwitchInfo _neededSwitchState = new SwitchInfo();

	void Start()
	{
		var resettable = HelperFunctions.FindComponentUpwards<Resettable>( this, false );
		if( resettable == null )
		{
			gameObject.AddComponent<Resettable>();
		}

		if( !string.IsNullOrEmpty( TriggerNameSwitchOn ) )
		{
			SharedTrigger.Listen( this, OnTriggerSwitchOn, TriggerNameSwitchOn );
		}

		if( !string.IsNullOrEmpty( TriggerNameSwitchOff ) )
		{
			SharedTrigger.Listen( this, OnTriggerSwitchOff, TriggerNameSwitchOff );
		}

		var res = HelperFunctions.EnsureComponent<Resettable>( this );
		if( res != null )
		{
			SwitchInfo info = null;
			CheckpointManager.TryGetResetInfo( res, out info );
			// Copied only when the stored state was triggered, so a switch that never fired sends
			// nothing on start.
			if( info != null && info.Triggered )
			{
				_neededSwitchState.Triggered = info.Triggered;
				_neededSwitchState.SwitchOn = info.SwitchOn;
			}
		}
	}

	private void OnTriggerSwitchOn()
	{
		_neededSwitchState.Triggered = true;
		_neededSwitchState.SwitchOn = true;
	}
	private void OnTriggerSwitchOff()
	{
		_neededSwitchState.Triggered = true;
		_neededSwitchState.SwitchOn = false;
	}

	void Update()
	{
		if( _neededSwitchState.Triggered )
		{
			// Cleared first so each request causes one send; when several requests arrive before
			// one Update, the last SwitchOn value wins.
			_neededSwitchState.Triggered = false;

			_switchState.Triggered = true;
			_switchState.SwitchOn = _neededSwitchState.SwitchOn;
			if( _switchState.SwitchOn )
			{
				SharedTrigger.Send( this, TriggerToSendSwitchOn, gameObject, ClockworkTriggerType.Manual );
			}
			else
			{
				SharedTrigger.Send( this, TriggerToSendSwitchOff, gameObject, ClockworkTriggerType.Manual );
			}

			var resettable = HelperFunctions.FindComponentUpwards<Resettable>( this, false );
			if( resettable != null )
			{
				// Stores the _switchState object itself, so later Updates change the stored entry
				// in place; SetData also replaces it by type.
				CheckpointManager.SetResetInfo( resettable, _switchState );
			}
		}
	}
}
