/*
 * Sends a shared trigger when the player comes within Proximity of this object. The check is done
 * by CheckRange, which Start registers with DelayedWork as repeated work. After a send, further
 * sends wait RepeatInterval seconds, and DoesNotRepeat stops them after the first. The gizmo shows
 * the radius as a wire sphere.
 */
using Melbetix.SuperLucky.EditorHelpers;
using Melbetix.SuperLucky.Gameplay.Player;
using System;
using UnityEngine;

namespace Melbetix.SuperLucky.Triggerable
{
    [AddComponentMenu("")]
    [Obsolete("Use SharedTriggerable instead")]
    public class SendTriggerOnPlayerProximity : Element
    {
        public float Proximity = 10;
        public float RepeatInterval = 3;
        //trigger to broadcast when activated
        [SharedTrigger(VisualLinkType.Trigger, true)]
        public string TriggerName;
        public bool DoesNotRepeat;
        float _nextTrigger;

        bool _hasTriggered;


        void CheckRange()
        {
            if (_hasTriggered && DoesNotRepeat)
            {
                return;
            }
            if (Time.time < _nextTrigger || PlayerController.Instance == null)
            {
                return;
            }
            // Comparing squared distances avoids a square root. With Proximity 10, the squared
            // distance must be strictly below 100.
            if ((transform.position - PlayerController.Instance.transform.position).sqrMagnitude < Proximity*Proximity)
            {
                _nextTrigger = Time.time + RepeatInterval;
                Melbetix.Unity.Events.SharedTrigger.Send(this, TriggerName, this.gameObject);
                _hasTriggered = true;
            }
        }

        void Start()
        {
            DelayedWork.AddRepeated(new DelayedWorkAction(this, CheckRange), 10);
        }
        
        void OnDrawGizmos()
        {
            VisualLinkManager.DrawOutputTrigger(TriggerName, this);
            Gizmos.color = Color.white;
            Gizmos.DrawWireSphere(transform.position, Proximity);
        }
    }
}
