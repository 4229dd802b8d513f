// Where a ChoreographedEvent stands: waiting in the queue, playing, or done.
public enum ChoreographedEventState
{
    Queued,
    Playing,
    Finished
}
