/*
 * Lets the user drag a rectangle over a window that covers every monitor, then captures that
 * screen region to a temporary PNG and submits it for upload. Selection coordinates are in
 * device-independent units relative to the virtual desktop. On release they are shifted to be
 * relative to the primary screen and scaled by the DPI factors read at construction, giving the
 * pixel region passed to CopyFromScreen. A single instance is handed out under a lock and cleared
 * on close.
 */
namespace Welberel.Ui
{
  using Microsoft.Win32;
  using System;
  using System.Windows;
  using System.Windows.Controls;
  using System.Windows.Input;
  using System.Windows.Shapes;
  using System.Windows.Media;
  using System.Drawing;
  using System.IO;
  using Welberel.Util;
  using Welberel.I18n.ScreenshotWindow;

  /// <summary>
  /// Interaction logic for ScreenshotWindow.xaml
  /// </summary>
  public partial class ScreenshotWindow : Window
  {
    private static readonly object MUTEX = new object();

    private double initialX;
    private double initialY;
    private double dpiFactorX;
    private double dpiFactorY;
    private System.Windows.Shapes.Rectangle rectangle;
    private Rect fullDesktop;
    private static ScreenshotWindow INSTANCE;

    public static ScreenshotWindow GetOrCreate()
    {
      lock (MUTEX)
      {
        if (INSTANCE == null)
        {
          INSTANCE = new ScreenshotWindow();
        }
        INSTANCE.Show();
        INSTANCE.Activate();
        return INSTANCE;
      }
    }

    private ScreenshotWindow()
    {
      this.InitializeComponent();
      // TransformToDevice gives device pixels per device-independent unit, for example 1.25 on
      // both axes at 120 DPI; it is read once from the main window and reused for every later
      // conversion.
      System.Windows.Media.Matrix m = PresentationSource.FromVisual(Application.Current.MainWindow).CompositionTarget.TransformToDevice;
      Console.WriteLine("DpiFactor: X:" + m.M11 + ", Y:" + m.M22);

      this.dpiFactorX = m.M11;
      this.dpiFactorY = m.M22;

      this.fullDesktop = this.VirtualScreen();
      Console.WriteLine(this.fullDesktop);
      // Sizing the window to the virtual screen lets the canvas span all monitors, with the canvas
      // origin at the virtual desktop's top-left corner.
      this.Width = fullDesktop.Width;
      this.Height = fullDesktop.Height;
      this.Left = fullDesktop.Left;
      this.Top = fullDesktop.Top;
      this.WindowState = WindowState.Normal;
      Rect primaryScreen = this.PrimaryScreen();

      // Centres the cancel label on the primary screen, then shifts it by how far the desktop
      // extends to its left: a 1920-wide primary and a 200-wide label give 860, and a 1280-wide
      // monitor on the left adds 1280 for 2140.
      int cancelPositionX = (int)(primaryScreen.Width - this.cancelLabel.Width) / 2;
      if (fullDesktop.Left < primaryScreen.Left)
      {
        cancelPositionX += (int) Math.Abs(primaryScreen.Left - fullDesktop.Left);
      }

      int cancelPositionY = 10;
      if (fullDesktop.Top < primaryScreen.Top)
      {
        cancelPositionY += (int) Math.Abs(primaryScreen.Top - fullDesktop.Top);
      }

      Canvas.SetLeft(this.cancelLabel, cancelPositionX);
      Canvas.SetTop(this.cancelLabel, cancelPositionY);
    }

    private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
      // The press point is the fixed corner of the selection; the rectangle starts at zero size
      // and grows in Window_MouseMove.
      this.initialX = e.GetPosition(null).X;
      this.initialY = e.GetPosition(null).Y;
      this.rectangle = new System.Windows.Shapes.Rectangle();
      this.rectangle.Stroke = System.Windows.Media.Brushes.Red;
      this.rectangle.StrokeThickness = 1;
      this.rectangle.Fill = System.Windows.Media.Brushes.White;
      this.rectangle.Height = 0;
      this.rectangle.Width = 0;
      this.canvas.Children.Add(this.rectangle);
    }

    private void Window_MouseMove(object sender, MouseEventArgs e)
    {
      double destX = e.GetPosition(null).X;
      double destY = e.GetPosition(null).Y;
      if (e.LeftButton == MouseButtonState.Pressed)
      {
        // Taking the smaller coordinate and the absolute difference lets a drag go in any
        // direction: anchor (100,100) and pointer (40,70) give corner (40,70) and size 60x30.
        double cornerX = destX < this.initialX ? destX : this.initialX;
        double cornerY = destY < this.initialY ? destY : this.initialY;
        double width = Math.Abs(this.initialX - destX);
        double height = Math.Abs(this.initialY - destY);
        this.rectangle.Width = width;
        this.rectangle.Height = height;

        Canvas.SetLeft(this.rectangle, cornerX);
        Canvas.SetTop(this.rectangle, cornerY);

        // The label shows the size in device pixels; at factor 1.25 a 60x30 selection reads 75x37,
        // because the cast truncates 37.5.
        this.positionLabel.Content = "" + (int) (width * this.dpiFactorX) + "x" + (int) (height * this.dpiFactorY);
        Canvas.SetLeft(this.positionLabel, destX + 5);
        Canvas.SetTop(this.positionLabel, destY + 5);
      }
    }

    private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
      // Hiding first keeps this overlay out of the captured image.
      this.Hide();

      if (this.rectangle.Width == 0 || this.rectangle.Height == 0)
      {
        MessageBox.Show(Strings.SizeCaption,
          Strings.FailedTitle, MessageBoxButton.OK, MessageBoxImage.Asterisk);
        this.Close();
        return;
      }

      this.Cursor = Cursors.Arrow;

      double startX = Canvas.GetLeft(rectangle);
      double startY = Canvas.GetTop(rectangle);

      Rect vs = VirtualScreen();
      Rect ps = PrimaryScreen();
      // correct the start coords for virtual screen offset
      if (vs.Left < ps.Left)
      {
        // Canvas coordinates count from the virtual desktop's corner, while screen capture puts
        // the primary screen at the origin: with the desktop starting at -1280, canvas x 1300
        // becomes 20 and canvas x 100 becomes -1180.
        startX -= Math.Abs(vs.Left - ps.Left);
      }
      if (vs.Top < ps.Top)
      {
        startY -= Math.Abs(vs.Top - ps.Top);
      }

      string file = null;
      try
      {
        file = System.IO.Path.GetTempFileName();
        // Convert.ToInt32 rounds to the nearest integer, unlike the truncating cast used for the
        // size label.
        int screenshotX = Convert.ToInt32(startX * dpiFactorX);
        int screenshotY = Convert.ToInt32(startY * dpiFactorY);
        int screenshotWidth = Convert.ToInt32(this.rectangle.Width * this.dpiFactorX);
        int screenshotHeight = Convert.ToInt32(this.rectangle.Height * this.dpiFactorY);

        using (Bitmap bmp = new Bitmap(screenshotWidth, screenshotHeight,
          System.Drawing.Imaging.PixelFormat.Format24bppRgb))
        {
          using (Graphics g = Graphics.FromImage(bmp))
          {
            g.CopyFromScreen(screenshotX, screenshotY, 0, 0,
              new System.Drawing.Size(screenshotWidth, screenshotHeight));
          }
          bmp.Save(file, System.Drawing.Imaging.ImageFormat.Png);
        }

        DateTime now = DateTime.Now;
        string t = now.ToShortDateString() + "_" + now.ToShortTimeString();
        // Colons and slashes from the date and time are replaced so the string can be used in a
        // file name.
        t = t.Replace(':', '-').Replace('/', '-');
        String outFile = "screenshot_" + t + ".png";
        TemporaryFileUploadContext context = new TemporaryFileUploadContext(file, outFile);
        // On success the temp file is left in place for the upload context; it is deleted only on
        // the failure path below.
        App.UPLOAD_QUEUE.SubmitUpload(context);
      }
      catch (Exception err)
      {
        Console.WriteLine("Failed to grab & upload screenshot: " + err.Message);
        if (file != null)
        {
          System.IO.File.Delete(file);
        }
        MessageBox.Show(Strings.FailedCaption,
          Strings.FailedTitle, MessageBoxButton.OK, MessageBoxImage.Exclamation);
      }

      this.Close();
    }

    void Window_Loaded(object sender, RoutedEventArgs e)
    {
      this.Cursor = Cursors.Cross;
    }

    private void Window_KeyDown(object sender, KeyEventArgs e)
    {
      // Any key, not only Escape, cancels the capture.
      this.Close();
    }

    private void Window_Closed(object sender, EventArgs e)
    {
      lock (MUTEX)
      {
        INSTANCE = null;
      }
    }

    private Rect VirtualScreen()
    {
      return ScreenUtil.VirtualScreen(true);
    }

    private Rect PrimaryScreen()
    {
      return ScreenUtil.PrimaryScreen(true);
    }
  }
}
