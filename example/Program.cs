// Does Windows' part of starting the background task: creates it by its entry point name, runs it
// with a task instance, cancels it when asked, and waits for its deferral to be completed.
using System;
using Windows.ApplicationModel.Background;

namespace Example
{
    internal static class Program
    {
        const string ENTRY_POINT = "Microsoft.CPub.BackgroundTasks.ToastNotificationTask, BackgroundTasks";

        static void Main(string[] args)
        {
            IBackgroundTask task = (IBackgroundTask)Activator.CreateInstance(Type.GetType(ENTRY_POINT, true));
            BackgroundTaskInstance instance = new BackgroundTaskInstance();
            task.Run(instance);
            if (args.Length > 0 && args[0] == "cancel")
            {
                instance.Cancel(BackgroundTaskCancellationReason.Abort);
            }
            instance.GetDeferral().Completed.Wait();
        }
    }
}
