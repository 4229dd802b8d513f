/*
 * Sends a shared trigger on music bar events. It supplies the base class with the bar event name,
 * the trigger to send, and the bar counts to wait before the first trigger and between repeats.
 * Register and Remove must use the same event string and handler, or the handler stays attached
 * after removal. OnDrawGizmos adds this trigger's outgoing link to the base class drawing.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.Unity.Events;
using UnityEngine;

namespace Melbetix.SuperLucky.Audio
{
    public class SendTriggerOnMusicBar : SendTriggerOnMusicEvent
    {
        [Tooltip("The trigger to send out when the music bar occurs.")]
        [SerializeField]
        [SharedTrigger(VisualLinkType.Trigger, true)]
        private string _barTriggerName;

        [Tooltip("Wait this bar count before triggering the event.  When set to 1, it will trigger on the next bar.")]
        [SerializeField]
        private int _barsToWaitToStart = 1;

        [Tooltip("Wait this bar count and retrigger event.  If 0, the event does not retrigger.")]
        [SerializeField]
        private int _barsToWaitToRetrigger = 1;

        protected override void RegisterMusicEventHandler()
        {
            GlobalEvents.Node.RegisterEventHandler("ON_MUSIC_BAR", OnMusicEvent);
        }

        protected override void RemoveMusicEventHandler()
        {
            GlobalEvents.Node.RemoveEventHandler("ON_MUSIC_BAR", OnMusicEvent);
        }

        protected override void SendMusicEvent()
        {
            // The trigger is sent with this component as sender and its GameObject as the target
            // argument.
            SharedTrigger.Send(this, _barTriggerName, this.gameObject);
        }

        protected override int GetEventsToWaitToStart()
        {
            return _barsToWaitToStart;
        }

        /// <summary>
        /// The default of 1 makes the trigger repeat on every bar.
        /// </summary>
        protected override int GetEventsToWaitToRetrigger()
        {
            return _barsToWaitToRetrigger;
        }

        protected override void OnDrawGizmos()
        {
            base.OnDrawGizmos();
            VisualLinkManager.DrawOutputTrigger(_barTriggerName, this);
        }
    }
}
