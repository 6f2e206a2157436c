// Stand-in for Windows: the deferral that keeps a background task alive until it completes.
using System.Threading.Tasks;

namespace Windows.ApplicationModel.Background
{
    public sealed class BackgroundTaskDeferral
    {
        readonly TaskCompletionSource m_completion = new TaskCompletionSource();

        /// <summary>
        /// Finishes at the first Complete call; the host waits on it.
        /// </summary>
        public Task Completed
        {
            get { return this.m_completion.Task; }
        }

        public void Complete()
        {
            this.m_completion.TrySetResult();
        }
    }
}
