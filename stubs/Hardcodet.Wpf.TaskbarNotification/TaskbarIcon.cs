// Stand-in for the Hardcodet WPF NotifyIcon library's TaskbarIcon, which no registry here serves.
// It keeps the old name and hands the tray work on to H.NotifyIcon.Wpf's TaskbarIcon, whose
// properties (ToolTipText, TrayToolTip, ContextMenu), events (TrayLeftMouseUp, BalloonShowing,
// BalloonClosing), custom balloons and static helpers this class inherits.
using System.Windows;
using H.NotifyIcon.Core;

namespace Hardcodet.Wpf.TaskbarNotification
{
    public class TaskbarIcon : H.NotifyIcon.TaskbarIcon
    {
        private System.Drawing.Icon icon;

        /// <summary>
        /// The icon is built in code, outside any visual tree, so the served package creates it
        /// only when asked to; efficiency mode stays off so the program runs as before.
        /// </summary>
        public TaskbarIcon()
        {
            ForceCreate(false);
        }

        /// <summary>
        /// The tray icon. The served package disposes the old icon whenever this changes, while the
        /// program keeps one icon per state and assigns it again and again, so the package is handed
        /// a copy that it may own, and the getter gives back what the program assigned.
        /// </summary>
        public new System.Drawing.Icon Icon
        {
            get { return icon; }
            set
            {
                icon = value;
                base.Icon = value == null ? null : (System.Drawing.Icon)value.Clone();
            }
        }

        /// <summary>
        /// Shows a standard balloon with one of the system's icons.
        /// </summary>
        public void ShowBalloonTip(string title, string message, BalloonIcon symbol)
        {
            ShowNotification(title, message, ToNotificationIcon(symbol));
        }

        /// <summary>
        /// The icon that shows the given balloon or tool tip, under this class's name.
        /// </summary>
        public static new TaskbarIcon GetParentTaskbarIcon(DependencyObject element)
        {
            return (TaskbarIcon)H.NotifyIcon.TaskbarIcon.GetParentTaskbarIcon(element);
        }

        private static NotificationIcon ToNotificationIcon(BalloonIcon symbol)
        {
            switch (symbol)
            {
                case BalloonIcon.Info: return NotificationIcon.Info;
                case BalloonIcon.Warning: return NotificationIcon.Warning;
                case BalloonIcon.Error: return NotificationIcon.Error;
                default: return NotificationIcon.None;
            }
        }
    }
}
