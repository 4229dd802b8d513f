/*
 * Base asset for stat event sources; the default returns null and subclasses override it to build
 * a new event.
 */
using UnityEngine;

namespace Melbetix.SuperLucky.StatTracking
{
    public class StatEventScriptableObject : ScriptableObject
    {
        public virtual IStatEvent GetCopyOfStatEvent()
        {
            return null;
        }
    }
}
