/*
 * Adapts DelayedWorkAction so its work receives the time elapsed since the previous run, by
 * routing the base WorkCallback through DoTimedWork. Actions that share one TimeReference measure
 * from whichever of them ran last.
 */
using System;
using UnityEngine;
using Melbetix.Unity.Debug;

public class DelayedTimedWorkAction : DelayedWorkAction
{
    private TimeReference _timeReference;

    public DelayedTimedWorkAction(Component target, System.Action<float> work, TimeReference timeReference = null)
        : base(target, null, null)
    {
        if (timeReference == null)
        {
            timeReference = new TimeReference();
        }
        TimedWorkCallback = work;
        base.WorkCallback = DoTimedWork;
        _timeReference = timeReference;
    }

    public Action<float> TimedWorkCallback { get; set; }

    public void DoTimedWork()
    {

        float deltaTime;
        // LastUpdate starts at -1, so the first run uses the frame's deltaTime. After that, a
        // LastUpdate of 2.0 and a Time.time of 2.5 give 0.5.
        if (_timeReference.LastUpdate < 0)
        {
            _timeReference.LastUpdate = Time.time;
            deltaTime = Time.deltaTime;
        }
        else
        {
            deltaTime = Time.time - _timeReference.LastUpdate;
            _timeReference.LastUpdate = Time.time;
        }

        TimedWorkCallback(deltaTime);
    }

    public class TimeReference
    {
        public float LastUpdate = -1;
    }
}
