/*
 * Holds one notification's id, title, text and target address, as read from the source file.
 */
namespace Microsoft.CPub.ContentCore.DataModel.Notifications
{
    public sealed class NotificationItem
    {
        public string Id { get; set; }

        public string Title { get; set; }

        public string Text { get; set; }

        public string TargetUri { get; set; }
    }
}
