/*
 * Data passed to a costume cell: price, preview image and state. The static constructor builds a
 * shared table mapping each state to the animator trigger name that CurrentStateAnimTrigger
 * returns.
 */
using System.Collections.Generic;
using I2.Loc;
using UnityEngine;

namespace Melbetix.SuperLucky.Ui.Costume
{
    public struct CostumeCellDto
    {
        public enum State
        {
            Undiscovered,
            Locked,
            Owned
        }

        private static readonly Dictionary<State, string> StateTriggerMap;

        public int Price;
        public Texture2D PreviewImage;
        public State CurrentState;

        public string CurrentStateAnimTrigger
        {
            // The map has one entry for each of the three State values, so every defined state
            // resolves to a trigger name.
            get { return StateTriggerMap[CurrentState]; }
        }

        static CostumeCellDto()
        {
            StateTriggerMap = new Dictionary<State, string>
            {
                {State.Undiscovered, "TriggerUndiscovered"},
                {State.Locked, "TriggerLocked"},
                {State.Owned, "TriggerOwned"}
            };
        }
    }
}
