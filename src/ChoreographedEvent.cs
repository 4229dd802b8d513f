/*
 * Wraps a coroutine factory with a playing or finished state. Play calls the factory and returns
 * its enumerator, and the caller runs that enumerator and then calls Finish.
 */
using System.Collections;
using UnityEngine;

public class ChoreographedEvent
{
    private System.Func<IEnumerator> _routine;

    public ChoreographedEvent(System.Func<IEnumerator> routine)
    {
        _routine = routine;
    }

    public ChoreographedEventState State { get; private set; }

    public IEnumerator Play()
    {
        if (_routine == null)
        {
            State = ChoreographedEventState.Finished;
            return null;
        }

        State = ChoreographedEventState.Playing;
        try
        {
            return _routine();
        }
        catch (System.Exception ex)
        {
            // An exception from the factory is logged rather than rethrown, so Play falls through
            // and returns null.
            Debug.LogException(ex);
            State = ChoreographedEventState.Finished;
        }

        return null;
    }

    public void Finish()
    {
        State = ChoreographedEventState.Finished;
    }
}
