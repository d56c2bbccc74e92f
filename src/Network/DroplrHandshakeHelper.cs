namespace Welberel.Network
{
  using System;
  using System.Net;
  using System.Threading;
  using Twitterizer;

  /// <summary>
  /// Handles the Droplr handshake generally. The handshake allows us to obtain the Droplr API token 
  /// based on the user and password specified for Twitter.
  /// </summary>
  public class DroplrHandshakeHelper
  {
    private static readonly string CONSUMER_KEY = "YOUR_CONSUMER_KEY";
    private static readonly string CONSUMER_SECRET = "YOUR_CONSUMER_SECRET";
    private static readonly string TWITTER_AUTH_URL = "https://api.twitter.com/1/account/verify_credentials.xml";
    private static readonly Uri TWITTER_AUTH_URI = new Uri(TWITTER_AUTH_URL);
    private static readonly string DROPLR_HANDSHAKE_URL = "https://api2.droplr.com/handshake.php";
    private readonly string username;
    private readonly string password;
    private readonly IDroplrHandshakeListener listener;
    /// <summary>
    /// One thread per helper; a Thread can be started only once, which is why DoHandshake tracks
    /// started.
    /// </summary>
    private readonly Thread thread;

    private bool started;
    private bool cancelled;

    /// <summary>
    /// Wraps a handshake entry point; handshakes will be made against the twitter API.
    /// </summary>
    /// <param name="username">The Twitter username to use</param>
    /// <param name="password">The Twitter password to use</param>
    /// <param name="listener">The listener for handshake progress</param>
    public DroplrHandshakeHelper(string username, string password, IDroplrHandshakeListener listener)
    {
      this.username = username;
      this.password = password;
      this.listener = listener;
      this.thread = new Thread(new ThreadStart(GetOAuthToken));
    }

    /// <summary>
    /// This method starts the actual handshake process.
    /// </summary>
    public void DoHandshake()
    {
      // Repeated calls are ignored, since starting the same Thread twice throws
      // ThreadStateException.
      if (this.started)
      {
        return;
      }
      this.started = true;
      thread.Start();
    }

    /// <summary>
    /// The abort surfaces in GetOAuthToken as a ThreadAbortException, which is logged and not
    /// reported to the listener. A second call does nothing.
    /// </summary>
    public void Cancel()
    {
      if (this.cancelled)
      {
        return;
      }
      this.cancelled = true;
      thread.Abort();
    }

    /// <summary>
    /// Runs on the worker thread, so listener callbacks arrive there rather than on the UI thread.
    /// A failure at any step is reported through HandshakeFailed, except an abort.
    /// </summary>
    private void GetOAuthToken()
    {
      try
      {
        OAuthTokenResponse tokenResponse;
        try
        {
          // xAuth trades the Twitter username and password for an access token and secret.
          tokenResponse = XAuthUtility.GetAccessTokens(CONSUMER_KEY, CONSUMER_SECRET, this.username, this.password);
        }
        catch (Exception ex)
        {
          Console.WriteLine("Failed to authenticate with twitter: " + ex.Message);
          this.listener.HandshakeFailed(this, ex);
          return;
        }
        Console.WriteLine("Valid twitter credentials!");
        Console.WriteLine("ScreenName: " + tokenResponse.ScreenName);
        Console.WriteLine("UserId: " + tokenResponse.UserId);

        OAuthTokens tokens = new OAuthTokens();
        tokens.ConsumerKey = CONSUMER_KEY;
        tokens.ConsumerSecret = CONSUMER_SECRET;
        tokens.AccessToken = tokenResponse.Token;
        tokens.AccessTokenSecret = tokenResponse.TokenSecret;

        // Signs a verify_credentials request with the user's tokens. The resulting OAuth header
        // goes to Droplr with the provider URL, so Droplr can check the credentials itself without
        // ever seeing the password.
        WebRequestBuilder builder = new WebRequestBuilder(TWITTER_AUTH_URI, HTTPVerb.GET, tokens);
        builder.PrepareRequest();
        string authHeader = builder.GenerateAuthorizationHeader();

        WebClient client = new WebClient();
        client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
        client.Headers["X-Verify-Credentials-Authorization"] = authHeader;
        client.Headers["X-Auth-Service-Provider"] = TWITTER_AUTH_URL;

        try
        {
          string result = client.UploadString(DROPLR_HANDSHAKE_URL, "source_name=welberel");

          // The first character is a status flag, '1' on success. From index 2 onward comes the
          // API key or the error text, skipping the flag and one separator character.
          if (result[0] == '1')
          {
            Console.WriteLine("Droplr API key successfully retrieved");
            this.listener.HandshakeComplete(this, result.Substring(2));
          }
          else
          {
            Console.WriteLine("Failed to obtain Droplr API key: " + result);
            this.listener.HandshakeFailed(this, new Exception("Droplr API key retrieval failed: " + result.Substring(2)));
          }
        }
        catch (WebException e)
        {
          Console.WriteLine("Failed to obtain Droplr API key: " + e.Message);
          this.listener.HandshakeFailed(this, e);
          return;
        }

      }
      catch (ThreadAbortException e)
      {
        // Not considered error; can be accidentally trown by application
        // framework in certain occasions to instruct the particular thread to silently abort
        Console.WriteLine("Handshake operation aborted: " + e.Message);
      }
      catch (Exception e)
      {
        // Unexpected
        Console.WriteLine("Handshake error: " + e.Message);
        this.listener.HandshakeFailed(this, e);
        return;
      }
    }
  }
}
