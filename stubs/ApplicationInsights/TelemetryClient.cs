// Stand-in for the telemetry service's client: writes each event as a line to standard output.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Microsoft.ApplicationInsights
{
    public sealed class TelemetryClient
    {
        public void TrackEvent(string eventName, IDictionary<string, string> properties)
        {
            Console.WriteLine("Telemetry: " + eventName + " " + string.Join(", ", properties.Select(p => p.Key + "=" + p.Value)));
        }
    }
}
