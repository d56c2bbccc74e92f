using System.Windows;

namespace Welberel.Util
{
    /// <summary>
    /// Utility class that provides custom screen/system measures
    /// </summary>
    public class ScreenUtil
    {
        /// <summary>
        /// Private so the class is never instantiated; every member is static.
        /// </summary>
        private ScreenUtil() {}
        /// <summary>
        /// Provides the Windows OS's Primary screen bounds. NOTE: This is different from C#'s concept of the Primary Screen
        /// </summary>
        /// <param name="useWpf">A bool is true if we are using windows presentation foundation</param>
        /// <returns>The bounds of the primary screen</returns>
        public static Rect PrimaryScreen(bool useWpf = true)
        {
            // WPF values are in device-independent units (1/96 inch) and Forms values are in
            // physical pixels, so the two agree only at 96 DPI. At 144 DPI a 1920-pixel-wide
            // screen gives 1280 here and 1920 below.
            if (useWpf)
            {
                return new Rect(0,0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight);
            }

            //use .net forms
            var rect = System.Windows.Forms.Screen.PrimaryScreen.Bounds;
            return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Provides the primary screen's work area 
        /// </summary>
        /// <param name="useWpf">A bool is true if we are using windows presentation foundation</param>
        /// <returns>The primary screen's work area bounds</returns>
        public static Rect WorkArea(bool useWpf = true)
        {
            // The work area is the primary screen minus the taskbar and docked toolbars. The same
            // unit difference between the two branches applies.
            if (useWpf)
            {
                return SystemParameters.WorkArea;
            }

            //use .net forms
            var rect = System.Windows.Forms.Screen.PrimaryScreen.WorkingArea;
            return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Provides the work area's bottom position
        /// </summary>
        /// <param name="useWpf">A bool is true if we are using windows presentation foundation</param>
        /// <returns>The double indicating the bottom location of the work area</returns>
        public static double WorkAreaBottom(bool useWpf = true)
        {
            // Both branches read the primary screen only. With useWpf the result is in
            // device-independent units, otherwise it is in pixels.
            if (useWpf)
            {
                return SystemParameters.WorkArea.Bottom;
            }

            return System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Bottom;
        }

        /// <summary>
        /// Provides the work area's right position
        /// </summary>
        /// <param name="useWpf">A bool is true if we are using windows presentation foundation</param>
        /// <returns>The double of the work area's right position</returns>
        public static double WorkAreaRight(bool useWpf = true)
        {
            if (useWpf)
            {
                return SystemParameters.WorkArea.Right;
            }

            return System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Right;
        }

        /// <summary>
        /// Provides the work area's top position
        /// </summary>
        /// <param name="useWpf">A bool is true if we are using windows presentation foundation</param>
        /// <returns>The top position of the work area.</returns>
        public static double WorkAreaTop(bool useWpf = true)
        {
            if (useWpf)
            {
                return SystemParameters.WorkArea.Top;
            }
            return System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Top;
        }

        /// <summary>
        /// Provides the work area's left position
        /// </summary>
        /// <param name="useWpf">A bool is true if we are using windows presentation foundation</param>
        /// <returns>The double indicating the left position of the workArea (Left -> Right)</returns>
        public static double WorkAreaLeft(bool useWpf = true)
        {
            if (useWpf)
            {
                return SystemParameters.WorkArea.Left;
            }

            return System.Windows.Forms.Screen.PrimaryScreen.WorkingArea.Left;
        }

        /// <summary>
        /// Provides the Virtual screen consists of all screens on the desktop. 
        /// (The virtual screen is the bounding rectangle of all displays on the desktop.)
        /// For more information on this, @see https://msdn.microsoft.com/en-us/library/system.windows.systemparameters.virtualscreenleft(v=vs.110).aspx
        /// </summary>
        /// <param name="useWpf">A bool is true if we are using windows presentation foundation</param>
        /// <returns>The bounds of all the desktop displays that are hooked up.</returns>
        public static Rect VirtualScreen(bool useWpf = true)
        {
            // Left and top can be negative when a monitor sits left of or above the primary one.
            // For example, a 1920-wide monitor on the left gives Left = -1920 at 96 DPI.
            if (useWpf)
            {
                return new Rect(SystemParameters.VirtualScreenLeft, SystemParameters.VirtualScreenTop,
                    SystemParameters.VirtualScreenWidth, SystemParameters.VirtualScreenHeight);
            }
            var rect = System.Windows.Forms.SystemInformation.VirtualScreen;
            return new Rect(rect.X, rect.Y, rect.Width, rect.Height);
        }

        /// <summary>
        /// Provides the virtual screen's width
        /// </summary>
        /// <param name="useWpf">A bool is true if we are using windows presentation foundation</param>
        /// <returns>The width as a double</returns>
        public static double VirtualScreenWidth(bool useWpf = true)
        {
            // Spans all monitors, so it can exceed the primary screen width. Two 1920-wide
            // monitors side by side give 3840.
            if (useWpf)
            {
                return SystemParameters.VirtualScreenWidth;
            }
            return System.Windows.Forms.SystemInformation.VirtualScreen.Width;
        }

        /// <summary>
        /// Provides the virtual screen's height
        /// </summary>
        /// <param name="useWpf">A bool is true if we are using windows presentation foundation</param>
        /// <returns>The height as a double</returns>
        public static double VirtualScreenHeight(bool useWpf = true)
        {
            if (useWpf)
            {
                return SystemParameters.VirtualScreenHeight;
            }
            return System.Windows.Forms.SystemInformation.VirtualScreen.Height;
        }
    }
}
