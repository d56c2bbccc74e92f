using System;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;

namespace Welberel.Util
{
    /// <summary>
    /// This class provides a helpful wrapper around clipboard support in the provided WPF Window.
    /// </summary>
    public class ClipboardHook : IDisposable
    {
        /// <summary>
        /// Next window in the clipboard viewer chain. Zero means this window is last in the chain.
        /// </summary>
        private IntPtr viewerHandle = IntPtr.Zero;
        private IntPtr installedHandle = IntPtr.Zero;
        private HwndSource installedSource;
        private const int WM_DRAWCLIPBOARD = 0x0308;
        private const int WM_CHANGECBCHAIN = 0x030D;
        private IDataObject lastData;

        /// <summary>
        /// Provides the clipboard data object that was captured on the last clipboard change
        /// </summary>
        public IDataObject LastData
        {
            get { return lastData; }
        }

        /// <summary>
        /// Constructor for the ClipboardHook
        /// </summary>
        /// <param name="window">The WPF Window</param>
        /// <exception cref="System.ArgumentNullException"/>
        public ClipboardHook (Window window)
        {
            HwndSource source = PresentationSource.FromVisual(window) as HwndSource;
            if (source == null)
            {
                throw new ArgumentNullException("Could not retrieve HwndSource from provided window.");
            }

            this.installedSource = source;
            this.installedHandle = source.Handle;
            // SetClipboardViewer returns the previous head of the chain, which becomes the window
            // this one forwards to.
            this.viewerHandle = SetClipboardViewer(this.installedHandle);
            source.AddHook(new HwndSourceHook(ClipboardHookHandler));
        }

        /// <summary>
        /// Constructor for the ClipboardHook
        /// </summary>
        /// <param name="source">a WPF Window Source</param>
        public ClipboardHook(HwndSource source)
        {
            this.installedSource = source;
            this.installedHandle = source.Handle;
            this.viewerHandle = SetClipboardViewer(this.installedHandle);
            source.AddHook(new HwndSourceHook(ClipboardHookHandler));
        }

        /// <summary>
        /// Custom clipboard hook Handler
        /// </summary>
        /// <param name="hwnd">the WPF window handle</param>
        /// <param name="msg">the draw or change message</param>
        /// <param name="wParam">parameters</param>
        /// <param name="lParam">params</param>
        /// <param name="handled">a boolean indicating if the draw is handled</param>
        /// <returns>an IntPtr indicating the hook.</returns>
        private IntPtr ClipboardHookHandler(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref Boolean handled)
        {
            switch (msg)
            {
                case WM_DRAWCLIPBOARD:
                    // Each viewer must pass WM_DRAWCLIPBOARD on to the next one, otherwise the
                    // viewers after it stop seeing clipboard changes, even when the read fails
                    // because another process still holds the clipboard open.
                    try
                    {
                        lastData = Clipboard.GetDataObject();
                    }
                    catch (ExternalException e)
                    {
                        lastData = null;
                        Console.WriteLine("Failed to read the clipboard: " + e.Message);
                    }
                    if (viewerHandle != IntPtr.Zero)
                    {
                        SendMessage(viewerHandle, msg, wParam, lParam);
                    }
                    break;
                case WM_CHANGECBCHAIN:
                    // wParam is the window leaving the chain and lParam is its successor. If the
                    // leaving window is our next viewer we link past it, otherwise the message
                    // goes on down the chain.
                    if (wParam == viewerHandle)
                    {
                        viewerHandle = lParam;
                    }
                    else if (viewerHandle != IntPtr.Zero)
                    {
                        SendMessage(viewerHandle, msg, wParam, lParam);
                    }
                    break;
            }

            // Returns zero and leaves handled false, so WPF still processes these messages.
            return IntPtr.Zero;
        }

        /// <summary>
        /// Adds the given window to the chain of clipboard viewers
        /// </summary>
        /// <param name="hWnd">a handle to the window joining the chain</param>
        /// <returns>an IntPtr pointing to the next window in the clipboard viewer chain (See MSDN for more info) </returns>
        [DllImport("user32.dll")]
        private static extern IntPtr SetClipboardViewer(IntPtr hWnd);

        [DllImport("user32.dll")]
        private static extern int ChangeClipboardChain(IntPtr hWnd, IntPtr hWndNext);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        private static extern int SendMessage(IntPtr hWnd, int wMsg, IntPtr wParam, IntPtr lParam);

        /// <summary>
        /// Close's the clipboard chain once the hook is disposed.
        /// </summary>
        public void Dispose()
        {
            // Takes this window out of the chain and hands its place to viewerHandle. Without
            // this, the chain keeps pointing at this handle after disposal.
            ChangeClipboardChain(this.installedHandle, this.viewerHandle);
            this.installedSource.RemoveHook(new HwndSourceHook(ClipboardHookHandler));
        }
    }
}
