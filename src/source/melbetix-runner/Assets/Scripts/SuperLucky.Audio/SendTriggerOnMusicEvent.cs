/*
 * Sends a subclass-defined music event once a set number of incoming music events has passed. It
 * can wait for a named shared trigger before it starts counting. Start only sets a flag, so setup
 * happens on the first Update. Subclasses register the handler, send the event and supply the
 * start and retrigger counts. OnMusicEvent then either stops listening or rearms itself for
 * repeated sends.
 */
using System;
using UnityEngine;

using Melbetix.Unity.Events;
using Melbetix.SuperLucky.EditorHelpers;

namespace Melbetix.SuperLucky.Audio
{
	public abstract class SendTriggerOnMusicEvent : Element
    {
        [SharedTrigger(VisualLinkType.Trigger), Tooltip("The event to wait for before starting to listen to sync with music.")]
        [SerializeField] private string _optionalWaitToStartTriggerName;

        private bool _listeningForEvents;
        /// <summary>
        /// Counts OnMusicEvent calls since listening began or since the last send.
        /// </summary>
        private int _eventsWaited;
        private bool _waitingToRetrigger;
        private bool _performReset;

        protected SendTriggerOnMusicEvent() {}

        protected virtual void RegisterMusicEventHandler() { }
        protected virtual void RemoveMusicEventHandler() { }
        
        protected virtual void SendMusicEvent() { }
        protected virtual int GetEventsToWaitToStart() { return 0; }
        protected virtual int GetEventsToWaitToRetrigger() { return 0; }

        protected void Start() 
        {
            _performReset = true;
        }

        protected void Reset()
        {
	        if(!String.IsNullOrEmpty(_optionalWaitToStartTriggerName)) {
                //listen for trigger
                Melbetix.Unity.Events.SharedTrigger.Listen(this, StartListeningForEvents, _optionalWaitToStartTriggerName);
	        }
	        else {
	            //start right away
                StartListeningForEvents();
            }
        }

        protected void StartListeningForEvents()
        {
            _eventsWaited = 0;
            _waitingToRetrigger = false;

            // Counters reset even when already listening, but this guard keeps the handler from
            // being registered twice.
            if (!_listeningForEvents)
            {
                //register to play 
                RegisterMusicEventHandler();
                _listeningForEvents = true;

                //send an initial event automatically - might not 
                //be what you want in certain cases. Also the initial event should not be sent if 
                //waiting to retrigger.
                OnMusicEvent();
            }
        }

        protected void StopListeningForEvents()
        {
            if (_listeningForEvents)
            {
                RemoveMusicEventHandler();
                _listeningForEvents = false;
            }
        }
        
        protected void OnMusicEvent()
        {
            bool performEvent = false;

            if(_waitingToRetrigger) {
                performEvent = _eventsWaited >= GetEventsToWaitToRetrigger();
            }
            else {
                // With a start count of 2, the calls seeing 0 and 1 are skipped, and the third
                // call, including the initial one, sends.
                performEvent = _eventsWaited >= GetEventsToWaitToStart();
            }

            _eventsWaited++;

            if (performEvent)
            {
                SendMusicEvent();
                
                // A retrigger count of zero or less makes the component fire only once.
                if(GetEventsToWaitToRetrigger() <= 0) {
                    StopListeningForEvents();
                }
                else {
                    _waitingToRetrigger = true;
                    // Set to 1 because the sending event counts toward the interval. With a
                    // retrigger count of 4, the fourth event after a send fires again.
                    _eventsWaited = 1;
                }
            }
        }

        protected virtual void OnDrawGizmos()
        {
	        if(!String.IsNullOrEmpty(_optionalWaitToStartTriggerName)) {
	            VisualLinkManager.DrawInputTrigger(_optionalWaitToStartTriggerName, this);
	        }
        }

        protected void Update()
        {
	        if(_performReset) {
	            // The flag ensures Reset runs only once.
	            Reset();
                _performReset = false;
	        }
        }
    }
}
