/*
 * Every Receptacle polls one static list of activators shared by all receptacles, checking each
 * frame until an activator whose item tag matches its quest item's name comes within range; from
 * then on it stops checking.
 */
using System.Collections.Generic;
using UnityEngine;

namespace Melbetix.SuperLucky.QuestSystem.Receptacle
{
    // A place waiting for a quest item: when an activator object (a QuestItemAttachment) carrying the awaited
    // item comes within reach it turns Activated and sends a ReceptacleStateChangeEvent on its events.
    public class Receptacle : Element
    {
        private static readonly List<QuestItemAttachment> _activators = new List<QuestItemAttachment>();

        [SerializeField]
        private QuestItem _questItem;

        [SerializeField]
        private float _activationRadius = 1.5f;

        public State CurrentState { get; private set; }

        /// <summary>
        /// Removing first keeps an activator in the list at most once; passing false only removes
        /// it.
        /// </summary>
        public static void AddRemoveActivatorObject(QuestItemAttachment activator, bool add)
        {
            _activators.Remove(activator);
            if (add)
            {
                _activators.Add(activator);
            }
        }

        private void Update()
        {
            if (CurrentState == State.Activated || _questItem == null)
            {
                return;
            }

            for (int i = 0; i < _activators.Count; i++)
            {
                QuestItemAttachment activator = _activators[i];
                // Comparing squared lengths avoids a square root: a radius of 1.5 gives 2.25, so
                // an activator 1.4 units away (1.96) counts.
                if (activator != null && activator.QuestItemTag == _questItem.name
                    && (activator.transform.position - transform.position).sqrMagnitude <= _activationRadius * _activationRadius)
                {
                    // Nothing in this class sets the state back, so each receptacle sends this
                    // event once.
                    CurrentState = State.Activated;
                    Events.SendEvent(new ReceptacleStateChangeEvent(State.Deactivated, State.Activated));
                    return;
                }
            }
        }
    }
}
