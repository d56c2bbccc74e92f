/*
 * Shows one settings window at a time that mirrors application settings and the Windows auto-start
 * registry entry into checkboxes. GetOrCreate builds the window on first use and reuses it, and
 * closing clears the shared reference under the same lock, so the next call builds a fresh one.
 * Control values are loaded on Loaded and written back only by the Save and Advanced buttons,
 * which persist Settings.Default and then set or clear auto-start. The account label is filled on
 * load and refreshed when an account window opened from here closes.
 */
using Welberel.Util;
using System;
using System.Windows;
using System.Windows.Controls;
using Welberel.Properties;

namespace Welberel.Ui
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Lock shared by GetOrCreate and the Closed handler so both see a consistent INSTANCE.
        /// </summary>
        private static readonly object MUTEX = new object();
        /// <summary>
        /// The open window, or null when none is open.
        /// </summary>
        private static SettingsWindow INSTANCE;

        /// <summary>
        /// An already open window is reused and, like a new one, shown and activated, so a repeated
        /// call brings it to the front instead of opening a second.
        /// </summary>
        public static SettingsWindow GetOrCreate()
        {
            lock (MUTEX)
            {
                if (INSTANCE == null)
                {
                    INSTANCE = new SettingsWindow();
                }
                INSTANCE.Show();
                INSTANCE.Activate();
                return INSTANCE;
            }
        }

        /// <summary>
        /// Private so that windows are created only through GetOrCreate.
        /// </summary>
        private SettingsWindow()
        {
            InitializeComponent();
        }

        private void SettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadValues();
        }

        private void SettingsWindow_Closed(object sender, EventArgs e)
        {
            lock (MUTEX)
            {
                // A closed WPF window cannot be shown again, so clearing this makes the next
                // GetOrCreate construct a new one.
                INSTANCE = null;
            }
        }

        /// <summary>
        /// Closes without saving, so changes made in the controls are discarded.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            SaveValues();
            Close();
        }

        private void advancedButton_Click(object sender, RoutedEventArgs e)
        {
            // Values are stored before the advanced window opens, so nothing entered here is lost
            // by the close.
            SaveValues();
            Close(); 
            AdvancedSettingsWindow.GetOrCreate();
        }

        private void ChangeAccountButton_Click(object sender, RoutedEventArgs e)
        {
            AccountConfigWindow window = AccountConfigWindow.GetOrCreate();
            // When the account window closes, the label is re-read from Settings.Default.Username
            // to show any change made there.
            window.Closed += (object s, EventArgs ev) =>
            {
                this.UpdateAccountLabel();
            };
        }

        private void Window_KeyDown(object sender, System.Windows.Input.KeyEventArgs e)
        {
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                this.Close();
            }
        }

        private void SaveValues()
        {
            Settings.Default.StartHidden = startHiddenCheckbox.IsChecked.Value;
            Settings.Default.AutoHideTargetAfterDrop = autohideCheckbox.IsChecked.Value;
            Settings.Default.CheckForUpdates = checkUpdatesCheckbox.IsChecked.Value;
            // The three checkbox values are persisted before the registry entry is touched.
            Settings.Default.Save();

            // Handle set to run when Windows starts
            if (autoStartup.IsChecked != null && autoStartup.IsChecked.Value == true)
            {
                // Auto-start is registered with the path of the running executable.
                string runPath = GetAppExeLocation();
                RegistryUtil.SetAutoStart(runPath);
            }
            else
            {
                RegistryUtil.UnsetAutoStart();
            }
        }

        private void LoadValues() 
        {
            startHiddenCheckbox.IsChecked = Settings.Default.StartHidden;
            autohideCheckbox.IsChecked = Settings.Default.AutoHideTargetAfterDrop;
            checkUpdatesCheckbox.IsChecked = Settings.Default.CheckForUpdates;

            // The checkbox is only ever set to true here; when auto-start is off it keeps its
            // initial state.
            if (RegistryUtil.IsAutoStartEnabled())
            {
                autoStartup.IsChecked = true;
            }

            UpdateAccountLabel();
        }

        private void UpdateAccountLabel()
        {
            // A null or empty username shows the localized not-configured text instead.
            if (Settings.Default.Username == null || Settings.Default.Username.Length == 0)
                accountLoginLabel.Content = I18n.SettingsWindow.Strings.AccountNotConfigured;
            else
                accountLoginLabel.Content = Settings.Default.Username;
        }

        private void ResetTargetButton_Click(object sender, RoutedEventArgs e)
        {
            // Both coordinates become -1 without a Save call, so they are persisted only if
            // Settings.Default.Save runs later, such as through the Save button.
            Settings.Default.DropTargetX = -1;
            Settings.Default.DropTargetY = -1;
        }

        /// <summary>
        /// Gets the path to Welberel.exe
        /// </summary>
        /// <returns>A string containing the path to the currently running executable for Welberel.</returns>
        private string GetAppExeLocation()
        {
            // CodeBase is given as a file URI; LocalPath turns it into an ordinary file system
            // path for the registry entry.
            Uri u = new Uri(System.Reflection.Assembly.GetExecutingAssembly().GetName().CodeBase);
            return u.LocalPath;
        }
    }
}
