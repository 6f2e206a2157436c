using System.Collections.Generic;

namespace Microsoft.CPub.ContentCore.DataModel.Notifications
{
    public sealed class NotificationSet
    {
        public string Id { get; set; }

        public string LastReplacedByNotificationSet { get; set; }

        /// <summary>
        /// The set's notifications, in file order.
        /// </summary>
        public List<NotificationItem> ActiveNotifications { get; set; }
    }
}
