/*
 * Keeps at most one About window. GetOrCreate creates one on first use or after the previous one
 * was closed, then shows and focuses it. Closing clears the shared instance under the same lock,
 * so the next call builds a fresh window. Links open in the browser, and Escape closes the window.
 */
using System;
using System.Windows;
using System.Windows.Input;
using System.Windows.Navigation;
using Welberel.Util;

namespace Welberel.Ui
{
    public partial class AboutWindow
    {
        private static readonly object MUTEX = new object();

        private static AboutWindow INSTANCE;

        public static AboutWindow GetOrCreate()
        {
            lock (MUTEX)
            {
                if (INSTANCE == null)
                {
                    INSTANCE = new AboutWindow();
                }
                INSTANCE.Show();
                INSTANCE.Activate();
                return INSTANCE;
            }
        }

        private AboutWindow()
        {
            InitializeComponent();
            // The label reads "welberel " followed by the application version.
            nameLabel.Content = "welberel " + App.VERSION;
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            IntegrationUtil.OpenInBrowser(e.Uri.ToString());
            // The event is marked handled so it does not propagate any further.
            e.Handled = true;
        }

        private void AboutWindow_Closed(object sender, EventArgs e)
        {
            lock (MUTEX)
            {
                INSTANCE = null;
            }
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }
    }
}
