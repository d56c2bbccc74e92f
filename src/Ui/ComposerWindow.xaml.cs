/*
 * Lets the user type a note, pick a text format and submit it to the shared upload queue, using
 * one reused window. GetOrCreate hands out a single instance under a lock, and that instance is
 * cleared again when the window closes. While open, the window listens to the queue and keeps its
 * upload button disabled from an upload's start until it completes or fails, moving those
 * callbacks onto the UI thread first.
 */
namespace Welberel.Ui
{
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Threading;
  using Welberel.Network;
  using Welberel.Util;

  /// <summary>
  /// Interaction logic for ComposerWindow.xaml
  /// </summary>
  public partial class ComposerWindow : Window, IUploadQueueEventListener
  {
    private static readonly object MUTEX = new object();
    private Thickness originalTextThickness;
    private System.Windows.Media.Brush originalTextBrush;
    private static ComposerWindow INSTANCE;

    /// <summary>
    /// Gets or creates an instance of this window.
    /// </summary>
    public static ComposerWindow GetOrCreate(string text = null)
    {
      // The lock stops concurrent callers from creating two windows; an existing instance is only
      // shown and brought to the front.
      lock (MUTEX)
      {
        if (INSTANCE == null)
        {
          INSTANCE = new ComposerWindow();
        }
        INSTANCE.Show();
        INSTANCE.Activate();
        // Null or empty text leaves whatever the user had already typed in place.
        if (!string.IsNullOrEmpty(text))
        {
          INSTANCE.contentTextbox.Text = text;
        }
        return INSTANCE;
      }
    }

    private ComposerWindow()
    {
      this.InitializeComponent();
      // This registration is undone in UploadTextWindow_Closed, so the queue stops calling into a
      // closed window.
      App.UPLOAD_QUEUE.AddListener(this);

      originalTextThickness = this.contentTextbox.BorderThickness;
      // Kept so ContentTextbox_TextChanged can restore the border after an empty-submit attempt
      // turns it red.
      originalTextBrush = this.contentTextbox.BorderBrush;
    }

    private delegate void ProgressUpdateDelegate(UploadQueue queue,
      UploadContext context, int progress);

    private delegate void UploadCompletedDelegate(UploadQueue queue,
      UploadContext context, string url);

    private delegate void UploadFailedDelegate(UploadQueue queue,
      UploadContext context, Exception e);

    private delegate void UploadStartedDelegate(UploadQueue queue,
      UploadContext context);

    public void UploadStarted(UploadQueue queue, UploadContext context)
    {
      // Queue events can arrive on any thread, so the call is re-posted asynchronously to the
      // dispatcher and returns; the re-posted call passes this check and touches the button.
      if (this.Dispatcher.Thread != Thread.CurrentThread)
      {
        UploadStartedDelegate d = new UploadStartedDelegate(this.UploadStarted);
        this.Dispatcher.BeginInvoke(d, System.Windows.Threading.DispatcherPriority.Normal, queue, context);
        return;
      }

      uploadButton.IsEnabled = false;
    }

    /// <summary>
    /// A given Upload is complete. This function is thread safe; all parameters may
    /// be null and the listener will still behave.
    /// </summary>
    public void UploadCompleted(UploadQueue queue, UploadContext context, string url)
    {
      if (this.Dispatcher.Thread != Thread.CurrentThread)
      {
        UploadCompletedDelegate d = new UploadCompletedDelegate(this.UploadCompleted);
        this.Dispatcher.BeginInvoke(d, System.Windows.Threading.DispatcherPriority.Normal, queue, context, url);
        return;
      }

      // Completion and failure both re-enable the button that UploadStarted disabled.
      uploadButton.IsEnabled = true;
    }

    public void ProgressUpdate(UploadQueue queue,
          UploadContext context, int progress)
    {
      // not interested
    }

    public void UploadFailed(UploadQueue queue, UploadContext context,
      Exception e)
    {
      if (this.Dispatcher.Thread != Thread.CurrentThread)
      {
        UploadFailedDelegate d = new UploadFailedDelegate(this.UploadFailed);
        this.Dispatcher.BeginInvoke(d, System.Windows.Threading.DispatcherPriority.Normal, queue, context, e);
        return;
      }

      uploadButton.IsEnabled = true;
    }


    private void UploadTextWindow_Loaded(object sender, RoutedEventArgs e)
    {
      this.contentTextbox.Focus();

      // Events raised before this window registered as a listener are never received, so the
      // queue's current state is checked when the window loads.
      if (App.UPLOAD_QUEUE.IsLocked)
      {
        uploadButton.IsEnabled = false;
      }
    }

    private void UploadButton_Click(object sender, RoutedEventArgs e)
    {
      if (string.IsNullOrEmpty(contentTextbox.Text))
      {
        contentTextbox.BorderBrush = System.Windows.Media.Brushes.Red;
        return;
      }

      TextUploadContext.TextFormat selected = TextUploadContext.TextFormat.Markdown;

      // Combo indexes 0, 1 and 2 map to plain text, Markdown and code; any other index, such as -1
      // with nothing selected, logs and returns without uploading or closing.
      switch (this.typeCombo.SelectedIndex)
      {
        case 0:
          selected = TextUploadContext.TextFormat.PlainText;
          break;
        case 1:
          selected = TextUploadContext.TextFormat.Markdown;
          break;
        case 2:
          selected = TextUploadContext.TextFormat.Code;
          break;
        default:
          Console.WriteLine("Unsupported format type: " + selected);
          return;
      }

      Console.WriteLine(selected);

      UploadText(contentTextbox.Text, selected);
      // The window closes right after handing the text context to the queue.
      Close();
    }

    private void CancelButton_Click(object sender, RoutedEventArgs e)
    {
      Close();
    }

    private void ContentTextbox_TextChanged(object sender, TextChangedEventArgs e)
    {
      contentTextbox.BorderBrush = originalTextBrush;
    }

    private void UploadTextWindow_Closed(object sender, EventArgs e)
    {
      lock (MUTEX)
      {
        // Clearing the instance under the same lock lets the next GetOrCreate build a fresh
        // window.
        INSTANCE = null;
      }
      App.UPLOAD_QUEUE.RemoveListener(this);
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      if (e.Key == Key.Escape)
      {
        Close();
      }
    }

    /// <summary>
    /// Submits a text upload with the specified Format.
    /// </summary>
    private void UploadText(string text, TextUploadContext.TextFormat format)
    {
      App.UPLOAD_QUEUE.SubmitUpload(new TextUploadContext(text, format));
    }

  }
}
