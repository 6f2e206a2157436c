/*
 * Defines the logging contract and a provider that passes each event, tagged with its stored
 * context, to the static AppInsights sender.
 */
using Microsoft.ApplicationInsights;

namespace WhatsNew.Telemetry
{
    public interface ITelemetryService
    {
        void LogEvent(TelemetryEvent telemetryEvent);
    }

    public enum TelemetryContext
    {
        BackgroundTask,
    }

    public sealed class AppInsightsProvider : ITelemetryService
    {
        /// <summary>
        /// Starts as BackgroundTask, the enum's default and only value, until SetContext changes
        /// it.
        /// </summary>
        TelemetryContext m_context;

        public TelemetryClient TelemetryClient { get; } = new TelemetryClient();

        public void SetContext(TelemetryContext context)
        {
            this.m_context = context;
        }

        public void LogEvent(TelemetryEvent telemetryEvent)
        {
            AppInsights.TrackEvent(telemetryEvent, this.m_context);
        }
    }
}
