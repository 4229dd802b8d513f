/*
 * Interaction event reporting whether a single dialogue finished, the next dialogue term, and
 * optionally a request to move toward MoveToTransform.
 */
using Melbetix.SuperLucky.Interactions;

namespace Melbetix.SuperLucky.Events
{
    using UnityEngine;

    public class TextBubbleEvent : InteractionEvent
    {
        public bool IsSingleDialogueCompleted;
        public string NextDialogueTerm = string.Empty;
        public bool IsMoveEvent;
        public Transform MoveToTransform;

        public TextBubbleEvent(Component sourceComponent, bool isSingleDialogueCompleted, string nextDialogueTerm = "",
            bool isMoveEvent = false, Transform moveToTransform = null) : base(sourceComponent)
        {
            IsSingleDialogueCompleted = isSingleDialogueCompleted;
            // The constructor's empty default replaces the field initializer, so passing null
            // leaves the term null.
            NextDialogueTerm = nextDialogueTerm;
            IsMoveEvent = isMoveEvent;
            this.MoveToTransform = moveToTransform;
        }
    }
}
