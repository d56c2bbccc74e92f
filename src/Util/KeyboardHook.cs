using System;
using System.ComponentModel;
using System.Runtime.InteropServices;
using Windows = System.Windows;
using Forms = System.Windows.Forms;

namespace Welberel.Util
{
    /// <summary>
    /// Registers system-wide hotkeys through user32 and raises KeyPressed when one fires. The
    /// WM_HOTKEY messages go to a hidden native window owned by this object.
    /// </summary>
    public sealed class KeyboardHook : IDisposable
    {
        private Window _window = new Window();
        private int _currentId;

        public KeyboardHook()
        {
            // register the event of the inner native window.
            _window.KeyPressed += delegate (object sender, KeyPressedEventArgs args)
            {
                if (KeyPressed != null)
                {
                    KeyPressed(this, args);
                }
            };
        }

        /// <summary>
        /// Registers a hot key in the system.
        /// </summary>
        /// <param name="hotkey">The hot key to register.</param>
        public void RegisterHotKey(HotKey hotkey)
        {
            // An Id of -1 marks a hotkey that has never had one. Ids are handed out from 1 upwards
            // and kept, so registering the same hotkey again reuses its id.
            if (hotkey.Id == -1)
            {
                hotkey.Id = ++_currentId;
            }
            
            // register the hot key.
            if (!RegisterHotKey(_window.Handle, hotkey.Id, (uint)hotkey.Modifiers, (uint)hotkey.Key))
            {
                // This fails, for example, when another program already holds the same key
                // combination.
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            hotkey.IsRegistered = true;
        }

        public void UnregisterHotKey(HotKey hotkey)
        {
            // Only negative ids are rejected here. Any other failure comes back from user32 as
            // Win32Exception.
            if (hotkey.Id < 0)
            {
                throw new InvalidOperationException("Cannot unregister unregistered hotkeys");
            }

            // unregister the hot key.
            if (!UnregisterHotKey(_window.Handle, hotkey.Id))
            {
                throw new Win32Exception(Marshal.GetLastWin32Error());
            }

            hotkey.IsRegistered = false;
        }

        /// <summary>
        /// A hot key has been pressed.
        /// </summary>
        public event EventHandler<KeyPressedEventArgs> KeyPressed;

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool RegisterHotKey(IntPtr hWnd, int id, uint fsModifiers, uint vk);

        [DllImport("user32.dll", SetLastError = true)]
        private static extern bool UnregisterHotKey(IntPtr hWnd, int id);

        #region IDisposable Members

        public void Dispose()
        {
            // Ids were assigned from 1 to _currentId, so this sweep releases every id ever handed
            // out. Return values are ignored, so ids that are already unregistered do no harm.
            for(int i = _currentId; i > 0; i--)
            {
                UnregisterHotKey(_window.Handle, i);
            }
            _window.Dispose();
        }

        #endregion

        /// <summary>
        /// Represents the window that is used internally to get the messages.
        /// </summary>
        private class Window : Forms.NativeWindow, IDisposable
        {
            private static readonly int WM_HOTKEY = 0x0312;

            public Window()
            {
                // create the handle for the window.
                this.CreateHandle(new Forms.CreateParams());
            }

            /// <summary>
            /// Overridden to get the notifications.
            /// </summary>
            /// <param name="m"></param>
            protected override void WndProc(ref Forms.Message m)
            {
                // The lParam of WM_HOTKEY packs the modifiers in the low word and the virtual-key
                // code in the high word. For example, 0x00410002 gives modifiers 0x0002 and key
                // 0x41.
                base.WndProc(ref m);

                // check if we got a hot key pressed.
                if (m.Msg == WM_HOTKEY)
                {
                    // get the keys.
                    Forms.Keys key = (Forms.Keys)(((int)m.LParam >> 16) & 0xFFFF);
                    KeyModifiers modifier = (KeyModifiers)((int)m.LParam & 0xFFFF);

                    // invoke the event to notify the parent.
                    if (KeyPressed != null)
                    {
                        KeyPressed(this, new KeyPressedEventArgs(modifier, key));
                    }
                }
            }

            public event EventHandler<KeyPressedEventArgs> KeyPressed;

            #region IDisposable Members

            /// <summary>
            /// Destroying the handle ends message delivery. The outer Dispose unregisters the
            /// hotkeys before calling this.
            /// </summary>
            public void Dispose()
            {
                this.DestroyHandle();
            }

            #endregion
        }
    }

    /// <summary>
    /// Event Args for the event that is fired after the hot key has been pressed.
    /// </summary>
    public class KeyPressedEventArgs : EventArgs
    {
        private KeyModifiers modifier;
        private Forms.Keys key;

        internal KeyPressedEventArgs(KeyModifiers modifier, Forms.Keys key)
        {
            this.modifier = modifier;
            this.key = key;
        }

        public KeyModifiers Modifier
        {
            get { return modifier; }
        }

        public Forms.Keys Key
        {
            get { return key; }
        }
    }
}
