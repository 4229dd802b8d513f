using UnityEngine;

namespace Melbetix.SuperLucky.EditorHelpers
{
    /// <summary>
    ///     Creates a special shared input/output trigger visual node.
    /// </summary>
    public class SharedTriggerAttribute : PropertyAttribute
    {
        #region Fields

        /// <summary>
        ///     The trigger kind of pairing that is being supported.
        /// </summary>
        public VisualLinkType LinkType;

        /// <summary>
        ///     Flag to know if this trigger is an input or output operation.
        /// </summary>
        public bool IsOutput;

        #endregion

        #region Constructors

        /// <summary>
        /// With no arguments the node is an input of the Trigger link type; pass isOutput true for
        /// the output end.
        /// </summary>
        public SharedTriggerAttribute(VisualLinkType linkType = VisualLinkType.Trigger, bool isOutput = false)
        {
            LinkType = linkType;
            IsOutput = isOutput;
        }

        #endregion
    }
}
