/*
 * Delivers named clock ticks to receiver components and defines the tick and beat event objects. A
 * receiver looks up its clock controller in Start and subscribes to global ClockworkTickEvent.
 * Each event whose clock name matches is turned into a position within an ActionInterval-long
 * cycle, passed to DoMinorTick on every tick and to DoMajorTick when that position is zero.
 * Subclasses override those two hooks.
 */
using System;
using Melbetix;
using Melbetix.Unity.Events;
using Melbetix.Unity.Debug;
using UnityEngine;

public class ClockworkReceiver : Element
{
	/// <summary>
	/// Compared with each tick event's clock name ignoring case, and used in Start to fetch or
	/// create the controller.
	/// </summary>
	public string ClockName;
	public int ActionInterval = 1;
	public int TickOffset = 1;

	public ClockworkTimeController Controller { get; private set; }
	public bool FirstTickWasReceived { get; private set; }
	public int FirstTick { get; private set; }
	public int CurrentTick { get; private set; }

	void OnTick(ClockworkTickEvent e)
	{
		// Unity's overloaded equality makes a destroyed component compare equal to null, so a
		// handler still registered after destruction returns here.
		if (this == null)
		{
			return;
		}

		// Inactive objects skip ticks but stay registered.
		if (!gameObject.activeInHierarchy)
			return;

		if (e.ClockName.Equals(ClockName, StringComparison.OrdinalIgnoreCase))
		{
			Controller = e.Controller;
			// On the first tick we receive, we need to fixup some things because
			// we might have entered the level late.
			if( !FirstTickWasReceived )
			{
				FirstTickWasReceived = true;
				// FirstTick is fixed once from TickOffset: with TickOffset 1, ActionInterval 4 and
				// TotalTicks 9, tick is 8, localTick is 0 and a major tick runs.
				FirstTick = TickOffset;
			}

			int tick = e.TotalTicks - FirstTick;
			int localTick = tick % ActionInterval;
			// Spreads localTick over 0 to 1 across the cycle: with ActionInterval 4, localTick 0,
			// 1, 2, 3 gives 0, 1/3, 2/3, 1.
			float ratio = localTick / (ActionInterval - 1f);

			try
			{
				DoMinorTick(localTick, ratio);
			}
			catch (Exception ex)
			{
				DebugMelbetix.LogException(ex);
			}

			// Separate try blocks mean an exception from DoMinorTick is logged and DoMajorTick
			// still runs on the same tick.
			try
			{
				if (localTick == 0)
				{
					DoMajorTick();
				}
			}
			catch (Exception ex)
			{
				DebugMelbetix.LogException(ex);
			}
		}
	}

	protected virtual void DoMinorTick(int localTick, float ratio)
	{

	}

	protected virtual void DoMajorTick()
	{

	}

	protected virtual void Start()
	{
		// Controller is also replaced by the event's controller on every matching tick.
		Controller = ClockworkTimeController.GetOrCreateController( ClockName );
		GlobalEvents.Node.RegisterEventHandler<ClockworkTickEvent>(OnTick);
	}

	protected virtual void OnDestroy()
	{
		if (GlobalEvents.HasInstance)
		{
			// Unregisters so the destroyed component stops receiving ticks.
			GlobalEvents.Node.RemoveEventHandler<ClockworkTickEvent>(OnTick);
		}
	}
}

public class ClockworkTickEvent
{
	public ClockworkTickEvent(ClockworkTimeController controller)
	{
		Controller = controller;
	}

	public ClockworkTimeController Controller { get; private set; }
	/// <summary>
	/// ClockName and TotalTicks read the controller live, so they reflect its state when read, not
	/// when the event was built.
	/// </summary>
	public string ClockName { get { return Controller.ClockName; } }
	public int TotalTicks { get { return Controller.CurrentTick; } }
	public int LocalTick { get { return TotalTicks % ClockworkTimeController.NotesPerSequence; } }
}

public class ClockworkBeatEvent
{
	public ClockworkBeatEvent(ClockworkTimeController controller, BeatType beatType)
	{
		Controller = controller;
		Beat = beatType;
	}

	public ClockworkTimeController Controller { get; private set; }
	public string ClockName { get { return Controller.ClockName; } }
	public int TotalTicks { get; private set; }
	public int LocalTick { get; private set; }
	public BeatType Beat { get; private set; }

	/// <summary>
	/// Sets both counts together so LocalTick always equals TotalTicks modulo NotesPerSequence;
	/// until this is called both stay 0.
	/// </summary>
	public void SetTotalTicks(int total)
	{
		TotalTicks = total;
		LocalTick = TotalTicks % ClockworkTimeController.NotesPerSequence;
	}
}
