/*
 * Unity property attribute that only stores an enum name, set once by the constructor and exposed
 * through a read-only-from-outside EnumName.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.EditorHelpers
{
    public class EnumBitFlagAttribute : PropertyAttribute
    {
        #region Constructors

        public EnumBitFlagAttribute(string name)
        {
            EnumName = name;
        }

        #endregion

        #region Properties

        public string EnumName { get; private set; }

        #endregion
    }
}
