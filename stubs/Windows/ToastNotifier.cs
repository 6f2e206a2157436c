// Stand-in for Windows: the screen, which prints each toast as one line to standard output.
using System;
using System.Linq;
using System.Xml;

namespace Windows.UI.Notifications
{
    public sealed class ToastNotifier
    {
        public void Show(ToastNotification notification)
        {
            XmlElement toast = notification.Content.DocumentElement;
            var lines = toast.GetElementsByTagName("text").Cast<XmlNode>().Select(text => text.InnerText);
            Console.WriteLine("Toast: " + string.Join(" | ", lines) + " -> " + toast.GetAttribute("launch"));
        }
    }
}
