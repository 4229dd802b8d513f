/*
 * Maps each interface type to one shared implementation object, which Register stores and Resolve
 * looks up.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Melbetix.SuperLucky.Global;
using Melbetix.Unity.Debug;

namespace Melbetix.Unity.Config
{
    public static class TypeRegistry
    {
        private static readonly Dictionary<Type, object> Types = new Dictionary<Type, object>();

        public static void Register<T>(T concrete) where T : class
        {
            if (!typeof(T).IsInterface)
            {
                DebugMelbetix.LogError("Invalid argument: type is not an interface");
                return;
            }

            if (concrete == null)
            {
                DebugMelbetix.LogError("Invalid argument: concrete is null");
                return;
            }

            // A second registration for the same interface is refused, so the first object stays
            // in place.
            if (Types.ContainsKey(typeof(T)))
            {
                DebugMelbetix.LogError("Type is already registered: " + typeof(T));
                return;
            }

            Types[typeof(T)] = concrete;
        }

        public static T Resolve<T>() where T : class
        {
            // Setup runs before the lookup whenever GameConfiguration.Instance is null.
            if (GameConfiguration.Instance == null)
            {
                Game.EnsureSetup();
            }

            object ret;
            if (!Types.TryGetValue(typeof(T), out ret))
            {
                DebugMelbetix.LogError("Failed to resolve type: " + typeof(T));
            }

            // On a miss ret is null, so the caller gets null after the logged error rather than an
            // exception.
            return ret as T;
        }
    }
}
