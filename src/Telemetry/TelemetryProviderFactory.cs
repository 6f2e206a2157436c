using System.Threading.Tasks;

namespace WhatsNew.Telemetry
{
    public static class TelemetryProviderFactory
    {
        static readonly AppInsightsProvider m_provider = new AppInsightsProvider();

        /// <summary>
        /// Gives the one provider, whose context stays set for AppInsights once initialized.
        /// </summary>
        public static Task<ITelemetryService> GetTelemetryProviderAsync()
        {
            return Task.FromResult<ITelemetryService>(m_provider);
        }
    }
}
