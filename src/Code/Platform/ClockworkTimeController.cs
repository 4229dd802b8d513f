/*
 * Keeps named clocks that add up frame time, either scaled deltaTime or unscaled real time, and
 * broadcast a tick on the global event node each time TickInterval passes, along with one beat
 * stream per BeatType at an interval scaled by BeatTypeHelpers.GetScale. A static registry maps
 * clock names to controllers, and GetOrCreateController creates one when it is missing. Awake
 * builds the beat tickers, Start creates the reused tick event and calls Reschedule, and
 * Reschedule zeroes every counter and start time.
 */
using UnityEngine;
using System.Collections.Generic;
using Melbetix.Unity.Events;

/// <summary>
/// Dispatches a ClockworkTickEvent every tickInterval.
/// </summary>
public class ClockworkTimeController : MonoBehaviour
{
	/// <summary>
	/// One beat stream; its single event object is reused, and its running total is updated before
	/// each send.
	/// </summary>
	class BeatTicker
	{
		public int CurrentTick;
		public float FullTickInterval;
		public float BeatInterval;
		public float CurrentTimeCounter;
		public BeatType Beat;
		ClockworkBeatEvent _beatEvent;

		public BeatTicker(BeatType beat, float tickInterval, ClockworkTimeController clock)
		{
			this.Beat = beat;
			Reschedule(tickInterval);
			_beatEvent = new ClockworkBeatEvent(clock, beat);
		}

		void SendTick()
		{
			CurrentTick++;
			_beatEvent.SetTotalTicks(CurrentTick);
			GlobalEvents.Node.SendEvent(_beatEvent);
		}

		public void Update(float deltaTime)
		{
			CurrentTimeCounter += deltaTime;
			// Fires at most once per frame and carries the remainder forward: with a BeatInterval
			// of 0.5, a counter of 0.45 plus a delta of 0.1 gives a tick and leaves 0.05.
			if (CurrentTimeCounter > BeatInterval)
			{
				CurrentTimeCounter -= BeatInterval;
				SendTick();
			}
		}

		public void Reschedule(float tickInterval)
		{
			this.FullTickInterval = tickInterval;
			this.BeatInterval = this.FullTickInterval * BeatTypeHelpers.GetScale(Beat);
			CurrentTimeCounter = 0;
			CurrentTick = 0;
		}
	}

	static Dictionary<string, ClockworkTimeController> _controllersByName = new Dictionary<string, ClockworkTimeController>();
	public const int NotesPerSequence = 4;

	public string ClockName;
	public float TickInterval = 1f;
	public bool Paused;
	public bool RealTime;

	public int CurrentTick { get; private set; }
	public float CurrentTimeCounter { get; private set; }
	public float RealTimeStart { get; private set; }
	public float GameTimeStart { get; private set; }

	float _lastRealTime;
	ClockworkTickEvent _tickEvent;
	List<BeatTicker> _tickers = new List<BeatTicker>();

	public float ClockTime { get { return RealTime ? ClockRealTime : ClockGameTime; } }
	public float ClockGameTime { get { return Time.time - GameTimeStart; } }
	public float ClockRealTime { get { return Time.realtimeSinceStartup - RealTimeStart; } }

	public static ClockworkTimeController GetOrCreateController(string name, out bool created)
	{
		ClockworkTimeController controller = null;

		// Unity's overloaded null check also catches a destroyed controller, which is then
		// replaced.
		if (!_controllersByName.TryGetValue(name, out controller) || controller == null)
		{
			controller = new GameObject("_ClockworkTimeController_" + name).AddComponent<ClockworkTimeController>();
			controller.ClockName = name;
			_controllersByName[name] = controller;
			created = true;
		}
		else
			created = false;

		return controller;
	}

	public static ClockworkTimeController GetOrCreateController( string name )
	{
		bool created;
		return GetOrCreateController( name, out created );
	}

	void SendTick()
	{
		CurrentTick++;
		GlobalEvents.Node.SendEvent( _tickEvent );
	}

	void Awake()
	{
		// AddComponent runs Awake before GetOrCreateController sets ClockName, so created
		// controllers are registered there instead, and only names set in the scene register here.
		if (!string.IsNullOrEmpty(ClockName))
		{
			_controllersByName[ClockName] = this;
		}

		foreach (BeatType beat in System.Enum.GetValues(typeof(BeatType)))
		{
			var ticker = new BeatTicker(beat, TickInterval, this);
			_tickers.Add(ticker);
		}
	}

	void Start()
	{
		_tickEvent = new ClockworkTickEvent( this );
		Reschedule(TickInterval);
	}

	public void Reschedule( float tickInterval )
	{
		CurrentTick = 0;
		this.TickInterval = tickInterval;
		CurrentTimeCounter = 0;
		RealTimeStart = Time.realtimeSinceStartup;
		GameTimeStart = Time.time;
		_lastRealTime = RealTimeStart;

		foreach (BeatTicker ticker in _tickers)
		{
			ticker.Reschedule(tickInterval);
		}
	}

	void Update()
	{
		if( Paused || Game.IsSimulationStopped )
			return;

		float updateTime;
		// In real-time mode the elapsed time is measured against the last unpaused frame, which
		// ignores timeScale.
		if( RealTime )
			updateTime = Time.realtimeSinceStartup - _lastRealTime;
		else
			updateTime = Time.deltaTime;

		_lastRealTime = Time.realtimeSinceStartup;
		foreach (BeatTicker ticker in _tickers)
			ticker.Update(updateTime);
		CurrentTimeCounter += updateTime;
		if( CurrentTimeCounter > TickInterval )
		{
			CurrentTimeCounter -= TickInterval;
			SendTick();
		}
	}
}
