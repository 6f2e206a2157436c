using System;
using System.IO;
using System.Linq;
using Windows.ApplicationModel.Background;
using Windows.Storage;
using Xunit;

namespace Microsoft.CPub.BackgroundTasks.Tests
{
    /// <summary>
    /// Runs the task as the host does, in the working directory that the stand-ins use as local data.
    /// </summary>
    public sealed class ToastNotificationTaskTests
    {
        /// <summary>
        /// The &amp;amp; entities must come out as plain &amp; in the printed toast text and launch
        /// address, which the first test checks.
        /// </summary>
        const string SOURCE = @"<NotificationSource updateNotificationFileName='NotificationUpdate.xml'>
                <NotificationSet id='set1'>
                    <Notification id='welcome' title='Welcome' text='See what is new.' targetUri='app://welcome'/>
                    <Notification id='tips' title='Tips &amp; tricks' text='Try these.' targetUri='app://tips?a=1&amp;b=2'/>
                </NotificationSet>
            </NotificationSource>";

        public ToastNotificationTaskTests()
        {
            File.WriteAllText("NotificationSource.xml", SOURCE);
            // Setting the value saves the settings file at once, so ids left by earlier runs or
            // tests can't suppress toasts.
            ApplicationData.Current.LocalSettings.Values["toastShownIds"] = null;
        }

        /// <summary>
        /// Mirrors the host's Main, but sends the console to a writer so stub output can be read
        /// back. Callers may pass their own writer to act on each line.
        /// </summary>
        static string Run(BackgroundTaskInstance instance, bool cancel = false, StringWriter output = null)
        {
            output = output ?? new StringWriter();
            Console.SetOut(output);
            IBackgroundTask task = (IBackgroundTask)Activator.CreateInstance(
                Type.GetType("Microsoft.CPub.BackgroundTasks.ToastNotificationTask, BackgroundTasks", true));
            task.Run(instance);
            if (cancel)
            {
                instance.Cancel(BackgroundTaskCancellationReason.Abort);
            }
            // A task that never completes its deferral fails here after 5000 ms instead of hanging
            // the run.
            Assert.True(instance.GetDeferral().Completed.Wait(5000));
            return output.ToString();
        }

        [Fact]
        public void ShowsEachNotificationOnceWithTelemetry()
        {
            string[] lines = Run(new BackgroundTaskInstance()).Split(Environment.NewLine);

            Assert.Equal("Toast: Welcome | See what is new. -> app://welcome", lines[0]);
            Assert.StartsWith("Telemetry: ToastNotificationShown", lines[1]);
            Assert.Contains("Id=welcome", lines[1]);
            Assert.Equal("Toast: Tips & tricks | Try these. -> app://tips?a=1&b=2", lines[2]);
            Assert.Contains("Id=tips", lines[3]);
            // The ids saved by the first run make the second run show nothing.
            Assert.DoesNotContain("Toast:", Run(new BackgroundTaskInstance()));
        }

        [Fact]
        public void ForgetsIdsShownAYearAgo()
        {
            // The two dates sit one day apart around the 365-day mark. Only the id shown 365 days
            // ago is expected to be dropped.
            DateTime old = DateTime.Today.AddDays(-365);
            DateTime recent = DateTime.Today.AddDays(-364);
            ApplicationDataCompositeValue seeded = new ApplicationDataCompositeValue();
            // Shown ids are kept as three parallel arrays, where index i of each array describes
            // one id.
            seeded["idStringVals"] = new[] { "old", "recent" };
            seeded["yearIntVals"] = new[] { old.Year, recent.Year };
            seeded["dayOfYearIntVals"] = new[] { old.DayOfYear, recent.DayOfYear };
            ApplicationData.Current.LocalSettings.Values["toastShownIds"] = seeded;

            Run(new BackgroundTaskInstance());

            ApplicationDataCompositeValue saved = (ApplicationDataCompositeValue)ApplicationData.Current.LocalSettings.Values["toastShownIds"];
            // Of the seeded ids "old" is dropped and "recent" kept, then the two newly shown ids
            // follow in file order.
            Assert.Equal(new[] { "recent", "welcome", "tips" }, (string[])saved["idStringVals"]);
        }

        [Theory]
        [InlineData(null)]
        [InlineData("<NotificationSource")]
        public void EndsWithoutToastWhenSourceIsMissingOrUnreadable(string content)
        {
            // With null the file stays missing. Otherwise a truncated root is written, which fails
            // to parse on every try.
            File.Delete("NotificationSource.xml");
            if (content != null)
            {
                File.WriteAllText("NotificationSource.xml", content);
            }

            Assert.DoesNotContain("Toast:", Run(new BackgroundTaskInstance()));
        }

        [Fact]
        public void EndsWhenSourceIsGoneAfterTheToasts()
        {
            // The first toast line deletes the source, yet the second toast must still appear and
            // the deferral must complete.
            Assert.Contains("Toast: Tips", Run(new BackgroundTaskInstance(), false, new SourceDeletingWriter()));
        }

        [Fact]
        public void LogsCancellationWithInstanceIdAndReason()
        {
            BackgroundTaskInstance instance = new BackgroundTaskInstance();

            // Single demands exactly one cancellation error line.
            string cancelLine = Run(instance, true).Split(Environment.NewLine).Single(line => line.Contains("BackgroundTaskCanceledError"));

            Assert.Contains("Task instance Id: " + instance.InstanceId + ", Cancellation reason: Abort", cancelLine);

            // Canceled while the source is still being read, before telemetry is set up.
            File.WriteAllText("NotificationSource.xml", "<NotificationSource");
            // The failed parses keep the task in its read retries while Cancel is raised. No
            // telemetry line may appear, not even the cancellation error.
            Assert.DoesNotContain("Telemetry:", Run(new BackgroundTaskInstance(), true));
        }

        /// <summary>
        /// Output that deletes the notification source at each line, as another task may.
        /// </summary>
        sealed class SourceDeletingWriter : StringWriter
        {
            /// <summary>
            /// Deleting before writing means the source is already gone when the line is recorded.
            /// </summary>
            public override void WriteLine(string value)
            {
                File.Delete("NotificationSource.xml");
                base.WriteLine(value);
            }
        }
    }
}
