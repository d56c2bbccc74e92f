using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Welberel.Util
{
    /// <summary>
    /// Window styles that WPF does not offer itself.
    /// </summary>
    public class WindowUtil
    {
        private const int GWL_EXSTYLE = -20;
        private const int WS_EX_TOOLWINDOW = 0x00000080;

        private WindowUtil() {}

        /// <summary>
        /// Gives the window the tool-window extended style, which keeps it out of the task switcher.
        /// </summary>
        public static void ForceToolWindow(Window window)
        {
            IntPtr handle = new WindowInteropHelper(window).Handle;
            int style = GetWindowLong(handle, GWL_EXSTYLE);
            SetWindowLong(handle, GWL_EXSTYLE, style | WS_EX_TOOLWINDOW);
        }

        [DllImport("user32.dll")]
        private static extern int GetWindowLong(IntPtr hWnd, int nIndex);

        [DllImport("user32.dll")]
        private static extern int SetWindowLong(IntPtr hWnd, int nIndex, int dwNewLong);
    }
}
