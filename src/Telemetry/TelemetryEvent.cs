/*
 * Pairs an event name with its values; the dictionary is kept by reference, so later changes to it
 * show in the event.
 */
using System.Collections.Generic;

namespace WhatsNew.Telemetry
{
    public sealed class TelemetryEvent
    {
        public TelemetryEvent(string name, IDictionary<string, object> values)
        {
            this.Name = name;
            this.Values = values;
        }

        public string Name { get; }

        public IDictionary<string, object> Values { get; }
    }
}
