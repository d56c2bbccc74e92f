namespace Welberel.Network
{
  using System;
  using System.Net;
  using System.Threading;
  using Welberel.Util;

  /// <summary>
  /// Contains logic to verify if updates are available.
  /// </summary>
  internal class UpdateChecker
  {
    private static readonly Uri URI = new Uri("http://update-server.example/updates");

    private Welberel.Util.Version version;
    private IApplicationUpdateEventListener listener;

    public UpdateChecker(Welberel.Util.Version version, IApplicationUpdateEventListener listener)
    {
      this.version = version;
      this.listener = listener;
    }

    /// <summary>
    /// The actual check entry point, this will spawn off a web client and a thread pool thread to 
    /// wait for the response.
    /// </summary>
    public void CheckForUpdates()
    {
      // The handler runs on the thread WebClient completes on, so the listener may be called off
      // the UI thread.
      WebClient client = new WebClient();
      client.DownloadStringCompleted += UpdateCheckCompleted;
      try
      {
        // run the download request in a thread pool worker
        ThreadPool.QueueUserWorkItem(
          (state) =>
          {
            client.DownloadStringAsync(URI);
          }
        );
      }
      catch (WebException e)
      {
        Console.WriteLine("Couldn't verify available updates: " + e.Message);
      }
    }

    private void UpdateCheckCompleted(object sender, DownloadStringCompletedEventArgs e)
    {
      if (e.Error != null)
      {
        Console.WriteLine("Couldn't verify available updates: " + e.Error.Message);
        return;
      }

      // The response is expected to hold only a version string; surrounding whitespace and
      // newlines are trimmed before parsing. FromString yields null for a format it does not
      // accept.
      string recVersion = e.Result.Trim();
      
      Welberel.Util.Version remote = Welberel.Util.Version.FromString(recVersion);
      if (remote == null)
      {
        Console.WriteLine("Update information could not be validated (invalid format, " 
          + recVersion + ")");
        return;
      }
      
      // Only a strictly newer remote version notifies the listener; an equal or older one is just
      // logged.
      if (remote > version)
      {
        Console.WriteLine("Update is available; current version is "
          + version + ", newest is " + remote);
        this.listener.UpdateAvailable(remote);
      }
      else
      {
        Console.WriteLine("There are no updates available; app version is "
          + version + ", available is " + remote);
      }
    }
  }
}
