// Stand-in for the Xbox telemetry Unity client (Microsoft.Xbox.Telemetry.UnityClient): keeps and logs the events fired, sends nothing.
using System;
using System.Collections.Generic;
using System.Reflection;
using Newtonsoft.Json;
using UnityEngine;

namespace Microsoft.Xbox.Telemetry.UnityClient
{
    public class TelemetryClientManager
    {
        private static readonly TelemetryClientManager _instance = new TelemetryClientManager();
        private readonly List<object> _events = new List<object>();

        public IList<object> FiredEvents
        {
            get { return _events.AsReadOnly(); }
        }

        public static TelemetryClientManager GetClientManager()
        {
            return _instance;
        }

        public void FireEvent(object payload)
        {
            _events.Add(payload);
            Debug.Log("[Telemetry] " + payload.GetType().Name + " " + JsonConvert.SerializeObject(Values(payload)));
        }

        // The values the event carries: every field of its class and its base classes, base first.
        private static Dictionary<string, object> Values(object payload)
        {
            var values = new Dictionary<string, object>();
            var types = new List<Type>();
            for (Type t = payload.GetType(); t != null && t != typeof(object); t = t.BaseType)
            {
                types.Insert(0, t);
            }
            foreach (Type t in types)
            {
                foreach (FieldInfo field in t.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    values[field.Name] = field.GetValue(payload);
                }
            }
            return values;
        }
    }

    // What the build stamps into the client: this is a local build of the stand-in.
    public static class BuildInfo
    {
        public static string BuildName
        {
            get { return "SuperLucky"; }
        }

        public static string BuildBranch
        {
            get { return "local"; }
        }

        public static string BuildConfiguration
        {
            get { return Debug.isDebugBuild ? "Debug" : "Release"; }
        }

        public static string BinarySource
        {
            get { return "local"; }
        }

        public static string ChangelistId
        {
            get { return "0"; }
        }
    }
}
