/*
 * Edits hotkeys, language, display and proxy settings in one window that GetOrCreate reuses while
 * it is open, with MUTEX guarding the shared INSTANCE. On Loaded, LoadValues copies
 * Settings.Default into the controls and into the keys and modifiers arrays. Key presses in a
 * hotkey textbox then rewrite one array slot, picked by that textbox's Tag. Save checks the number
 * fields and writes every setting. It then swaps each changed shortcut in MainWindow's running
 * hook and reports failed registrations in one message. Closing clears INSTANCE and ends the
 * opacity preview.
 */
using Welberel.Util;
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Welberel.Properties;
using Strings = Welberel.I18n.AdvancedSettingsWindow.Strings;

namespace Welberel.Ui
{
    /// <summary>
    /// Edits the settings that no other window edits: hotkeys, language, display and proxy.
    /// </summary>
    public partial class AdvancedSettingsWindow : Window
    {
        /// <summary>
        /// GetOrCreate and the Closed handler can both touch INSTANCE, so both take this lock.
        /// </summary>
        private static readonly object MUTEX = new object();
        private static AdvancedSettingsWindow INSTANCE;

        /// <summary>
        /// The shortcuts being edited, in the order hide/show, screenshot, composer, clipboard
        /// upload; a key of -1 is a disabled shortcut.
        /// </summary>
        private readonly int[] keys = new int[4];
        /// <summary>
        /// The modifier bits for each shortcut, indexed the same way as keys.
        /// </summary>
        private readonly uint[] modifiers = new uint[4];
        /// <summary>
        /// Built in the constructor after InitializeComponent, because the named textboxes are only
        /// assigned there. The index of a textbox in this array matches its slot in keys and
        /// modifiers.
        /// </summary>
        private TextBox[] hotkeyTextboxes;

        /// <summary>
        /// A WPF window cannot be shown again once it is closed. Closed therefore clears INSTANCE,
        /// and the next call builds a new window instead of reusing the closed one.
        /// </summary>
        public static AdvancedSettingsWindow GetOrCreate()
        {
            lock (MUTEX)
            {
                if (INSTANCE == null)
                {
                    INSTANCE = new AdvancedSettingsWindow();
                }
                INSTANCE.Show();
                INSTANCE.Activate();
                return INSTANCE;
            }
        }

        private AdvancedSettingsWindow()
        {
            InitializeComponent();
            hotkeyTextboxes = new[] { hideShowHotkeyTextbox, screenshotHotkeyTextbox, composerHotkeyTextbox, clipboardUploadHotkeyTextbox };
        }

        private void AdvancedSettingsWindow_Loaded(object sender, RoutedEventArgs e)
        {
            LoadValues();
        }

        private void AdvancedSettingsWindow_Closed(object sender, EventArgs e)
        {
            lock (MUTEX)
            {
                INSTANCE = null;
            }
            // Ends the opacity preview: the stored value is the saved one, or the old one on cancel.
            MainWindow.Instance.UpdateDropTargetOpacity(Settings.Default.MaxOpacity);
        }

        /// <summary>
        /// Escape closes the window without saving, the same as Cancel.
        /// </summary>
        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                this.Close();
            }
        }

        /// <summary>
        /// Slots 0 to 3 are filled in the same order as hotkeyTextboxes, so ShowHotkey(i) shows the
        /// right shortcut in each box.
        /// </summary>
        private void LoadValues()
        {
            keys[0] = Settings.Default.HideShowHotkey;
            modifiers[0] = Settings.Default.HideShowHotkeyModifiers;
            keys[1] = Settings.Default.ScreenshotHotkey;
            modifiers[1] = Settings.Default.ScreenshotHotkeyModifiers;
            keys[2] = Settings.Default.ComposerHotkey;
            modifiers[2] = Settings.Default.ComposerHotkeyModifiers;
            keys[3] = Settings.Default.ClipboardUploadHotkey;
            modifiers[3] = Settings.Default.ClipboardUploadHotkeyModifiers;
            for (int i = 0; i < keys.Length; i++)
            {
                ShowHotkey(i);
            }

            // The default entry stands for an empty ForceLocale; the others are the cultures whose
            // satellite strings ship beside the executable.
            languageCombo.Items.Add(new ComboBoxItem { Content = Strings.DefaultLanguage, Tag = "" });
            // The default entry stays selected unless a culture folder's name matches ForceLocale,
            // ignoring case. Then the last matching entry wins.
            languageCombo.SelectedIndex = 0;
            foreach (string dir in Directory.GetDirectories(AppDomain.CurrentDomain.BaseDirectory))
            {
                // Only folders that hold the satellite assembly count as languages.
                if (!File.Exists(Path.Combine(dir, "welberel.resources.dll")))
                {
                    continue;
                }
                try
                {
                    // The folder name is used as the culture name, for example a folder "de" gives
                    // an entry with Tag "de" shown in its native name.
                    CultureInfo culture = new CultureInfo(Path.GetFileName(dir));
                    languageCombo.Items.Add(new ComboBoxItem { Content = culture.NativeName, Tag = culture.Name });
                    if (culture.Name.Equals(Settings.Default.ForceLocale, StringComparison.OrdinalIgnoreCase))
                    {
                        languageCombo.SelectedIndex = languageCombo.Items.Count - 1;
                    }
                }
                catch (CultureNotFoundException)
                {
                    // Not a culture folder.
                }
            }

            opacitySlider.Value = Settings.Default.MaxOpacity;
            balloonTimeTextbox.Text = Settings.Default.BalloonTime.ToString();
            lastDropsTextbox.Text = Settings.Default.MaxLastDrops.ToString();
            // The checkbox shows the inverse of the stored DontCopyLinks flag, and
            // SaveButton_Click inverts it back.
            copyLinksCheckbox.IsChecked = !Settings.Default.DontCopyLinks;
            startupNotificationCheckbox.IsChecked = Settings.Default.ShowStartupPopup;

            // No separate on/off setting is stored. A non-empty host means the proxy is on and a
            // non-empty username means it uses authentication, which matches how SaveButton_Click
            // blanks them.
            useProxyCheckbox.IsChecked = !string.IsNullOrEmpty(Settings.Default.ProxyHost);
            proxyHostTextbox.Text = Settings.Default.ProxyHost;
            proxyPortTextbox.Text = Settings.Default.ProxyPort.ToString();
            useProxyAuthCheckbox.IsChecked = !string.IsNullOrEmpty(Settings.Default.ProxyUsername);
            proxyUsernameTextbox.Text = Settings.Default.ProxyUsername;
            proxyPasswordTextbox.Password = Settings.Default.ProxyPassword;
        }

        private void ShowHotkey(int i)
        {
            // A key of -1 or below shows the disabled text, whatever the modifiers are. Otherwise
            // HotKey gives the readable form, for example modifiers 2 and key 87 give "Control +
            // W".
            hotkeyTextboxes[i].Text = keys[i] <= -1 ? Strings.DisabledHotkey : new HotKey(modifiers[i], keys[i]).ToString();
        }

        private void HotkeyTextbox_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // While Alt is held, WPF reports Key.System and puts the real key in SystemKey.
            // Without this, Alt shortcuts would record the wrong key.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            // Escape still closes the window, and a modifier alone is not a shortcut yet.
            if (key == Key.Escape || key == Key.LeftCtrl || key == Key.RightCtrl || key == Key.LeftAlt || key == Key.RightAlt
                || key == Key.LeftShift || key == Key.RightShift || key == Key.LWin || key == Key.RWin)
            {
                // Handled stays false here, so Escape still reaches Window_KeyDown.
                return;
            }
            // Each textbox's Tag holds its slot number as text, "0" to "3".
            int i = int.Parse((string)((FrameworkElement)sender).Tag);
            // The Win32 virtual-key code is the number that HotKey casts to a Forms Keys value.
            keys[i] = KeyInterop.VirtualKeyFromKey(key);
            // ModifierKeys has the same bits as KeyModifiers: Alt 1, Control 2, Shift 4, Windows 8.
            modifiers[i] = (uint)Keyboard.Modifiers;
            ShowHotkey(i);
            // Handled keeps the key from also being typed into the textbox.
            e.Handled = true;
        }

        private void DisableHotkeyButton_Click(object sender, RoutedEventArgs e)
        {
            int i = int.Parse((string)((FrameworkElement)sender).Tag);
            // Only the key is reset. The old modifiers stay, and they are not shown or registered
            // while the key is -1.
            keys[i] = -1;
            ShowHotkey(i);
        }

        /// <summary>
        /// Each slider move previews the opacity at once. The Closed handler puts back the stored
        /// value.
        /// </summary>
        private void OpacitySlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The slider's first value is set while the window is built, before it shows anything.
            if (IsLoaded)
            {
                MainWindow.Instance.UpdateDropTargetOpacity(e.NewValue);
            }
        }

        private void NumberTextbox_TextChanged(object sender, TextChangedEventArgs e)
        {
            TextBox textbox = (TextBox)sender;
            // Clears the red border that ParseOrMark set, so the field returns to its style once
            // it is edited.
            textbox.ClearValue(Control.BorderThicknessProperty);
            textbox.ClearValue(Control.BorderBrushProperty);
        }

        private void SaveButton_Click(object sender, RoutedEventArgs e)
        {
            // Every field that does not parse is marked at once, and nothing is saved.
            ushort balloonTime;
            uint lastDrops, proxyPort;
            // The &= operator always evaluates its right side, so every field is checked. A
            // balloon time of "70000" is out of range for ushort, and a negative last-drops count
            // fails uint, so both are marked.
            bool valid = ParseOrMark(balloonTimeTextbox, ushort.TryParse(balloonTimeTextbox.Text, out balloonTime));
            valid &= ParseOrMark(lastDropsTextbox, uint.TryParse(lastDropsTextbox.Text, out lastDrops));
            valid &= ParseOrMark(proxyPortTextbox, uint.TryParse(proxyPortTextbox.Text, out proxyPort));
            if (!valid)
            {
                return;
            }

            // The stored shortcuts are read before they are overwritten, so that Reregister can
            // tell which ones changed.
            int[] oldKeys = { Settings.Default.HideShowHotkey, Settings.Default.ScreenshotHotkey, Settings.Default.ComposerHotkey, Settings.Default.ClipboardUploadHotkey };
            uint[] oldModifiers = { Settings.Default.HideShowHotkeyModifiers, Settings.Default.ScreenshotHotkeyModifiers, Settings.Default.ComposerHotkeyModifiers, Settings.Default.ClipboardUploadHotkeyModifiers };
            Settings.Default.HideShowHotkey = keys[0];
            Settings.Default.HideShowHotkeyModifiers = modifiers[0];
            Settings.Default.ScreenshotHotkey = keys[1];
            Settings.Default.ScreenshotHotkeyModifiers = modifiers[1];
            Settings.Default.ComposerHotkey = keys[2];
            Settings.Default.ComposerHotkeyModifiers = modifiers[2];
            Settings.Default.ClipboardUploadHotkey = keys[3];
            Settings.Default.ClipboardUploadHotkeyModifiers = modifiers[3];

            // The default entry's Tag is an empty string, which stores an empty ForceLocale.
            Settings.Default.ForceLocale = (string)((ComboBoxItem)languageCombo.SelectedItem).Tag;

            Settings.Default.MaxOpacity = opacitySlider.Value;
            Settings.Default.BalloonTime = balloonTime;
            Settings.Default.MaxLastDrops = lastDrops;
            // IsChecked is nullable. Comparing with true treats the indeterminate null state as
            // unchecked.
            Settings.Default.DontCopyLinks = copyLinksCheckbox.IsChecked != true;
            Settings.Default.ShowStartupPopup = startupNotificationCheckbox.IsChecked == true;

            bool useProxy = useProxyCheckbox.IsChecked == true;
            // Authentication only counts while the proxy is on. The port is saved either way.
            bool useProxyAuth = useProxy && useProxyAuthCheckbox.IsChecked == true;
            Settings.Default.ProxyHost = useProxy ? proxyHostTextbox.Text : "";
            Settings.Default.ProxyPort = proxyPort;
            Settings.Default.ProxyUsername = useProxyAuth ? proxyUsernameTextbox.Text : "";
            Settings.Default.ProxyPassword = useProxyAuth ? proxyPasswordTextbox.Password : "";
            // Settings are saved before any hotkey is registered, so a failed registration does
            // not undo them.
            Settings.Default.Save();

            // Collects one line per shortcut that fails to register, so one message can list them
            // all.
            StringBuilder failures = new StringBuilder();
            // Each App field takes the HotKey now in force, which is null for a disabled shortcut.
            App.HIDESHOW_HOTKEY = Reregister(App.HIDESHOW_HOTKEY, oldKeys[0], oldModifiers[0], 0, I18n.TrayMenu.Strings.ToggleTarget, failures);
            App.SCREENSHOT_HOTKEY = Reregister(App.SCREENSHOT_HOTKEY, oldKeys[1], oldModifiers[1], 1, I18n.TrayMenu.Strings.GrabScreenshot, failures);
            App.COMPOSER_HOTKEY = Reregister(App.COMPOSER_HOTKEY, oldKeys[2], oldModifiers[2], 2, I18n.TrayMenu.Strings.ComposeNote, failures);
            App.CLIPBOARDUPLOAD_HOTKEY = Reregister(App.CLIPBOARDUPLOAD_HOTKEY, oldKeys[3], oldModifiers[3], 3, I18n.TrayMenu.Strings.UploadFromClipboard, failures);
            if (failures.Length > 0)
            {
                MessageBox.Show(I18n.MainWindow.Strings.HotkeyRegistrationFailed + failures, I18n.MainWindow.Strings.GlobalShortcutsFailed, MessageBoxButton.OK, MessageBoxImage.Warning);
            }

            // Closing runs the Closed handler, which applies the newly saved MaxOpacity.
            Close();
        }

        /// <summary>
        /// Returns the parse result unchanged, so the caller can fold it into one validity flag
        /// while the field is marked.
        /// </summary>
        private static bool ParseOrMark(TextBox textbox, bool parsed)
        {
            if (!parsed)
            {
                textbox.BorderThickness = new Thickness(2);
                textbox.BorderBrush = System.Windows.Media.Brushes.Red;
            }
            return parsed;
        }

        /// <summary>
        /// Swaps a changed shortcut in the running hook: the old one is unregistered and the new
        /// one, unless disabled, registered. Gives the hotkey now in force.
        /// </summary>
        private HotKey Reregister(HotKey current, int oldKey, uint oldModifiers, int i, string name, StringBuilder failures)
        {
            // An unchanged shortcut keeps its current HotKey object, along with its Id and its
            // registered state.
            if (keys[i] == oldKey && modifiers[i] == oldModifiers)
            {
                return current;
            }

            KeyboardHook hook = MainWindow.Instance.HotkeyHook;
            try
            {
                // Registered is false for null. A failure to unregister is only logged, so the new
                // shortcut is still registered.
                if (HotKey.Registered(current))
                {
                    hook.UnregisterHotKey(current);
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to unregister hotkey " + current + ": " + e.Message);
            }

            // Null is the disabled shortcut. SameKeyAndModifier matches nothing for it, and
            // Registered reports it as not registered.
            if (keys[i] <= -1)
            {
                return null;
            }
            HotKey hotkey = new HotKey(modifiers[i], keys[i]);
            try
            {
                hook.RegisterHotKey(hotkey);
            }
            catch (Exception e)
            {
                // The localized action name and the shortcut text are added as one line to the
                // message. The new HotKey is still returned below.
                failures.Append("\n").Append(name).Append(" - ").Append(hotkey);
                Console.WriteLine("Failed to register hotkey " + hotkey + ": " + e.Message);
            }
            return hotkey;
        }

        /// <summary>
        /// Nothing is written, so the Closed handler restores the opacity from the unchanged
        /// setting.
        /// </summary>
        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
