/*
 * Runs a single-instance WPF window that collects account credentials and checks them with a
 * DroplrHandshakeHelper, showing one of five panels at a time: first run, credentials, verifying,
 * success or failure. The validate button stores the entered username and password and starts a
 * handshake. The helper reports back through HandshakeComplete or HandshakeFailed, which may
 * arrive on another thread, so panel changes go through the Dispatcher. The helper field marks the
 * current attempt, and results from any other helper are ignored. On success the username and API
 * key are saved to settings and the key is handed to the upload queue.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Navigation;
using Welberel.Network;
using Welberel.Util;

namespace Welberel.Ui
{
    /// <summary>
    /// Interaction logic for AccountConfigWindow.xaml
    /// </summary>
    public partial class AccountConfigWindow : Window, IDroplrHandshakeListener
    {
        /// <summary>
        /// Guards INSTANCE, which is read and written both in GetOrCreate and in Window_Closed.
        /// </summary>
        private static readonly object MUTEX = new object();
        private string username;
        private string password;
        /// <summary>
        /// Default border look, captured before any field is flagged red, so the change handlers
        /// can restore it.
        /// </summary>
        private Thickness originalTextThickness;
        private Brush originalTextBoxBrush;
        /// <summary>
        /// The handshake now in progress, or null when none is running; callbacks compare against
        /// it to drop stale results.
        /// </summary>
        private DroplrHandshakeHelper helper;

        private static AccountConfigWindow INSTANCE = null;

        /// <summary>
        /// Reuses the open window if there is one, otherwise builds a new one; calling Show and
        /// Activate every time brings an existing window to the front.
        /// </summary>
        public static AccountConfigWindow GetOrCreate()
        {
            lock (MUTEX)
            {
                if (INSTANCE == null)
                {
                    INSTANCE = new AccountConfigWindow();
                }

                INSTANCE.Show();
                INSTANCE.Activate();
                return INSTANCE;
            }
        }

        private AccountConfigWindow()
        {
            this.InitializeComponent();

            credentialsPanel.Margin = new Thickness(10, 10, 10, 10);
            verifyingPanel.Margin = new Thickness(10, 10, 10, 10);
            successPanel.Margin = new Thickness(10, 10, 10, 10);
            failurePanel.Margin = new Thickness(10, 10, 10, 10);
            firstRunPanel.Margin = new Thickness(10, 10, 10, 10);

            // Both text boxes are later restored to the username box's original thickness and
            // brush.
            this.originalTextThickness = usernameTextbox.BorderThickness;
            this.originalTextBoxBrush = usernameTextbox.BorderBrush;

            // The FirstRun setting picks the starting panel: the first-run panel, or straight to
            // credentials.
            if (Properties.Settings.Default.FirstRun)
            {
                ShowFirstRun();
            }
            else
            {
                ShowCredentials();
            }
        }
        
        /// <summary>
        /// A helper that was cancelled and replaced can still call back; the identity check makes
        /// its result a no-op.
        /// </summary>
        public void HandshakeComplete(DroplrHandshakeHelper helper, string apiKey)
        {
            if (helper != this.helper)
            {
                return;
            }

            this.helper = null;

            // Saves the username captured when validation started, not whatever is in the text box
            // now.
            Properties.Settings.Default.Username = username;
            Properties.Settings.Default.DroplrApiKey = apiKey;
            Properties.Settings.Default.Save();

            Welberel.App.UPLOAD_QUEUE.ApiKey = apiKey;

            // Invoke blocks the calling thread until the success panel is shown.
            this.Dispatcher.Invoke(new Action(() =>
            {
                ShowSuccess();
            }));
        }

        public void HandshakeFailed(DroplrHandshakeHelper helper, Exception e)
        {
            if (helper != this.helper)
            {
                return;
            }

            this.helper = null;

            this.Dispatcher.Invoke(new Action(() =>
            {
                // The failure panel shows only the exception's Message text.
                ShowFailure(e.Message);
            }));
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Prefills the username from the last saved value.
            usernameTextbox.Text = Properties.Settings.Default.Username;
            this.loading.Left = 90;
            this.loading.Image = Properties.Resources.loader;
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            // Cleared under the lock so that GetOrCreate never shows a window that has already
            // closed.
            lock (MUTEX)
            {
                INSTANCE = null;
            }

            // Stops an unfinished handshake; its late callbacks would in any case miss the
            // identity check against the stored helper.
            if (this.helper != null)
            {
                this.helper.Cancel();
            }
        }

        private void NextButton_Click(object sender, RoutedEventArgs e)
        {
            ShowCredentials();
        }

        private void ValidateButton_Click(object sender, RoutedEventArgs e)
        {
            bool somethingNotFilledOut = false;

            // Both fields are checked before returning so that every empty field is marked red at
            // once; editing a field resets its border.
            if (usernameTextbox.Text.Length == 0)
            {
                usernameTextbox.BorderThickness = new Thickness(2);
                usernameTextbox.BorderBrush = System.Windows.Media.Brushes.Red;
                somethingNotFilledOut = true;
            }

            if (passwordTextbox.Password.Length == 0)
            {
                passwordTextbox.BorderThickness = new Thickness(2);
                passwordTextbox.BorderBrush = System.Windows.Media.Brushes.Red;
                somethingNotFilledOut = true;
            }

            // A handshake starts only when both fields are non-empty.
            if (!somethingNotFilledOut)
            {
                // validate settings
                username = usernameTextbox.Text;
                password = passwordTextbox.Password;
                ShowVerifying();
                VerifyCredentials();
            }
        }

        private void UsernameTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            usernameTextbox.BorderThickness = originalTextThickness;
            usernameTextbox.BorderBrush = originalTextBoxBrush;
        }

        private void PasswordTextbox_PasswordChanged(object sender, RoutedEventArgs e)
        {
            passwordTextbox.BorderThickness = originalTextThickness;
            passwordTextbox.BorderBrush = originalTextBoxBrush;
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void CancelVerificationButton_Click(object sender, RoutedEventArgs e)
        {
            // Clearing the reference after Cancel makes any late callback from this helper fail
            // the identity check. A callback may already have cleared it on another thread.
            DroplrHandshakeHelper current = this.helper;
            if (current != null)
            {
                current.Cancel();
            }
            this.helper = null;
            ShowCredentials();
        }

        /// <summary>
        /// Saves the username captured at validation again, then closes; closing runs
        /// Window_Closed.
        /// </summary>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            Properties.Settings.Default.Username = username;
            Properties.Settings.Default.Save();
            Close();
        }

        private void BackButton_Click(object sender, RoutedEventArgs e)
        {
            ShowCredentials();
        }

        /// <summary>
        /// Escape closes from any panel, which also cancels a running handshake via Window_Closed.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
            }
        }

        private void Hyperlink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // Opens the link in an external browser; setting Handled stops WPF from navigating
            // itself.
            IntegrationUtil.OpenInBrowser(e.Uri.ToString());
            e.Handled = true;
        }

        /// <summary>
        /// Each Show method makes exactly one panel visible; Hidden rather than Collapsed keeps the
        /// layout size unchanged.
        /// </summary>
        private void ShowFirstRun()
        {
            firstRunPanel.Visibility = Visibility.Visible;
            credentialsPanel.Visibility = Visibility.Hidden;
            verifyingPanel.Visibility = Visibility.Hidden;
            successPanel.Visibility = Visibility.Hidden;
            failurePanel.Visibility = Visibility.Hidden;

            nextButton.Focus();
        }

        private void ShowCredentials()
        {
            firstRunPanel.Visibility = Visibility.Hidden;
            credentialsPanel.Visibility = Visibility.Visible;
            verifyingPanel.Visibility = Visibility.Hidden;
            successPanel.Visibility = Visibility.Hidden;
            failurePanel.Visibility = Visibility.Hidden;

            usernameTextbox.Focus();
        }

        private void ShowVerifying()
        {
            firstRunPanel.Visibility = Visibility.Hidden;
            credentialsPanel.Visibility = Visibility.Hidden;
            verifyingPanel.Visibility = Visibility.Visible;
            successPanel.Visibility = Visibility.Hidden;
            failurePanel.Visibility = Visibility.Hidden;
        }

        private void ShowSuccess()
        {
            firstRunPanel.Visibility = Visibility.Hidden;
            credentialsPanel.Visibility = Visibility.Hidden;
            verifyingPanel.Visibility = Visibility.Hidden;
            successPanel.Visibility = Visibility.Visible;
            failurePanel.Visibility = Visibility.Hidden;

            closeButton.Focus();
        }

        private void ShowFailure(string message)
        {
            firstRunPanel.Visibility = Visibility.Hidden;
            credentialsPanel.Visibility = Visibility.Hidden;
            verifyingPanel.Visibility = Visibility.Hidden;
            successPanel.Visibility = Visibility.Hidden;
            failurePanel.Visibility = Visibility.Visible;

            backButton.Focus();

            // Displays the handshake error text that HandshakeFailed passed in.
            this.errorTextBlock.Text = message;
        }

        private void VerifyCredentials()
        {
            // The field is assigned before DoHandshake, so even a callback made straight away
            // passes the identity check.
            this.helper = new DroplrHandshakeHelper(username, password, this);
            this.helper.DoHandshake();
        }
    }
}
