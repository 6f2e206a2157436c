/*
 * Shows Windows toast notifications from a background task, for each active notification that has
 * not been shown before, and keeps a record of which ones were shown. Run loads the notification
 * source, sets up telemetry, and rebuilds a dictionary of shown ids and their dates from local
 * settings. It then toasts unshown notifications one at a time, saving the record after each.
 * Unless the task is canceled, it then marks every active notification of the current set as
 * shown, drops old entries and completes the deferral. OnCanceled sets a flag that the loop checks
 * between toasts, and it completes the deferral itself.
 */
using System;
using System.Threading.Tasks;
using Microsoft.CPub.ContentCore.DataSource;
using Microsoft.CPub.ContentCore.DataModel.Notifications;
using Windows.ApplicationModel.Background;
using Windows.Data.Xml.Dom;
using Windows.Storage;
using Windows.UI.Notifications;
using System.Linq;
using WhatsNew.Telemetry;
using WhatsNew.Services;
using System.Collections.Generic;
using System.Security;

namespace Microsoft.CPub.BackgroundTasks
{
    internal sealed class ToastNotificationTask : IBackgroundTask
    {
        #region Const strings for Toast-Notifications
        /// <summary>
        /// String.Format fills {0} with the launch argument and {1} and {2} with the two text
        /// lines; the template has no other braces, so nothing else is treated as a placeholder.
        /// </summary>
        const string TOAST_XML_TEMPLATE = @"
                <toast activationType='foreground' launch='{0}'>
                    <visual>
                        <binding template='ToastGeneric'>
                            <text>{1}</text>
                            <text>{2}</text>
                        </binding>
                    </visual>
                </toast>";
        /// <summary>
        /// The three keys below name parallel arrays in one composite setting, where index i of
        /// each array describes the same shown toast.
        /// </summary>
        const string TOAST_SHOWN_COMPOSITE_ID_VALS = "idStringVals";
        const string TOAST_SHOWN_COMPOSITE_YEAR_VALS = "yearIntVals";
        const string TOAST_SHOWN_COMPOSITE_DAY_OF_YEAR_VALS = "dayOfYearIntVals";
        #endregion

        #region Private Data Members

        /// <summary>
        /// Entries dated this many days before today, or earlier, are removed by
        /// PurgeSavedToastIds.
        /// </summary>
        uint m_purgeSavedIdsInterval = 365; // Days
        /// <summary>
        /// Completed either by Run when it finishes or returns early, or by OnCanceled.
        /// </summary>
        BackgroundTaskDeferral m_deferral;
        ITelemetryEventFactory m_telemetryFactory;
        ITelemetryFormatter m_telemetryFormatter;
        ITelemetryService m_telemetryService;
        /// <summary>
        /// The loop in Run reads this only between toasts, so a toast already being shown still
        /// finishes and is saved.
        /// </summary>
        bool m_isCanceled = false;

        #endregion

        #region Run Method
        /// <summary>
        /// The system sees this async void method return at its first await, so the deferral taken
        /// below is what keeps the task alive until Complete is called.
        /// </summary>
        public async void Run(IBackgroundTaskInstance taskInstance)
        {
            // The handler is attached before any await, so a cancel during setup still completes
            // the deferral; it logs only once the telemetry fields are set.
            taskInstance.Canceled += OnCanceled;

            // Get the deferral object from the task instance, and take a reference to the taskInstance
            this.m_deferral = taskInstance.GetDeferral();

            NotificationSource source = await NotificationSource.CreateAsyncRetry("NotificationSource.xml");
            if (source == null)
            {
                // Telemetry service requires the source
                m_deferral.Complete();
                return;
            }

            var contextService = await ContextServiceFactory.GetContextServiceAsync();

            // Each field is filled only when empty, so values already present are kept.
            if (this.m_telemetryFactory == null)
            {
                this.m_telemetryFactory = contextService.TelemetryFactory;
            }

            if (this.m_telemetryFormatter == null)
            {
                this.m_telemetryFormatter = contextService.TelemetryFormatter;
            }

            if (this.m_telemetryService == null)
            {
                this.m_telemetryService = await TelemetryProviderFactory.GetTelemetryProviderAsync();
            }

            // Start telemetry logging service.
            if (!AppInsights.IsInitialized)
            {
                // The provider's context is set to background task, and its client is handed to
                // the shared AppInsights logger.
                AppInsightsProvider provider = (AppInsightsProvider)m_telemetryService;
                provider.SetContext(TelemetryContext.BackgroundTask);
                AppInsights.Initialize(provider.TelemetryClient, contextService.TelemetryFormatter);
            }

            // Read the config file from local app data
            this.ReadConfig(source);

            // Maps each notification id to the local date it was marked shown.
            Dictionary<string, DateTime> toastShownIds = new Dictionary<string, DateTime>();
            this.GetSavedToastIds(toastShownIds);
            bool done = false;

            // Each pass takes the first unshown notification, and SaveId then records it. For
            // example, with active A, B and C and saved {B}, the loop shows A, then C, then finds
            // none left and stops.
            while ((!m_isCanceled) && (!done))
            {
                NotificationItem notification = this.GetNextEligibleNotification(source, toastShownIds);
                if (notification == null)
                {
                    // No more notifications.
                    done = true;
                    break;
                }

                this.PopToast(notification);
                // Saving after every toast keeps the progress if the task is canceled, so a later
                // run does not show the same toast again.
                SaveId(notification.Id, toastShownIds);
            }

            // OnCanceled has completed the deferral; notifications not shown stay unshown.
            if (m_isCanceled)
            {
                // OnCanceled has already completed the deferral, so Run does not complete it
                // again.
                return;
            }

            // get the source again to check if the set has been updated by other tasks
            var updatedSource = await NotificationSource.CreateAsyncRetry("NotificationSource.xml");
            // If another task replaced the notification set meanwhile, the newer set is the one
            // marked as viewed below. With no source now, the set read at the start is kept.
            bool needsUpdate = (updatedSource != null && updatedSource.HasNotificationSetChanged(source.NotificationSet.Id));
            if (needsUpdate)
            {
                System.Diagnostics.Debug.WriteLine("Updating active notifications because: " + source.NotificationSet.LastReplacedByNotificationSet);
                source = updatedSource;
            }

            // Mark all remaining notifications as viewed.
            ResetSavedToastShownIds(source, toastShownIds);

            // Purging runs after the reset, so entries dated today are never removed here.
            PurgeSavedToastIds(toastShownIds);
            m_deferral.Complete();
        }
        #endregion

        #region Cancel Handling
        private void OnCanceled(IBackgroundTaskInstance sender, BackgroundTaskCancellationReason reason)
        {
            // Uses the telemetry factory and service that Run sets up, and logs nothing before then.
            // The event carries the instance id and the cancellation reason.
            TelemetryEvent telemetryEvent = this.m_telemetryFactory?.Error(
                "BackgroundTaskCanceledError",
                "Background task for showing toast notifications was unexpectedly canceled. " +
                    "Task instance Id: " + sender.InstanceId.ToString() +
                    ", Cancellation reason: " + reason.ToString(),
                ErrorLevel.ActionableError);
            m_telemetryService?.LogEvent(telemetryEvent);

            // Run sees the flag only after its current step ends, and then returns without
            // completing the deferral again.
            m_deferral.Complete();
            m_isCanceled = true;
        }
        #endregion

        #region ShowToast Object Creation & Related Helper Methods
        /// <summary>
        /// Returns the first active notification, in set order, whose id is not yet recorded, or
        /// null when the set is empty or fully recorded.
        /// </summary>
        private NotificationItem GetNextEligibleNotification(NotificationSource source, Dictionary<string, DateTime> toastShownIds)
        {
            foreach (NotificationItem notification in source.NotificationSet.ActiveNotifications)
            {
                if (!toastShownIds.ContainsKey(notification.Id))
                {
                    return notification;
                }
            }

            return null;
        }

        private void PopToast(NotificationItem notification)
        {
            // The launch attribute carries the target URI, so activating the toast passes it to
            // the app in the foreground.
            ToastNotification toastNotification = new ToastNotification(CreateToastXmlPayload(notification));
            ToastNotificationManager.CreateToastNotifier().Show(toastNotification);

            // Telemetry gets the UTC time, while the saved record keeps only the local date.
            TelemetryEvent telemetryEvent = m_telemetryFactory.ToastNotificationShown(
                DateTime.UtcNow,
                notification.Id,
                notification.Title,
                notification.TargetUri);
            this.m_telemetryService.LogEvent(telemetryEvent);
        }

        private XmlDocument CreateToastXmlPayload(NotificationItem notification)
        {
            // Target URI, title and text fill the launch attribute and the two text lines in that
            // order, escaped as XML.
            string payload = string.Format(TOAST_XML_TEMPLATE, SecurityElement.Escape(notification.TargetUri),
                SecurityElement.Escape(notification.Title), SecurityElement.Escape(notification.Text));
            XmlDocument doc = new XmlDocument();
            doc.LoadXml(payload);
            return doc;
        }
        #endregion

        #region Local Settings Access
        private void GetSavedToastIds(Dictionary<string, DateTime> toastShownIds)
        {
            // When the setting has never been written, nothing is loaded and the dictionary stays
            // empty.
            ApplicationDataCompositeValue values = (ApplicationDataCompositeValue)ApplicationData.Current.LocalSettings.Values["toastShownIds"];
            if (values == null)
            {
                return;
            }

            string[] ids = (string[])values[TOAST_SHOWN_COMPOSITE_ID_VALS];
            int[] years = (int[])values[TOAST_SHOWN_COMPOSITE_YEAR_VALS];
            int[] daysOfYear = (int[])values[TOAST_SHOWN_COMPOSITE_DAY_OF_YEAR_VALS];

            // This reads years and days by the same index, which relies on SaveToastShownIds
            // writing all three arrays from one pass over the dictionary.
            for (int i = 0; i < ids.Count(); i++)
            {
                string key = ids[i];

                if (!toastShownIds.ContainsKey(key))
                {
                    // The date is rebuilt from the year and day of year: day 32 is January 1 plus
                    // 31 days, which is February 1.
                    DateTime value = new DateTime(years[i], 1, 1).AddDays(daysOfYear[i] - 1);
                    toastShownIds.Add(key, value);
                }
            }
        }

        private void SaveId(string id, Dictionary<string, DateTime> toastShownIds)
        {
            // A duplicate id leaves its first date unchanged and skips the settings write.
            if (!toastShownIds.ContainsKey(id))
            {
                toastShownIds.Add(id, DateTime.Today);
                SaveToastShownIds(toastShownIds);
            }
        }

        private void SaveToastShownIds(Dictionary<string, DateTime> toastShownIds)
        {
            // A fresh composite replaces the whole record on every save. The keys and the dates
            // come from the same unchanged dictionary, so their orders match and the three arrays
            // stay aligned.
            ApplicationDataCompositeValue values = new ApplicationDataCompositeValue();

            values[TOAST_SHOWN_COMPOSITE_ID_VALS] = toastShownIds.Keys.ToArray();

            List<int> years = new List<int>();
            List<int> daysOfYear = new List<int>();
            foreach (var kvp in toastShownIds)
            {
                years.Add(kvp.Value.Year);
                daysOfYear.Add(kvp.Value.DayOfYear);
            }

            values[TOAST_SHOWN_COMPOSITE_YEAR_VALS] = years.ToArray();
            values[TOAST_SHOWN_COMPOSITE_DAY_OF_YEAR_VALS] = daysOfYear.ToArray();

            ApplicationData.Current.LocalSettings.Values["toastShownIds"] = values;
        }

        private void PurgeSavedToastIds(Dictionary<string, DateTime> toastShownIds)
        {
            List<string> purgeIDs = new List<string>();
            // Today minus 365 days; because the test below uses <=, an entry exactly 365 days old
            // is purged.
            DateTime purgeBefore = DateTime.Today.AddDays(-(int)m_purgeSavedIdsInterval);
            foreach (var kvp in toastShownIds)
            {
                if (kvp.Value <= purgeBefore)
                {
                    purgeIDs.Add(kvp.Key);
                }
            }
            // Settings are rewritten only when something was removed.
            if (purgeIDs.Count > 0)
            {
                // Ids are collected first and removed afterwards, because a dictionary cannot be
                // changed while it is being enumerated.
                purgeIDs.ForEach((string id) => toastShownIds.Remove(id));
                SaveToastShownIds(toastShownIds);
            }
        }

        /// <summary>
        /// Marks every active notification as shown without toasting it, so later runs skip it. The
        /// record is saved even when nothing was added.
        /// </summary>
        private void ResetSavedToastShownIds(NotificationSource source, Dictionary<string, DateTime> toastShownIds)
        {
            foreach (var notification in source.NotificationSet.ActiveNotifications)
            {
                if (!toastShownIds.ContainsKey(notification.Id))
                {
                    toastShownIds.Add(notification.Id, DateTime.Today);
                }
            }
            SaveToastShownIds(toastShownIds);
        }
        #endregion

        /// <summary>
        /// Looks up the update notification file in the source's local folder; TryGetItemAsync
        /// yields null when the file is absent, and then nothing is read.
        /// </summary>
        private async Task ReadConfig(NotificationSource notificationSource)
        {
            // Open the file for this notification's update stream and load it.
            IStorageItem item = await notificationSource.LocalStorageFolder.TryGetItemAsync(notificationSource.UpdateNotificationFileName);
            if (item != null)
            {
                string fileContent = await Windows.Storage.FileIO.ReadTextAsync((StorageFile)item);
            }
        }
    }
}
