/*
 * Carries one burrow message. Each of the five constructors fixes the event type and fills only
 * the fields that type uses, and every other field keeps its default (false, zero or null), so
 * only StateEventType says which fields mean anything. All constructors chain to the first one.
 * That means Point starts at the source's position before a more specific constructor overrides
 * anything.
 */
using Melbetix.SuperLucky.Interactions;
using UnityEngine;

namespace Melbetix.SuperLucky.Gameplay.Player
{
    // Burrow requests sent to the player (begin, end, toggle, speed change, destination) and burrow news sent by it.
    public class BurrowStateEvent : InteractionEvent
    {
        public enum BurrowStateEventType
        {
            BeginBurrow,
            EndBurrow,
            Toggle,
            Bump,
            BurrowSuccessfullyBegan,
            BurrowSuccessfullyEnded,
            ModifySpeed,
            SetDestination
        }

        public BurrowStateEventType StateEventType { get; private set; }
        public Vector3 Point { get; private set; }
        public bool IsBurrowMound { get; private set; }
        public float SpeedModifier { get; private set; }
        public float SpeedModifierDuration { get; private set; }
        public Transform Destination { get; private set; }
        public bool AutoPitchUp { get; private set; }
        public bool AutoPitchDown { get; private set; }
        public float AutoPitchSpeed { get; private set; }
        public bool EndBurrowOnCompletion { get; private set; }
        public string ExitTrigger { get; private set; }

        public BurrowStateEvent(Component source, BurrowStateEventType type) : base(source)
        {
            StateEventType = type;
            // Point defaults to the source's position, so types given no explicit point still say
            // where they came from. A null source gives Vector3.zero instead of throwing.
            Point = source != null ? source.transform.position : Vector3.zero;
        }

        public BurrowStateEvent(Component source, BurrowStateEventType type, Vector3 point) : this(source, type)
        {
            Point = point;
        }

        /// <summary>
        /// A bare bool builds a Toggle event. This overload is the only way to set IsBurrowMound.
        /// </summary>
        public BurrowStateEvent(Component source, bool isBurrowMound) : this(source, BurrowStateEventType.Toggle)
        {
            IsBurrowMound = isBurrowMound;
        }

        /// <summary>
        /// Two floats build a ModifySpeed event. The modifier and duration are stored as given,
        /// with no check on sign or zero.
        /// </summary>
        public BurrowStateEvent(Component source, float speedModifier, float duration) : this(source, BurrowStateEventType.ModifySpeed)
        {
            SpeedModifier = speedModifier;
            SpeedModifierDuration = duration;
        }

        /// <summary>
        /// Builds a SetDestination event. Point still holds the source's position, not the
        /// destination's.
        /// </summary>
        public BurrowStateEvent(Component source, Transform destination, bool autoPitchUp, bool autoPitchDown, float autoPitchSpeed, bool endBurrowOnCompletion, string exitTrigger)
            : this(source, BurrowStateEventType.SetDestination)
        {
            Destination = destination;
            AutoPitchUp = autoPitchUp;
            AutoPitchDown = autoPitchDown;
            AutoPitchSpeed = autoPitchSpeed;
            EndBurrowOnCompletion = endBurrowOnCompletion;
            ExitTrigger = exitTrigger;
        }
    }
}
