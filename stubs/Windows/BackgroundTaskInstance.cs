// Stand-in for Windows: the host's task instance, handed to IBackgroundTask.Run.
using System;

namespace Windows.ApplicationModel.Background
{
    public interface IBackgroundTask
    {
        void Run(IBackgroundTaskInstance taskInstance);
    }

    public interface IBackgroundTaskInstance
    {
        event Action<IBackgroundTaskInstance, BackgroundTaskCancellationReason> Canceled;
        Guid InstanceId { get; }
        BackgroundTaskDeferral GetDeferral();
    }

    public enum BackgroundTaskCancellationReason
    {
        Abort,
    }

    public sealed class BackgroundTaskInstance : IBackgroundTaskInstance
    {
        readonly BackgroundTaskDeferral m_deferral = new BackgroundTaskDeferral();

        public event Action<IBackgroundTaskInstance, BackgroundTaskCancellationReason> Canceled;

        public Guid InstanceId { get; } = Guid.NewGuid();

        public BackgroundTaskDeferral GetDeferral()
        {
            return this.m_deferral;
        }

        /// <summary>
        /// Windows offers no Cancel method; it raises Canceled itself, whereas here the host calls
        /// this.
        /// </summary>
        public void Cancel(BackgroundTaskCancellationReason reason)
        {
            this.Canceled?.Invoke(this, reason);
        }
    }
}
