/*
 * Shows a tray balloon with a text link and a Twitter element: clicking the link opens the url,
 * clicking Twitter opens a Twitter status page carrying the url, and clicking the grid just
 * dismisses the balloon. Each click first closes the balloon through its parent TaskbarIcon. The
 * closing handler registered in the constructor marks the event handled and sets isClosing, and
 * Storyboard_Completed closes the enclosing Popup.
 */
using System;
using System.Linq;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using Hardcodet.Wpf.TaskbarNotification;
using Welberel.Util;

namespace Welberel.Ui
{
   /// <summary>
   /// Interaction logic for CustomBalloon.xaml
   /// </summary>
   public partial class CustomBalloon : UserControl
   {
      private bool isClosing;

      //the url for tweet balloon content to use when tweeting short links
      private string url;

      public CustomBalloon(string url, string text)
      {
          InitializeComponent();
          TaskbarIcon.AddBalloonClosingHandler(this, OnBalloonClosing);
          this.isClosing = false; 
          this.url = url;

          link.Text = text;
          twitter.Visibility = System.Windows.Visibility.Visible;

      }

      /// <summary>
      /// Marking the event handled keeps the popup open after the taskbar icon asks to close it.
      /// </summary>
      private void OnBalloonClosing(object sender, RoutedEventArgs e)
      {
         e.Handled = true; //suppresses the popup from being closed normally
         this.isClosing = true; //prepare for animation ...
      }

      private void twitter_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
           // Closing first means the balloon is dismissed even when the browser launch fails and
           // the message box appears.
           Close();
           try
           {
               Process.Start(new ProcessStartInfo("http://twitter.com/?status=" + url));
           }
           catch (Exception exception)
           {
               Console.WriteLine("Failed to launch the browser:" + exception.Message);
               System.Windows.MessageBox.Show("Failed to launch default browser.");
           }
      }

      private void link_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
      {
          Close();
           try
           {
               Process.Start(new ProcessStartInfo(url));
           }
           catch (Exception exception)
           {
               Console.WriteLine("Failed to launch the browser:" + exception.Message);
               System.Windows.MessageBox.Show("Failed to launch default browser.");
           }
      }

      private void Storyboard_Completed(object sender, EventArgs e)
      {
          // This assumes the balloon is hosted directly in a Popup; any other parent makes the
          // cast throw.
          Popup p = (Popup)this.Parent;
          p.IsOpen = false;
        }

      private void grid_MouseDown(object sender, MouseButtonEventArgs e)
      {
          Close();
      }

      private void Close()
      {
          TaskbarIcon tb = TaskbarIcon.GetParentTaskbarIcon(this);
          tb.CloseBalloon();
      }
   }
}
