// The game's base component: a MonoBehaviour whose Events are the LocalEvents node of its body (found or added as Melbetix.Events does).
using Melbetix.Events;
using Melbetix.Unity.Events;
using UnityEngine;

public class Element : MonoBehaviour
{
    private LocalEvents _localEvents;

    public EventNode Events
    {
        get
        {
            if (_localEvents == null)
            {
                _localEvents = this.FindLocalEvents(true);
            }
            return _localEvents.Events;
        }
    }
}
