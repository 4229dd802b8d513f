/*
 * Sends a shared trigger on music beat events. It supplies the base class with the beat event
 * name, the trigger to send, and the beat counts to wait before the first trigger and between
 * repeats. Register and Remove must use the same event string and handler, or the handler stays
 * attached after removal. OnDrawGizmos adds this trigger's outgoing link to the base class
 * drawing.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Audio
{
    public class SendTriggerOnMusicBeat : SendTriggerOnMusicEvent
    {
        [Tooltip("The trigger to send out when the music beat occurs")]
        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        private string _beatTriggerName;

        [Tooltip("Wait this beat count and retrigger event.  If 0, the event does not retrigger.")]
        [SerializeField]
        private int _beatsToWaitToRetrigger = 0;

        [Tooltip("Wait this beat count before triggering the event.  When set to 1, it will trigger on the next beat.")]
        [SerializeField]
        private int _beatsToWaitToStart = 1;

        protected override void RegisterMusicEventHandler()
        {
            GlobalEvents.Node.RegisterEventHandler("ON_MUSIC_BEAT", OnMusicEvent);
        }

        protected override void RemoveMusicEventHandler()
        {
            GlobalEvents.Node.RemoveEventHandler("ON_MUSIC_BEAT", OnMusicEvent);
        }

        protected override void SendMusicEvent()
        {
            // The trigger is sent with this component as sender and its GameObject as the target
            // argument.
            SharedTrigger.Send(this, _beatTriggerName, this.gameObject);
        }

        protected override int GetEventsToWaitToStart()
        {
            return _beatsToWaitToStart;
        }

        /// <summary>
        /// Unlike the bar version, the default here is 0, so a beat trigger fires once unless
        /// configured otherwise.
        /// </summary>
        protected override int GetEventsToWaitToRetrigger()
        {
            return _beatsToWaitToRetrigger;
        }

        protected override void OnDrawGizmos()
        {
            base.OnDrawGizmos();
            VisualLinkManager.DrawOutputTrigger(_beatTriggerName, this);
        }
    }
}
