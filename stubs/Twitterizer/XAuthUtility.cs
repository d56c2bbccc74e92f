// Stand-in for the Twitterizer library's XAuthUtility, which no registry here serves: it runs the
// program's own xAuth exchange, Welberel.Auth.TwitterXAuthRequest, and waits for its outcome.
namespace Twitterizer
{
    using System;
    using System.Threading;
    using Welberel.Auth;

    public static class XAuthUtility
    {
        /// <summary>
        /// Trades a username and password for an access token; throws the failure of the exchange.
        /// Blocks the calling thread, which must not be one the request completes on.
        /// </summary>
        public static OAuthTokenResponse GetAccessTokens(string consumerKey, string consumerSecret, string username, string password)
        {
            Listener listener = new Listener();
            new TwitterXAuthRequest(listener, consumerKey, consumerSecret, username, password).Execute();
            listener.Done.WaitOne();
            if (listener.Error != null)
            {
                throw listener.Error;
            }
            return listener.Response;
        }

        private class Listener : ITwitterXAuthRequestListener
        {
            public readonly ManualResetEvent Done = new ManualResetEvent(false);
            public OAuthTokenResponse Response;
            public Exception Error;

            public void RequestSuccessful(TwitterXAuthRequest request, string token, string tokenSecret, long userId, string screenName)
            {
                Response = new OAuthTokenResponse { Token = token, TokenSecret = tokenSecret, UserId = userId, ScreenName = screenName };
                Done.Set();
            }

            public void RequestFailed(TwitterXAuthRequest request, Exception e)
            {
                Error = e;
                Done.Set();
            }
        }
    }
}
