/*
 * Hands out a new ContextService on each call, already completed, so awaiting it never waits.
 */
using System.Threading.Tasks;

namespace WhatsNew.Services
{
    public static class ContextServiceFactory
    {
        public static Task<ContextService> GetContextServiceAsync()
        {
            return Task.FromResult(new ContextService());
        }
    }
}
