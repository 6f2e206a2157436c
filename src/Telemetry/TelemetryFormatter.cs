using System;
using System.Globalization;

namespace WhatsNew.Telemetry
{
    public interface ITelemetryFormatter
    {
        string Format(object value);
    }

    public sealed class TelemetryFormatter : ITelemetryFormatter
    {
        /// <summary>
        /// Times are written in round-trip form, other values in the invariant culture.
        /// </summary>
        public string Format(object value)
        {
            return value is DateTime time ? time.ToString("o") : Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }
}
