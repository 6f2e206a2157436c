/*
 * Loads the notification source file from the app's local folder into a NotificationSource. The
 * root's update file name attribute is kept, and the one notification set has its Notification
 * elements turned into items in document order. Failed reads and parses are retried. The loaded
 * set's id can then be compared with a caller's id to tell whether the set is new.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using Microsoft.CPub.ContentCore.DataModel.Notifications;
using Windows.Storage;

namespace Microsoft.CPub.ContentCore.DataSource
{
    public sealed class NotificationSource
    {
        /// <summary>
        /// Three tries with 100 ms between them. A file that stays unreadable costs two delays,
        /// about 200 ms, because the third failure returns null without waiting.
        /// </summary>
        const int READ_TRIES = 3;
        const int RETRY_DELAY_MS = 100;

        public NotificationSet NotificationSet { get; private set; }

        public StorageFolder LocalStorageFolder { get; private set; }

        public string UpdateNotificationFileName { get; private set; }

        /// <summary>
        /// Another task may be writing the file, so a read or parse that fails is tried again after a
        /// short delay. Gives null when the file is missing or still can't be read after the last try.
        /// </summary>
        public static async Task<NotificationSource> CreateAsyncRetry(string fileName)
        {
            StorageFolder folder = ApplicationData.Current.LocalFolder;
            // The loop header has no upper bound. The catch ends the loop at the last try, and
            // success or a missing file returns from inside.
            for (int tries = 1; ; tries++)
            {
                try
                {
                    IStorageItem item = await folder.TryGetItemAsync(fileName);
                    // A missing file is not retried; only read and parse errors are.
                    if (item == null)
                    {
                        return null;
                    }

                    // A malformed file throws XmlException here and a failed read throws
                    // IOException. Both go to the retry catch; any other exception passes to the
                    // caller.
                    XElement root = XElement.Parse(await FileIO.ReadTextAsync((StorageFile)item));
                    XElement set = root.Element("NotificationSet");
                    // A missing attribute reads as null through the explicit string conversion, so
                    // an item gets a null field rather than failing.
                    return new NotificationSource
                    {
                        LocalStorageFolder = folder,
                        UpdateNotificationFileName = (string)root.Attribute("updateNotificationFileName"),
                        NotificationSet = new NotificationSet
                        {
                            Id = (string)set.Attribute("id"),
                            LastReplacedByNotificationSet = (string)set.Attribute("lastReplacedByNotificationSet"),
                            ActiveNotifications = set.Elements("Notification").Select(notification => new NotificationItem
                            {
                                Id = (string)notification.Attribute("id"),
                                Title = (string)notification.Attribute("title"),
                                Text = (string)notification.Attribute("text"),
                                TargetUri = (string)notification.Attribute("targetUri"),
                            }).ToList(),
                        },
                    };
                }
                catch (Exception e) when (e is IOException || e is XmlException)
                {
                    if (tries == READ_TRIES)
                    {
                        return null;
                    }
                }
                // Reached only after a caught failure, since every successful path returns.
                await Task.Delay(RETRY_DELAY_MS);
            }
        }

        public bool HasNotificationSetChanged(string notificationSetId)
        {
            // True for any id other than the loaded one, such as null when the loaded id is set.
            return this.NotificationSet.Id != notificationSetId;
        }
    }
}
