/*
 * Runs the floating drop-target window and the tray icon through which content is sent to the
 * upload queue, and reflects each upload's progress and outcome back in the interface. Drops,
 * global hotkeys, tray menu items and clipboard uploads all pass an account check first, then
 * become upload contexts submitted to App.UPLOAD_QUEUE. The queue reports back through the
 * IUploadQueueEventListener methods, which hop onto the UI thread and then toggle the upload
 * controls, swap tray icons, copy the URL and record it in the recent-drops list. A single
 * instance is built through a private constructor. It wires up the tray menu, hotkeys and timers
 * in a fixed order, and a native window hook snaps the window to the work-area edges while it is
 * dragged.
 */
using System;
using System.Collections.Specialized;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.IO;
using System.Runtime.InteropServices;
using Welberel.I18n;
using Welberel.Network;
using Welberel.Properties;
using Welberel.Util;
using Hardcodet.Wpf.TaskbarNotification;
using Timer = System.Windows.Forms.Timer;
using Strings = Welberel.I18n.MainWindow.Strings;
using TrayMenu = Welberel.I18n.TrayMenu;

namespace Welberel.Ui
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, IUploadQueueEventListener, IApplicationUpdateEventListener
    {
        /// <summary>
        /// Opacity added or removed on each fade-timer tick; with the 50 ms interval a full fade
        /// from 0 to 1 takes about five ticks, roughly 250 ms.
        /// </summary>
        private static readonly float FADE_RATIO = 0.2f;

        /// <summary>
        /// Brush shown while uploads are accepted; EnableUpload and DisableUpload switch between
        /// this and DISABLED_BACKGROUND.
        /// </summary>
        private static ImageBrush ENABLED_BACKGROUND = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/welberel;component/Images/dropzone.png")));
        private static ImageBrush DISABLED_BACKGROUND = new ImageBrush(new BitmapImage(new Uri("pack://application:,,,/welberel;component/Images/dropzone.png")));

        //do not TryFindResource because of slow startup
        private static BitmapImage NOTE_ICON = new BitmapImage(new Uri("pack://application:,,,/welberel;component/Images/note.png"));
        /// <summary>
        /// Icons for the recent-drops submenu, chosen per entry by its RecentDrop.LinkType;
        /// FILE_ICON is the fallback for any type not matched.
        /// </summary>
        private static BitmapImage FILE_ICON = new BitmapImage(new Uri("pack://application:,,,/welberel;component/Images/file.png"));
        private static BitmapImage LINK_ICON = new BitmapImage(new Uri("pack://application:,,,/welberel;component/Images/link.png"));
        private static BitmapImage IMAGE_ICON = new BitmapImage(new Uri("pack://application:,,,/welberel;component/Images/image.png"));
        private static BitmapImage ARCHIVE_ICON = new BitmapImage(new Uri("pack://application:,,,/welberel;component/Images/archive.png"));
        private static BitmapImage VIDEO_ICON = new BitmapImage(new Uri("pack://application:,,,/welberel;component/Images/video.png"));
        private static BitmapImage AUDIO_ICON = new BitmapImage(new Uri("pack://application:,,,/welberel;component/Images/audio.png"));

        /// <summary>
        /// Tray icon while idle; ResetTrayIcon and TrayFlashTimerTick return the tray to it.
        /// </summary>
        private static readonly System.Drawing.Icon IDLE_ICON = Properties.Resources.active;
        /// <summary>
        /// Shown briefly after an upload when custom balloons are switched off, until the flash
        /// timer restores IDLE_ICON.
        /// </summary>
        private static readonly System.Drawing.Icon FLASH_ICON = Properties.Resources.green;
        /// <summary>
        /// Shown for the whole time an upload holds the controls disabled, until progress frames
        /// replace it.
        /// </summary>
        private static readonly System.Drawing.Icon DISABLED_ICON = Properties.Resources.busy;
        /// <summary>
        /// Ten progress frames, filled by LoadTrayIcons; UpdateIconWithProgress maps a 0–100
        /// percentage onto indexes 0 to 9.
        /// </summary>
        private static System.Drawing.Icon[] PROGRESS = new System.Drawing.Icon[10];

        /// <summary>
        /// Kept only while a check is pending; UpdateAvailable drops the reference after the user
        /// answers.
        /// </summary>
        private UpdateChecker _updateChecker;
        /// <summary>
        /// Owns the global hotkey registrations set up in SetupKeyboardHooks and raises KeyPressed
        /// for them.
        /// </summary>
        private KeyboardHook hook;
        /// <summary>
        /// Created in Window_Loaded, so it is null before then; UploadFromClipboard reports that
        /// case as a hook failure.
        /// </summary>
        private ClipboardHook _clipHook;
        /// <summary>
        /// Direction of the current or next fade: true fades in toward MaxOpacity, false fades out
        /// toward 0.
        /// </summary>
        private bool _fadingIn;

        /// <summary>
        /// Created in SetupTrayIcon during construction; the queue callbacks and most helpers use
        /// it without a null check, so it must exist before any of them run.
        /// </summary>
        private TaskbarIcon trayIcon = null;
        /// <summary>
        /// WinForms timer, so Tick is raised on the creating UI thread and the handler can touch
        /// Opacity directly.
        /// </summary>
        private Timer _fadeTimer = null;
        /// <summary>
        /// One-shot timer: the tick handler disables it after restoring the idle icon.
        /// </summary>
        private System.Windows.Forms.Timer _trayFlashTimer = null;

        /// <summary>
        /// Built once but placed into the tray menu only while an upload runs: inserted at the top
        /// by UploadStarted and removed by UploadCompleted or UploadFailed.
        /// </summary>
        private MenuItem cancelCurrentUpload;
        /// <summary>
        /// Submenu whose children are rebuilt each time the menu opens and cleared when it closes.
        /// </summary>
        private MenuItem lastDrops;
        private MenuItem droplrWebsite;
        private MenuItem composeNote;
        private MenuItem takeScreenshot;
        private MenuItem clipboardUpload;
        private MenuItem resetPosition;
        private MenuItem settings;
        private MenuItem about;
        private MenuItem exit;

        /// <summary>
        /// Custom tooltip for the tray icon; its text shows the version and, during uploads, the
        /// percentage.
        /// </summary>
        private TrayIconPopup _trayIconPopup = null;

        /// <summary>
        /// Static fields initialise in textual order, so the icons and the PROGRESS array above
        /// already exist when this constructor runs and calls LoadTrayIcons.
        /// </summary>
        private static readonly MainWindow INSTANCE = new MainWindow(null);

        public static MainWindow Instance
        {
            get { return INSTANCE; }
        }

        /// <summary>
        /// Order matters: the tray icon and its menu items are created before the window registers
        /// with the upload queue, because every queue callback touches trayIcon and the menu items.
        /// A non-null context is submitted only after all wiring is done.
        /// </summary>
        private MainWindow(UploadContext context = null)
        {
            InitializeComponent();
            LoadTrayIcons();

            Background = ENABLED_BACKGROUND;

            SetupTrayIcon();
            // Results come back asynchronously through UpdateAvailable, since this window is
            // passed as the listener.
            if(Settings.Default.CheckForUpdates)
            {
                _updateChecker = new UpdateChecker(App.VERSION, this);
                _updateChecker.CheckForUpdates();
            }

            App.UPLOAD_QUEUE.AddListener(this);
            SetupKeyboardHooks();

            _fadeTimer = new Timer();
            _fadeTimer.Tick += FadeTimerTick;
            // 50 ms per fade step; together with FADE_RATIO this sets the fade speed.
            _fadeTimer.Interval = 50;

            _trayFlashTimer = new System.Windows.Forms.Timer();
            _trayFlashTimer.Tick += TrayFlashTimerTick;
            // Length of the flash-icon display after a completed upload when balloons are
            // disabled.
            _trayFlashTimer.Interval = 2000;

            if(context != null)
            {
                App.UPLOAD_QUEUE.SubmitUpload(context);
            }
        }

        #region Implement IUploadQueueEventListener

        /// <summary>
        /// The queue may call from a worker thread; in that case the call is re-posted to the UI
        /// dispatcher with the same arguments and this invocation returns at once, so the UI work
        /// below runs only on the dispatcher thread. The other three callbacks follow the same
        /// pattern.
        /// </summary>
        public void UploadStarted(UploadQueue queue, UploadContext context)
        {
            if(Dispatcher.Thread != Thread.CurrentThread)
            {
                var del = new UploadStartedDelegate(UploadStarted);
                Dispatcher.BeginInvoke(del, DispatcherPriority.Normal, queue, context);
                return;
            }

            // Index 0 puts the cancel entry above the recent-drops submenu for the duration of the
            // upload.
            trayIcon.ContextMenu.Items.Insert(0, cancelCurrentUpload);
            DisableUpload();
        }

        /// <summary>
        /// Order on success: drop the cancel entry, copy the URL unless the user disabled it,
        /// record the drop, re-enable controls (which also resets the icon and tooltip), then
        /// announce the URL by balloon or icon flash.
        /// </summary>
        public void UploadCompleted(UploadQueue queue, UploadContext context, string url)
        {
            if(Dispatcher.Thread != Thread.CurrentThread)
            {
                var del = new UploadCompletedDelegate(UploadCompleted);
                Dispatcher.BeginInvoke(del, DispatcherPriority.Normal, queue, context, url);
                return;
            }
            trayIcon.ContextMenu.Items.Remove(cancelCurrentUpload);
            CopyToClipboard(url);
            AddToLastDrops(context, url);
            EnableUpload();
            ShowCustomBalloon(url);
        }

        /// <summary>
        /// Updates the tooltip and icon only; the percentage itself is not checked here, and
        /// UpdateIconWithProgress clamps values above 100.
        /// </summary>
        public void ProgressUpdate(UploadQueue queue, UploadContext context, int progress)
        {
            if(Dispatcher.Thread != Thread.CurrentThread)
            {
                var del = new ProgressUpdateDelegate(ProgressUpdate);
                Dispatcher.BeginInvoke(del, DispatcherPriority.Normal, queue, context, progress);
                return;
            }
            _trayIconPopup.UpdateText("welberel " + App.VERSION + " - " + progress + "%");
            UpdateIconWithProgress(progress);
        }

        public void UploadFailed(UploadQueue queue, UploadContext context, Exception e)
        {
            if (Dispatcher.Thread != Thread.CurrentThread)
            {
                var del = new UploadFailedDelegate(UploadFailed);
                Dispatcher.BeginInvoke(del, DispatcherPriority.Normal, queue, context, e);
                return;
            }

            // The controls are restored before the error balloon so the user can retry straight
            // away.
            trayIcon.ContextMenu.Items.Remove(cancelCurrentUpload);
            EnableUpload();

			string title;
			// The balloon title follows the context type; any type not listed gets the generic
			// failure title, and the exception message becomes the body.
			switch (context.Type)
			{
				case UploadContextType.File: title = Strings.FileUploadFailed; break;
				case UploadContextType.Archive: title = Strings.ArchiveUploadFailed; break;
				case UploadContextType.Text: title = Strings.TextUploadFailed; break;
				case UploadContextType.Link: title = Strings.LinkUploadFailed; break;
				default: title = Strings.UploadFailed; break;
			}

			trayIcon.ShowBalloonTip(title, e.Message, BalloonIcon.Error);
        }

        /// <summary>
        /// Invoked by UpdateChecker when a newer version exists. Yes opens the application URL in
        /// the browser; either answer releases the checker.
        /// </summary>
        public void UpdateAvailable(Welberel.Util.Version version)
        {
            var text = string.Format(Strings.UpdateAvailableText2, version) + "\n" + Strings.UpdateAvailableText;
            var res = MessageBox.Show(text,
                                      "welberel: " + Strings.UpdateAvailableTitle,
                                      MessageBoxButton.YesNo);
            if (res == MessageBoxResult.Yes)
            {
                IntegrationUtil.OpenInBrowser(App.URL);
            }
            _updateChecker = null;
        }
        #endregion

        /// <summary>
        /// Delegate types matching the listener methods, used to re-post those calls through
        /// Dispatcher.BeginInvoke.
        /// </summary>
        private delegate void ProgressUpdateDelegate(UploadQueue queue, UploadContext context, int progress);
        private delegate void UploadFailedDelegate(UploadQueue queue, UploadContext context, Exception e);
        private delegate void UploadCompletedDelegate(UploadQueue queue, UploadContext context, string url);
        private delegate void UploadStartedDelegate(UploadQueue queue, UploadContext context);

        /// <summary>
        /// Public entry point for other windows: with no username the account window opens instead,
        /// and nothing is queued.
        /// </summary>
        public void Upload(UploadContext context)
        {
            if (string.IsNullOrEmpty(Settings.Default.Username))
            {
                UploadWithNoAccount();
                return;
            }
            App.UPLOAD_QUEUE.SubmitUpload(context);
        }

        /// <summary>
        /// Once the window has faded out (Opacity 0 or less) the request is ignored, so a settings
        /// change cannot make a hidden target reappear.
        /// </summary>
        public void UpdateDropTargetOpacity(double opacity)
        {
            if (Opacity <= 0)
            {
                return;
            }

            Opacity = opacity;
        }

        /// <summary>
        /// Exposes the hotkey registrations to other code.
        /// </summary>
        public KeyboardHook HotkeyHook
        {
            get { return hook; }
        }

        /// <summary>
        /// Runs after the window exists: the clipboard hook is created here, the window becomes a
        /// tool window, and the tray tooltip and icon are reset. The bottom-right corner (3) is
        /// only a fallback for when no position is saved.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            _clipHook = new ClipboardHook(this);

            WindowUtil.ForceToolWindow(this);
            ResetTrayIcon();

            SetDragTargetPosition(3);

            // On first run the account window decides what happens next; otherwise the window
            // starts fully transparent and fades in only when StartHidden is off.
            if (Settings.Default.FirstRun)
            {
                HandleFirstRun();
            }
            else
            {
                // Starting at 0 with _fadingIn false means the ToggleVisibility call below flips
                // the direction to fade in.
                Opacity = 0;
                _fadingIn = false;
                if (Settings.Default.ShowStartupPopup)
                {
                    ShowStartupNotification();
                }
                if (!Settings.Default.StartHidden)
                {
                    ToggleVisibility();
                }
            }
        }

        /// <summary>
        /// Tears down the clipboard hook, the shared upload queue, the fade timer and the tray icon
        /// when the window closes.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            _clipHook.Dispose();
            App.UPLOAD_QUEUE.Dispose();
            if (_fadeTimer != null)
            {
                _fadeTimer.Dispose();
            }
            if (trayIcon != null)
            {
                trayIcon.Dispose();
            }
        }

        /// <summary>
        /// Accepts a drag only when it carries text or files, so the cursor shows a no-drop sign
        /// for anything else; Window_DragDrop then chooses between the two.
        /// </summary>
        private void Window_DragOver(object sender, DragEventArgs e)
        {
            // check if the type is acceptable for any of the DragDropEffect values
            if (e.Data.GetDataPresent(DataFormats.StringFormat) ||
                e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                e.Effects = DragDropEffects.All;
            }
            else
            {
                e.Effects = DragDropEffects.None;
            }
            e.Handled = true;
        }

        /// <summary>
        /// Without a configured account the drop is discarded and the account window opens instead.
        /// </summary>
        private void Window_DragDrop(object sender, DragEventArgs e)
        {
            if (string.IsNullOrEmpty(Settings.Default.Username))
            {
                UploadWithNoAccount();
                return;
            }

            // With auto-hide on, the target starts fading out before the upload is queued.
            if (Settings.Default.AutoHideTargetAfterDrop)
            {
                ToggleVisibility();
            }
            // Text takes precedence, so a drag offering both text and files is uploaded as text or
            // a link.
            if (e.Data.GetDataPresent(DataFormats.UnicodeText))
            {
                UploadTextOrLink(e.Data.GetData(DataFormats.UnicodeText).ToString());
            }
            else if (e.Data.GetDataPresent(DataFormats.FileDrop))
            {
                var files = (string[])e.Data.GetData(DataFormats.FileDrop);
                UploadFiles(files);
            }
        }

        private void TrayIcon_TrayLeftMouseUp(object sender, RoutedEventArgs e)
        {
            ToggleVisibility();
        }

        /// <summary>
        /// Lets the borderless window be dragged anywhere; DragHook snaps it to screen edges during
        /// the move.
        /// </summary>
        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            DragMove();
        }

        /// <summary>
        /// Persists the position after a drag so SetDragTargetPosition restores it at the next
        /// start.
        /// </summary>
        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            Settings.Default.DropTargetX = Left;
            Settings.Default.DropTargetY = Top;
            Settings.Default.Save();
        }

        /// <summary>
        /// Checks the configured hotkeys in a fixed order, and only the first match runs.
        /// </summary>
        private void KeyboardHook_KeyPressed(object sender, KeyPressedEventArgs e)
        {
            if (HotKey.SameKeyAndModifier(App.HIDESHOW_HOTKEY, e.Key, e.Modifier))
            {
                ToggleVisibility();
                return;
            }

            if (HotKey.SameKeyAndModifier(App.SCREENSHOT_HOTKEY, e.Key, e.Modifier))
            {
                TakeScreenshot();
                return;
            }

            if (HotKey.SameKeyAndModifier(App.COMPOSER_HOTKEY, e.Key, e.Modifier))
            {
                ShowComposer();
                return;
            }

            if (HotKey.SameKeyAndModifier(App.CLIPBOARDUPLOAD_HOTKEY, e.Key, e.Modifier))
            {
                UploadFromClipboard();
                return;
            }
        }

        /// <summary>
        /// A single directory is archived and a single existing file is sent as-is, while two or
        /// more paths always become one archive. A single path that is neither a directory nor a
        /// file queues nothing.
        /// </summary>
        private void UploadFiles(string[] files)
        {
            if(files.Length == 1)
            {
                if(Directory.Exists(files[0]))
                {
                    App.UPLOAD_QUEUE.SubmitUpload(new ArchiveUploadContext(files));
                    return;
                }

                if(File.Exists(files[0]))
                {
                    App.UPLOAD_QUEUE.SubmitUpload(new SingleFileUploadContext(files[0]));
                    return;
                }
            } else
            {
                App.UPLOAD_QUEUE.SubmitUpload(new ArchiveUploadContext(files));
            }
        }

        private void UploadLink(string text)
        {
            App.UPLOAD_QUEUE.SubmitUpload(new LinkUploadContext(text));
        }

        /// <summary>
        /// Scales the percentage to the nine available steps with integer division: 55% gives
        /// 55*9/100 = 4, so PROGRESS[4]; 100% gives 9. Values above 100 are clamped to the last
        /// frame.
        /// </summary>
        private void UpdateIconWithProgress(int progress)
        {
            int maxIconLevel = PROGRESS.Length - 1;
            int iconLevel = (progress * maxIconLevel) / 100;
            if (iconLevel > maxIconLevel)
            {
                iconLevel = maxIconLevel;
            }
            trayIcon.Icon = PROGRESS[iconLevel];
        }

        /// <summary>
        /// Used when uploads end and at load; needs _trayIconPopup, which SetupTrayIcon creates.
        /// </summary>
        private void ResetTrayIcon()
        {
            _trayIconPopup.UpdateText("welberel " + App.VERSION);
            trayIcon.Icon = IDLE_ICON;
        }

        /// <summary>
        /// Mirror of DisableUpload: drops are accepted again, the three upload menu items are
        /// re-enabled, and the tray returns to its idle look.
        /// </summary>
        private void EnableUpload()
        {
            AllowDrop = true;
            takeScreenshot.IsEnabled = true;
            composeNote.IsEnabled = true;
            clipboardUpload.IsEnabled = true;
            Background = ENABLED_BACKGROUND;
            ResetTrayIcon();
        }

        /// <summary>
        /// While an upload runs, new drops and the note, screenshot and clipboard actions are
        /// blocked, and the tray shows the busy icon until progress frames arrive.
        /// </summary>
        private void DisableUpload()
        {
            AllowDrop = false;
            takeScreenshot.IsEnabled = false;
            composeNote.IsEnabled = false;
            clipboardUpload.IsEnabled = false;
            Background = DISABLED_BACKGROUND;

            trayIcon.Icon = DISABLED_ICON;
        }

        /// <summary>
        /// Flips the fade direction and starts the timer; calling it mid-fade reverses the fade
        /// from the current opacity. The window is raised and activated first, so a fade-in is
        /// never hidden behind other windows.
        /// </summary>
        private void ToggleVisibility()
        {
            Topmost = true;
            Activate();

            if (_fadingIn)
            {
                _fadingIn = false;
                _fadeTimer.Enabled = true;
            }
            else
            {
                _fadingIn = true;
                _fadeTimer.Enabled = true;
            }
        }

        /// <summary>
        /// Each tick moves Opacity by FADE_RATIO and keeps the timer running until the target is
        /// reached. A fade-in caps at MaxOpacity, so with MaxOpacity 0.9 the value goes 0, 0.2 …
        /// 0.8, then 1.0 is cut back to 0.9.
        /// </summary>
        private void FadeTimerTick(object sender, EventArgs e)
        {
            if (_fadingIn)
            {
                Opacity += FADE_RATIO;
                // The timer decision is taken before clamping, so an overshoot stops the timer and
                // is then corrected below.
                _fadeTimer.Enabled = Opacity < Settings.Default.MaxOpacity;
                if (Opacity > Settings.Default.MaxOpacity)
                {
                    Opacity = Settings.Default.MaxOpacity;
                }
            }
            else
            {
                Opacity -= FADE_RATIO;
                _fadeTimer.Enabled = Opacity > 0;
            }
        }

        /// <summary>
        /// Ends the flash started by ShowCustomBalloon by restoring the idle icon and switching
        /// itself off.
        /// </summary>
        private void TrayFlashTimerTick(object sender, EventArgs e)
        {
            trayIcon.Icon = IDLE_ICON;
            _trayFlashTimer.Enabled = false;
        }

        private void ShowAbout()
        {
            AboutWindow.GetOrCreate().Show();
        }

        private void ShowSettings()
        {
            SettingsWindow.GetOrCreate().Show();
        }

        private void ShowAccount()
        {
            AccountConfigWindow.GetOrCreate().Show();
        }

        /// <summary>
        /// With no saved position (either coordinate -1), the window is placed in the requested
        /// corner: 0 top-left, 1 top-right, 2 bottom-left, anything else bottom-right. With a saved
        /// position, it is pulled back inside the work area if any edge lies outside. Either way
        /// the result is saved and applied.
        /// </summary>
        private void SetDragTargetPosition(int location = 3)
        {
            bool noSavedPosition = Settings.Default.DropTargetX == -1 || Settings.Default.DropTargetY == -1;
            if (noSavedPosition)
            {
                switch (location)
                {
                    case 0:
                        Settings.Default.DropTargetX = 0;
                        Settings.Default.DropTargetY = 0;
                        break;
                    case 1:
                        // Subtracting the window width keeps the whole window inside the right
                        // edge of the work area.
                        Settings.Default.DropTargetX = ScreenUtil.WorkAreaRight(true) - Width;
                        Settings.Default.DropTargetY = 0;
                        break;
                    case 2:
                        Settings.Default.DropTargetX = 0;
                        Settings.Default.DropTargetY = ScreenUtil.WorkAreaBottom(true) - Height;
                        break;
                    default:
                        Settings.Default.DropTargetX = ScreenUtil.WorkAreaRight(true) - Width;
                        Settings.Default.DropTargetY = ScreenUtil.WorkAreaBottom(true) - Height;
                        break;
                }
                Settings.Default.Save();
            }
            else
            {
                // Clamping is done per axis, and each axis checks one side at a time: the left or
                // top edge first, then the right or bottom edge.
                if (Settings.Default.DropTargetX < ScreenUtil.WorkAreaLeft(true))
                {
                    Settings.Default.DropTargetX = ScreenUtil.WorkAreaLeft(true);
                    Settings.Default.Save();
                }
                else if (Settings.Default.DropTargetX + Width > ScreenUtil.WorkAreaRight(true))
                {
                    Settings.Default.DropTargetX = ScreenUtil.WorkAreaRight(true) - Width;
                    Settings.Default.Save();
                }
                if (Settings.Default.DropTargetY < ScreenUtil.WorkAreaTop(true))
                {
                    Settings.Default.DropTargetY = ScreenUtil.WorkAreaTop(true);
                    Settings.Default.Save();
                }
                else if (Settings.Default.DropTargetY + Height > ScreenUtil.WorkAreaBottom(true))
                {
                    Settings.Default.DropTargetY = ScreenUtil.WorkAreaBottom(true) - Height;
                    Settings.Default.Save();
                }
            }
            Left = Settings.Default.DropTargetX;
            Top = Settings.Default.DropTargetY;
        }

        /// <summary>
        /// The FirstRun flag is cleared and saved at once, so the next launch takes the normal path
        /// even if the account window is still open. When that window closes, the user gets a
        /// warning or the start notification, and the drop target then fades in.
        /// </summary>
        private void HandleFirstRun()
        {
            Opacity = 0;
            _fadingIn = false;
            AccountConfigWindow w = AccountConfigWindow.GetOrCreate();
            w.Closed += delegate {
                                      if (Settings.Default.Username == null || Settings.Default.Username.Length == 0)
                                      {
                                          trayIcon.ShowBalloonTip(
                                              Strings.AccountNotConfiguredTitle, Strings.AccountNotConfiguredText,
                                              BalloonIcon.Warning);
                                      }
                                      else
                                      {
                                          ShowStartupNotification();
                                      }
                                      ToggleVisibility();
                                  };
            Settings.Default.FirstRun = false;
            Settings.Default.Save();
        }

        /// <summary>
        /// The hint names the hide/show hotkey when one is configured; otherwise a generic sharing
        /// text is shown.
        /// </summary>
        private void ShowStartupNotification()
        {
            if (App.HIDESHOW_HOTKEY == null)
            {
                trayIcon.ShowBalloonTip(Strings.StartNotificationTitle, Welberel.I18n.AccountConfigWindow.Strings.StartSharing, BalloonIcon.Info);
            } else {
                trayIcon.ShowBalloonTip(Strings.StartNotificationTitle, string.Format(Strings.StartNotificationText, App.HIDESHOW_HOTKEY), BalloonIcon.Info);
            }
        }

        /// <summary>
        /// Shared fallback for every upload path when no username is set. It opens the account
        /// window and warns again on close if the username is still empty.
        /// </summary>
        private void UploadWithNoAccount()
        {
            AccountConfigWindow w = AccountConfigWindow.GetOrCreate();

            w.Closed += delegate
            {
                if (Settings.Default.Username == null || Settings.Default.Username.Length == 0)
                {
                    trayIcon.ShowBalloonTip(
                        Strings.AccountNotConfiguredTitle, Strings.AccountNotConfiguredText,
                        BalloonIcon.Warning);
                }
            };
            w.Show();
        }

        /// <summary>
        /// Optional text pre-fills the note composer, which UploadTextOrLink uses for dropped or
        /// copied plain text.
        /// </summary>
        private void ShowComposer(string text = null)
        {
            if (string.IsNullOrEmpty(Settings.Default.Username))
            {
                UploadWithNoAccount();
                return;
            }

            ComposerWindow.GetOrCreate(text);
        }

        /// <summary>
        /// Refuses to start while the queue is locked by a running upload, so a screenshot is not
        /// taken that could not be queued.
        /// </summary>
        private void TakeScreenshot()
        {
            if (string.IsNullOrEmpty(Settings.Default.Username))
            {
                UploadWithNoAccount();
                return;
            }

            if (App.UPLOAD_QUEUE.IsLocked)
            {
                MessageBox.Show(Strings.UploadInProgressText, Strings.UploadInProgressTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                return;
            }
            ScreenshotWindow.GetOrCreate();
        }

        /// <summary>
        /// Works from the last data the clipboard hook captured, not a fresh clipboard read. Text
        /// is tried first, then a file list, then a bitmap, and any other format is ignored
        /// silently. Only the file and bitmap branches check the queue lock.
        /// </summary>
        private void UploadFromClipboard()
        {
            if (string.IsNullOrEmpty(Settings.Default.Username))
            {
                UploadWithNoAccount();
                return;
            }

            if (_clipHook == null)
            {
                MessageBox.Show(Strings.ClipboardUploadHookFailedText, Strings.ClipboardUploadFailedTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (_clipHook.LastData == null)
            {
                MessageBox.Show(Strings.NoDataInClipboard, Strings.ClipboardUploadFailedTitle, MessageBoxButton.OK, MessageBoxImage.Warning);
                return;
            }
            if (_clipHook.LastData.GetDataPresent(DataFormats.Text))
            {
                UploadTextOrLink((string)_clipHook.LastData.GetData(DataFormats.UnicodeText));
            }
            else if (_clipHook.LastData.GetDataPresent(DataFormats.FileDrop))
            {
                if (App.UPLOAD_QUEUE.IsLocked)
                {
                    MessageBox.Show(Strings.UploadInProgressText, Strings.UploadInProgressTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var files = (string[])_clipHook.LastData.GetData(DataFormats.FileDrop);
                UploadFiles(files);
            }
            else if (_clipHook.LastData.GetDataPresent(DataFormats.Bitmap))
            {
                if (App.UPLOAD_QUEUE.IsLocked)
                {
                    MessageBox.Show(Strings.UploadInProgressText, Strings.UploadInProgressTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    return;
                }

                var bitmap = (BitmapSource)_clipHook.LastData.GetData(DataFormats.Bitmap);
                UploadImage(bitmap);
            }
        }

        /// <summary>
        /// Honours the DontCopyLinks setting. Any exception from the clipboard write is logged to
        /// the console and shown to the user rather than passed on to the caller.
        /// </summary>
        private void CopyToClipboard(string text)
        {
            if (Settings.Default.DontCopyLinks)
            {
                return;
            }

            try
            {
                Clipboard.SetText(text);
            }
            catch (Exception e)
            {
                Console.WriteLine("Failed to copy to clipboard: " + e.Message);
                MessageBox.Show(Strings.ClipboardCopyFailText, Strings.ClipboardCopyFailTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

        /// <summary>
        /// Newest entries go to index 0, and the list is trimmed from its end to MaxLastDrops. For
        /// example, with a limit of 5 and 5 entries stored, inserting a sixth pushes the oldest to
        /// index 5, where RemoveAt(5) drops it.
        /// </summary>
        private void AddToLastDrops(UploadContext context, string url)
        {
            if (Settings.Default.LastUploads == null)
            {
                Settings.Default.LastUploads = new StringCollection();
            }
            var drop = RecentDrop.CreateFromUploadContextAndUrl(context, url);
            Settings.Default.LastUploads.Insert(0, drop.ToString());
            while (Settings.Default.LastUploads.Count > Settings.Default.MaxLastDrops)
            {
                Settings.Default.LastUploads.RemoveAt((int)Settings.Default.MaxLastDrops);
            }
            Settings.Default.Save();
        }

        /// <summary>
        /// Each configured hotkey (a key value above -1) is stored on App and registered. A failed
        /// registration sets its bit in mask, so every failure is collected into one warning
        /// instead of a dialog per key.
        /// </summary>
        private void SetupKeyboardHooks()
        {
            byte flagHideShow = 0x1;
            byte flagScreenshot = 0x2;
            byte flagComposer = 0x4;
            byte flagClipboardUpload = 0x8;
            byte mask = 0x0;
            hook = new KeyboardHook();
            hook.KeyPressed += KeyboardHook_KeyPressed;

            if (Settings.Default.HideShowHotkey > -1)
            {
                App.HIDESHOW_HOTKEY = new HotKey(Settings.Default.HideShowHotkeyModifiers, Settings.Default.HideShowHotkey);
                try
                {
                    hook.RegisterHotKey(App.HIDESHOW_HOTKEY);
                }
                catch (Exception e)
                {
                    mask |= flagHideShow;
                    Console.WriteLine("Failed to register hotkey for hide/show: " + e.Message);
                }
            }

            if (Settings.Default.ScreenshotHotkey > -1)
            {
                App.SCREENSHOT_HOTKEY = new HotKey(Settings.Default.ScreenshotHotkeyModifiers, Settings.Default.ScreenshotHotkey);
                try
                {
                    hook.RegisterHotKey(App.SCREENSHOT_HOTKEY);
                }
                catch (Exception e)
                {
                    mask |= flagScreenshot;
                    Console.WriteLine("Failed to register global hotkey for screenshots: " + e.Message);
                }
            }

            if (Settings.Default.ComposerHotkey > -1)
            {
                App.COMPOSER_HOTKEY = new HotKey(Settings.Default.ComposerHotkeyModifiers, Settings.Default.ComposerHotkey);
                try
                {
                    hook.RegisterHotKey(App.COMPOSER_HOTKEY);
                }
                catch (Exception e)
                {
                    mask |= flagComposer;
                    Console.WriteLine("Failed to register global hotkey for composer: " + e.Message);
                }
            }

            if (Settings.Default.ClipboardUploadHotkey > -1)
            {
                App.CLIPBOARDUPLOAD_HOTKEY = new HotKey(Settings.Default.ClipboardUploadHotkeyModifiers, Settings.Default.ClipboardUploadHotkey);
                try
                {
                    hook.RegisterHotKey(App.CLIPBOARDUPLOAD_HOTKEY);
                }
                catch (Exception e)
                {
                    mask |= flagClipboardUpload;
                    Console.WriteLine("Failed to register global hotkey for upload from clipboard: " + e.Message);
                }
            }

            // Example: if the screenshot and composer registrations fail, mask is 0x2 | 0x4 = 0x6,
            // and the message lists exactly those two actions with their key combinations.
            if (mask > 0)
            {
                var sb = new StringBuilder();
                sb.Append(Strings.HotkeyRegistrationFailed);
                if ((mask & flagHideShow) > 0)
                {
                    sb.Append("\n").Append(TrayMenu.Strings.ToggleTarget).Append(" - ").Append(App.HIDESHOW_HOTKEY.ToString());
                }
                if ((mask & flagScreenshot) > 0)
                {
                    sb.Append("\n").Append(TrayMenu.Strings.GrabScreenshot).Append(" - ").Append(App.SCREENSHOT_HOTKEY.ToString());
                }
                if ((mask & flagComposer) > 0)
                {
                    sb.Append("\n").Append(TrayMenu.Strings.ComposeNote).Append(" - ").Append(App.COMPOSER_HOTKEY.ToString());
                }
                if ((mask & flagClipboardUpload) > 0)
                {
                    sb.Append("\n").Append(TrayMenu.Strings.UploadFromClipboard).Append(" - ").Append(App.CLIPBOARDUPLOAD_HOTKEY.ToString());
                }
                MessageBox.Show(sb.ToString(), Strings.GlobalShortcutsFailed, MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Fills the static PROGRESS array in frame order; the constructor calls it before any
        /// progress update can run.
        /// </summary>
        private void LoadTrayIcons()
        {
            PROGRESS[0] = Properties.Resources.p0;
            PROGRESS[1] = Properties.Resources.p1;
            PROGRESS[2] = Properties.Resources.p2;
            PROGRESS[3] = Properties.Resources.p3;
            PROGRESS[4] = Properties.Resources.p4;
            PROGRESS[5] = Properties.Resources.p5;
            PROGRESS[6] = Properties.Resources.p6;
            PROGRESS[7] = Properties.Resources.p7;
            PROGRESS[8] = Properties.Resources.p8;
            PROGRESS[9] = Properties.Resources.p9;
        }

        /// <summary>
        /// Builds the tray icon, its whole context menu and its popup. The same menu is also
        /// attached to the window, so right-clicking the drop target shows it. The recent-drops
        /// submenu is filled lazily on each open.
        /// </summary>
        private void SetupTrayIcon()
        {
            this.trayIcon = new TaskbarIcon
            {
                UseLayoutRounding = true,
                ToolTipText = "welberel " + App.VERSION,
                Icon = IDLE_ICON
            };

            var contextMenu = new ContextMenu();
            // Display formatting mode gives sharper menu text at small sizes.
            TextOptions.SetTextFormattingMode(contextMenu, TextFormattingMode.Display); 

            cancelCurrentUpload = new MenuItem
            {
                Header = TrayMenu.Strings.CancelUpload,
                Foreground = Brushes.DarkRed
            };
            cancelCurrentUpload.Click += (s2, e2) => App.UPLOAD_QUEUE.CancelCurrentUpload();

            lastDrops = new MenuItem
            {
                Header = TrayMenu.Strings.LastDrops
            };
            // Runs on every menu open: hotkey hints are refreshed so only registered hotkeys are
            // shown, and the recent-drops submenu is rebuilt from settings.
            contextMenu.Opened += (s, e) =>
            {
                composeNote.InputGestureText = HotKey.Registered(App.COMPOSER_HOTKEY) ? App.COMPOSER_HOTKEY.ToString() : null;
                takeScreenshot.InputGestureText = HotKey.Registered(App.SCREENSHOT_HOTKEY) ? App.SCREENSHOT_HOTKEY.ToString() : null;
                clipboardUpload.InputGestureText = HotKey.Registered(App.CLIPBOARDUPLOAD_HOTKEY) ? App.CLIPBOARDUPLOAD_HOTKEY.ToString() : null;

                // An empty or missing history shows a single disabled placeholder and skips the
                // Clear item.
                if (Settings.Default.LastUploads == null || Settings.Default.LastUploads.Count == 0)
                {
                    var mi = new MenuItem
                    {
                        Header = TrayMenu.Strings.NoDrops,
                        IsEnabled = false
                    };
                    lastDrops.Items.Add(mi);
                    return;
                }

                // Entries that fail to parse are skipped and do not count toward the MaxLastDrops
                // cap on shown items.
                int i = 0;
                foreach (var item in Settings.Default.LastUploads)
                {
                    var recent = RecentDrop.CreateFromString(item);
                    if (recent != null)
                    {
                        // The leading underscore makes the first character of the drop text the
                        // menu access key.
                        var mi = new MenuItem() { Header = "_" + recent.Text };
                        Image icon;
                        switch (recent.Type)
                        {
                            case RecentDrop.LinkType.Image: icon = new Image { Source = IMAGE_ICON }; break;
                            case RecentDrop.LinkType.Link: icon = new Image { Source = LINK_ICON }; break;
                            case RecentDrop.LinkType.Note: icon = new Image { Source = NOTE_ICON }; break;
                            case RecentDrop.LinkType.Archive: icon = new Image { Source = ARCHIVE_ICON }; break;
                            case RecentDrop.LinkType.Audio: icon = new Image { Source = AUDIO_ICON }; break;
                            case RecentDrop.LinkType.Video: icon = new Image { Source = VIDEO_ICON }; break;
                            default: icon = new Image { Source = FILE_ICON }; break;
                        }
                        mi.Icon = icon;
                        // Clicking a past drop copies its URL again and forces the balloon even
                        // when balloons are off.
                        mi.Click += (s2, e2) =>
                        {
                            CopyToClipboard(recent.Url);
                            ShowCustomBalloon(recent.Url, true);
                        };
                        lastDrops.Items.Add(mi);
                        if (++i >= Settings.Default.MaxLastDrops)
                        {
                            break;
                        }
                    }
                }

                lastDrops.Items.Add(new Separator());
                var clear = new MenuItem { Header = TrayMenu.Strings.Clear };
                // Clears the stored history only; the submenu empties on close and is rebuilt from
                // settings at the next open.
                clear.Click += (s3,e3) =>
                {
                    Settings.Default.LastUploads.Clear();
                    Settings.Default.Save();
                };
                lastDrops.Items.Add(clear);
            };
            // Clearing on close stops the next Opened handler from appending a second copy of the
            // entries.
            contextMenu.Closed += (s, e) => lastDrops.Items.Clear();

            droplrWebsite = new MenuItem
            {
                Header = TrayMenu.Strings.DroplrWebsite
            };
            droplrWebsite.Click += (s, e) => IntegrationUtil.OpenInBrowser("http://droplr.com/");

            composeNote = new MenuItem
            {
                Header = TrayMenu.Strings.ComposeNote
            };
            composeNote.Click += (s, e) => ShowComposer();

            takeScreenshot = new MenuItem
            {
                Header = TrayMenu.Strings.GrabScreenshot
            };
            takeScreenshot.Click += (s, e) => TakeScreenshot();

            clipboardUpload = new MenuItem
            {
                Header = TrayMenu.Strings.UploadFromClipboard
            };
            clipboardUpload.Click += (s, e) => UploadFromClipboard();

            resetPosition = new MenuItem
            {
                Header = TrayMenu.Strings.TargetPosition
            };
            // Diagnostic entry, added only in debug builds, that compares the two sets of screen
            // metrics (flags true and false) and the computed bottom-right position.
            if (App.DEBUG)
            {
                var debugItem = new MenuItem
                    {
                        Header = "[DEBUG] Location/Size",
                    };
                debugItem.Click += (s,e) => {
                            var sb = new StringBuilder();
                            sb.Append("WPF WorkArea: ").Append(ScreenUtil.WorkArea(true)).Append("\n");
                            sb.Append("WPF VirtualScreenHeight: ").Append(ScreenUtil.VirtualScreenHeight(true)).Append("\n");
                            sb.Append("WPF VirtualScreenWidth: ").Append(ScreenUtil.VirtualScreenWidth(true)).Append("\n");
                            sb.Append("---").Append("\n");
                            sb.Append("WinForms WorkArea: ").Append(ScreenUtil.WorkArea(false)).Append("\n");
                            sb.Append("WinForms VirtualScreenHeight: ").Append(ScreenUtil.VirtualScreenHeight(false)).Append("\n");
                            sb.Append("WinForms VirtualScreenWidth: ").Append(ScreenUtil.VirtualScreenWidth(false)).Append("\n");
                            sb.Append("---").Append("\n");
                            var point = new Point
                                            {
                                                X = ScreenUtil.WorkAreaRight(true) - Width,
                                                Y = ScreenUtil.WorkAreaBottom(true) - Height
                                            };
                            sb.Append("WPF Bottom right position: ").Append(point).Append("\n");
                            point = new Point
                                        {
                                            X = ScreenUtil.WorkAreaRight(false) - Width,
                                            Y = ScreenUtil.WorkAreaBottom(false) - Height
                                        };
                            sb.Append("WinForms Bottom right position: ").Append(point).Append("\n");
                            sb.Append("---").Append("\n");
                            sb.Append("Window size: W:").Append(Width).Append(", H:").Append(Height).Append("\n");
                            MessageBox.Show(sb.ToString());
                    };
                resetPosition.Items.Add(debugItem);
                resetPosition.Items.Add(new Separator());
            }       
            // Each position item first marks the saved position as missing with -1, which makes
            // SetDragTargetPosition compute and save the chosen corner.
            var mi0 = new MenuItem { Header = TrayMenu.Strings.PositionTopLeft };
            mi0.Click += (s, e) =>
                             {
                                 Settings.Default.DropTargetX = -1;
                                 Settings.Default.DropTargetY = -1;
                                 SetDragTargetPosition(0);
                             };
            resetPosition.Items.Add(mi0);
            var mi1 = new MenuItem { Header = TrayMenu.Strings.PositionTopRight };
            mi1.Click += (s, e) =>
                             {
                                 Settings.Default.DropTargetX = -1;
                                 Settings.Default.DropTargetY = -1;
                                 SetDragTargetPosition(1);
                             };
            resetPosition.Items.Add(mi1);
            var mi2 = new MenuItem { Header = TrayMenu.Strings.PositionBottomLeft };
            mi2.Click += (s, e) =>
                             {
                                 Settings.Default.DropTargetX = -1;
                                 Settings.Default.DropTargetY = -1;
                                 SetDragTargetPosition(2);
                             };
            resetPosition.Items.Add(mi2);
            var mi3 = new MenuItem { Header = TrayMenu.Strings.PositionBottomRight };
            mi3.Click += (s, e) =>
                             {
                                 Settings.Default.DropTargetX = -1;
                                 Settings.Default.DropTargetY = -1;
                                 SetDragTargetPosition(3);
                             };
            resetPosition.Items.Add(mi3);

            settings = new MenuItem
            {
                Header = TrayMenu.Strings.Settings
            };
            settings.Click += (s, e) => ShowSettings();

            about = new MenuItem
            {
                Header = TrayMenu.Strings.About
            };
            about.Click += (s, e) => ShowAbout();


            exit = new MenuItem
            {
                Header = TrayMenu.Strings.Exit
            };
            exit.Click += (s, e) => Application.Current.Shutdown();

            // Final menu order; UploadStarted later inserts the cancel item above the recent-drops
            // submenu.
            contextMenu.Items.Add(lastDrops);
            contextMenu.Items.Add(droplrWebsite);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(composeNote);
            contextMenu.Items.Add(takeScreenshot);
            contextMenu.Items.Add(clipboardUpload);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(resetPosition);
            contextMenu.Items.Add(settings);
            contextMenu.Items.Add(about);
            contextMenu.Items.Add(new Separator());
            contextMenu.Items.Add(exit);

            trayIcon.ContextMenu = contextMenu;
            ContextMenu = contextMenu;

            // The popup must exist before Window_Loaded calls ResetTrayIcon, which writes to it.
            _trayIconPopup = new TrayIconPopup();
            trayIcon.TrayToolTip = _trayIconPopup;
            trayIcon.TrayLeftMouseUp += TrayIcon_TrayLeftMouseUp;
        }

        private void UploadTextOrLink(string text)
        {
            if (text.StartsWith("http://") || text.StartsWith("https://"))
            {
                UploadLink(text);
            }
            else
            {
                ShowComposer(text);
            }
        }

        /// <summary>
        /// Saves the clipboard bitmap as PNG to a new temp file and queues it under a generated
        /// name. If writing fails, the temp file is removed where possible and a balloon reports
        /// the error.
        /// </summary>
        private void UploadImage(BitmapSource image)
        {
            string tempFile = null;
            try
            {
                tempFile = Path.GetTempFileName();
                using (var stream = new FileStream(tempFile, FileMode.Create))
                {
                    BitmapEncoder encoder = new PngBitmapEncoder();
                    encoder.Frames.Add(BitmapFrame.Create(image));
                    encoder.Save(stream);
                }
            }
            catch (Exception e)
            {
                // Cleanup errors are ignored so the original failure is still reported.
                try
                {
                    if (tempFile != null)
                    {
                        File.Delete(tempFile);
                    }
                }catch(Exception){}
                Console.WriteLine("Failed to save image in clipboard to temporary file: " + e.Message);
                trayIcon.ShowBalloonTip(Strings.ClipboardImageUploadFailedTitle, Strings.ClipboardImageUploadFailedText,
                                        BalloonIcon.Error);
                return;
            }

            var now = DateTime.Now;
            // The short date and time are culture-formatted; replacing ':' and '/' with '-' keeps
            // characters that Windows rejects in file names out of the upload name.
            string dateAndTime = (now.ToShortDateString() + "_" + now.ToShortTimeString()).Replace(':', '-').Replace('/', '-');
            string uploadName = "clipboardimage_" + dateAndTime + ".png";
            var ctx = new TemporaryFileUploadContext(tempFile, uploadName) ;
            App.UPLOAD_QUEUE.SubmitUpload(ctx);
        }

        /// <summary>
        /// With a balloon time set, or when forced, a custom balloon shows the URL for at least
        /// 10000 ms because of Math.Max. Otherwise the tray icon flashes green until the flash
        /// timer resets it.
        /// </summary>
        private void ShowCustomBalloon(string url, bool force = false)
        {
            if (Settings.Default.BalloonTime > 0 || force)
            {
                var popup = new CustomBalloon(url, url + " " + Strings.UrlCopied);
                this.trayIcon.ShowCustomBalloon(popup, PopupAnimation.Slide, Math.Max((ushort)10000, Settings.Default.BalloonTime));
            }
            else
            {
                trayIcon.Icon = FLASH_ICON;
                _trayFlashTimer.Enabled = true;
            }

        }

        #region WinApi

        /// <summary>
        /// Win32 message constant used by DragHook to catch window moves before they are applied.
        /// </summary>
        enum WM
        {
            WINDOWPOSCHANGING = 0x0046,
        }

        /// <summary>
        /// SWP flag that marks a position change that does not move the window.
        /// </summary>
        enum SWP
        {
            NOMOVE = 0x0002
        };

        /// <summary>
        /// Sequential layout matching the Win32 WINDOWPOS structure, so Marshal can copy it to and
        /// from the message's lParam.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        internal struct WINDOWPOS
        {
            public IntPtr hwnd;
            public IntPtr hwndInsertAfter;
            public int x;
            public int y;
            public int cx;
            public int cy;
            public int flags;
        }

        /// <summary>
        /// The HWND exists only from SourceInitialized on, so the message hook is attached here.
        /// </summary>
        private void Window_SourceInitialized(object sender, EventArgs ea)
        {
            HwndSource hwndSource = (HwndSource)HwndSource.FromVisual((Window)sender);
            hwndSource.AddHook(DragHook);
        }

        /// <summary>
        /// Adjusts every pending move of the window so it sticks to the work-area edges within 20
        /// pixels. Messages other than WINDOWPOSCHANGING, and changes flagged NOMOVE, pass through
        /// unchanged.
        /// </summary>
        static IntPtr DragHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if ((WM)msg == WM.WINDOWPOSCHANGING)
            {
                WINDOWPOS wp = (WINDOWPOS)Marshal.PtrToStructure(lParam, typeof(WINDOWPOS));
                if ((wp.flags & (int)SWP.NOMOVE) != 0)
                    return IntPtr.Zero;

                Window wnd = (Window)HwndSource.FromHwnd(hwnd).RootVisual;
                if (wnd == null)
                    return IntPtr.Zero;

                // Within 20 pixels of the left or top the window snaps to 0. Near the right, with
                // a work-area right edge of 1920 and a width of 100, x = 1805 gives a right edge
                // of 1905 ≥ 1900, so x becomes 1820.
                if (wp.x <= 20) // snap to left of screen
                {
                    wp.x = 0;
                }
                else if (wp.x + wp.cx >= ScreenUtil.WorkAreaRight(false) - 20) // snap to right of screen
                {
                    wp.x = (int)ScreenUtil.WorkAreaRight(false) - wp.cx;
                }

                if (wp.y <= 20) // snap to top of screen
                {
                    wp.y = 0;
                }
                else if (wp.y + wp.cy >= ScreenUtil.WorkAreaBottom(false) - 20) // snap to bottom of screen
                {
                    wp.y = (int)ScreenUtil.WorkAreaBottom(false) - wp.cy;
                }

                // The edited structure is written back into lParam so the system applies the
                // snapped position, and the message is marked handled.
                Marshal.StructureToPtr(wp, lParam, true);
                handled = true;
            }
            return IntPtr.Zero;
        }
        #endregion
    }
}
