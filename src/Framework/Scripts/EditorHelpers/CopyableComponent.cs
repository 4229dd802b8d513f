using System;

namespace Melbetix.SuperLucky.Scripts.EditorHelpers
{
    /// <summary>
    /// 
    /// Flags any of your MonoBehaviours to be copyable in the editor, in the same way that Collider's allow you to copy values from one to another. 
    /// Just stick [CopyableComponent] before your class definition.
    /// 
    /// Great for when you need a ton of a certain kind of monobehaviour that have the same values.
    /// 
    /// </summary>
    public class CopyableComponentAttribute : Attribute { }
}
