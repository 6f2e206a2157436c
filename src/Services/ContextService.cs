/*
 * Bundles one telemetry event factory and one formatter, made anew for each instance.
 */
using WhatsNew.Telemetry;

namespace WhatsNew.Services
{
    public sealed class ContextService
    {
        public ITelemetryEventFactory TelemetryFactory { get; } = new TelemetryEventFactory();

        public ITelemetryFormatter TelemetryFormatter { get; } = new TelemetryFormatter();
    }
}
