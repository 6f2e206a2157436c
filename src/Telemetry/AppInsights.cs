using System.Collections.Generic;
using System.Linq;
using Microsoft.ApplicationInsights;

namespace WhatsNew.Telemetry
{
    public static class AppInsights
    {
        static TelemetryClient m_client;
        static ITelemetryFormatter m_formatter;

        public static bool IsInitialized { get; private set; }

        public static void Initialize(TelemetryClient client, ITelemetryFormatter formatter)
        {
            m_client = client;
            m_formatter = formatter;
            IsInitialized = true;
        }

        /// <summary>
        /// Sends the event through the client given at Initialize, its values formatted as text and
        /// tagged with the context.
        /// </summary>
        public static void TrackEvent(TelemetryEvent telemetryEvent, TelemetryContext context)
        {
            Dictionary<string, string> properties = telemetryEvent.Values.ToDictionary(kvp => kvp.Key, kvp => m_formatter.Format(kvp.Value));
            properties["Context"] = context.ToString();
            m_client.TrackEvent(telemetryEvent.Name, properties);
        }
    }
}
