// Stand-in for Windows: a toast and its XML content.
using Windows.Data.Xml.Dom;

namespace Windows.UI.Notifications
{
    public sealed class ToastNotification
    {
        public ToastNotification(XmlDocument content)
        {
            this.Content = content;
        }

        public XmlDocument Content { get; }
    }
}
