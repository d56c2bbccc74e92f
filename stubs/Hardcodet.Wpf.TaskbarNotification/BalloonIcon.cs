// Stand-in for the Hardcodet WPF NotifyIcon library's BalloonIcon; TaskbarIcon maps it onto
// H.NotifyIcon's NotificationIcon.
namespace Hardcodet.Wpf.TaskbarNotification
{
    public enum BalloonIcon
    {
        None,
        Info,
        Warning,
        Error
    }
}
