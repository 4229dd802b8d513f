/*
 * Unity property attribute with no fields or logic, usable only as a marker on serialized fields.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.EditorHelpers
{
    public class ReadOnlyAttribute : PropertyAttribute
    {
         
    }
}
