/*
 * Builds telemetry events whose values keep their own types, such as DateTime and the ErrorLevel
 * enum. AppInsights turns these values into text only when it sends them.
 */
using System;
using System.Collections.Generic;

namespace WhatsNew.Telemetry
{
    public interface ITelemetryEventFactory
    {
        TelemetryEvent Error(string name, string message, ErrorLevel level);
        TelemetryEvent ToastNotificationShown(DateTime time, string id, string title, string targetUri);
    }

    public enum ErrorLevel
    {
        ActionableError,
    }

    public sealed class TelemetryEventFactory : ITelemetryEventFactory
    {
        public TelemetryEvent Error(string name, string message, ErrorLevel level)
        {
            // The caller's name becomes the event name, with Message and Level as values.
            return new TelemetryEvent(name, new Dictionary<string, object> { { "Message", message }, { "Level", level } });
        }

        public TelemetryEvent ToastNotificationShown(DateTime time, string id, string title, string targetUri)
        {
            // The name is fixed, so every shown toast yields an event named
            // ToastNotificationShown.
            return new TelemetryEvent("ToastNotificationShown", new Dictionary<string, object>
            {
                { "Time", time },
                { "Id", id },
                { "Title", title },
                { "TargetUri", targetUri },
            });
        }
    }
}
