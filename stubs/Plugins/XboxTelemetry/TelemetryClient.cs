// Stand-in for the Xbox telemetry Unity client (Microsoft.Xbox.Telemetry.UnityClient): keeps and logs the events fired, sends nothing.
using System.Collections.Generic;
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
            Debug.Log("[Telemetry] " + payload.GetType().Name + " " + JsonConvert.SerializeObject(payload));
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
