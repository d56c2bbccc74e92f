using System;
using System.Diagnostics;
using System.Windows;

namespace Welberel.Util
{
    /// <summary>
    /// This is a utility class that abstracts functionality for working with integration support that isn't provided elsewhere.
    /// </summary>
    public class IntegrationUtil
    {
        /// <summary>
        /// Opens a url in the default browser
        /// </summary>
        /// <param name="url">The url to open</param>
        public static void OpenInBrowser(String url)
        {
            try
            {
                // A URL opens in the default browser through the shell. Any failure is logged and
                // shown, never rethrown to the caller.
                Process.Start(new ProcessStartInfo(url));
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to launch the browser:" + e.Message);
                MessageBox.Show("Failed to launch default browser.");
            }
        }
    }
}
