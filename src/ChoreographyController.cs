/*
 * Plays queued choreographed events one at a time as coroutines. Update starts the front event
 * only while none is playing, and the playing flag stays set until that event's enumerator runs
 * out. Static helpers find the nearest controller upward from a component and enqueue onto it.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

public class ChoreographyController : Element
{
    private bool _playingEvent;

    private LinkedList<ChoreographedEvent> _events = new LinkedList<ChoreographedEvent>();

    public bool IsPlayingEvent { get { return _playingEvent; } }

    public int EventCount { get { return _events.Count; } }

    private IEnumerator PlayEventRoutine(ChoreographedEvent choreographedEvent)
    {
        _playingEvent = true;

        try
        {
            var yieldInstance = choreographedEvent.Play();
            if (yieldInstance == null)
            {
                choreographedEvent.Finish();
                _playingEvent = false;
                yield break;
            }

            // Each yielded value is passed through so Unity waits on it. Finish runs only if the
            // enumerator completes without throwing.
            while (yieldInstance.MoveNext())
                yield return yieldInstance.Current;

            choreographedEvent.Finish();

            _playingEvent = false;
        }
        finally
        {
            _playingEvent = false;
        }
    }

    private void OnDisable()
    {
        // Deactivating the object stops its coroutines, so the flag is cleared to let Update
        // resume the queue after reactivation. The interrupted event is not requeued.
        if (!gameObject.activeInHierarchy)
            _playingEvent = false;
    }

    private void Update()
    {
        if(!_playingEvent && _events.Count > 0)
        {
            var choreographedEvent = _events.First.Value;
            _events.RemoveFirst();
            StartCoroutine(PlayEventRoutine(choreographedEvent));
        }
    }

    /// <summary>
    /// Runs before every queued event but does not interrupt one already playing. Repeated calls
    /// put the newest event first.
    /// </summary>
    public void AddPriorityEvent(ChoreographedEvent choreographedEvent)
    {
        _events.AddFirst(choreographedEvent);
    }

    public void AddPriorityEvent(System.Func<IEnumerator> routine)
    {
        AddPriorityEvent(new ChoreographedEvent(routine));
    }

    public void AddEvent(ChoreographedEvent choreographedEvent)
    {
        _events.AddLast(choreographedEvent);
    }

    public void AddEvent(System.Func<IEnumerator> routine)
    {
        AddEvent(new ChoreographedEvent(routine));
    }

    /// <summary>
    /// Returns false when source is null or no controller is found upward from it; otherwise the
    /// routine goes to the back of that controller's queue.
    /// </summary>
    public static bool AddLast(System.Func<IEnumerator> routine, Component source)
    {
        if (source == null)
            return false;

        var choreographyController = HelperFunctions.FindComponentUpwards<ChoreographyController>(source, false);
        if (choreographyController == null)
            return false;

        choreographyController.AddEvent(routine);
        return true;
    }

    public static bool AddFirst(System.Func<IEnumerator> routine, Component source)
    {
        if (source == null)
            return false;

        var choreographyController = HelperFunctions.FindComponentUpwards<ChoreographyController>(source, false);
        if (choreographyController == null)
            return false;

        choreographyController.AddPriorityEvent(routine);
        return true;
    }
}
