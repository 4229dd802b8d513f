/*
 * Sends the named shared triggers in list order, one per call of FireAnimEventTrigger, and when
 * looping is set it wraps back to the first name once the list is used up.
 */
using Melbetix.SuperLucky.EditorHelpers;
using System;
using System.Collections.Generic;
using UnityEngine;

[AddComponentMenu("")]
[Obsolete("Use SharedTriggerable instead")]
public class SendTriggerOnAnimEvent : Element
{
    public List<string> TriggerToSend;

    public bool looping;

    int triggerPosition;
    // Use this for initialization


    void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void FireAnimEventTrigger()
    {
        // Example: with three names and looping off, successive calls send index 0, 1 and 2, and
        // later calls send nothing. An empty list never sends.
        if (triggerPosition < TriggerToSend.Count)
        {
            Melbetix.Unity.Events.SharedTrigger.Send(this, TriggerToSend[triggerPosition], this.gameObject);
            ++triggerPosition;

            if (looping && triggerPosition >= TriggerToSend.Count)
            {
                triggerPosition = 0;
            }
        }
    }
}
