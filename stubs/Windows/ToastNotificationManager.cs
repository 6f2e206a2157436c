// Stand-in for Windows: hands out the notifier that shows toasts.
namespace Windows.UI.Notifications
{
    public static class ToastNotificationManager
    {
        public static ToastNotifier CreateToastNotifier()
        {
            return new ToastNotifier();
        }
    }
}
