/*
 * Exchanges a username and password for an OAuth access token by posting xAuth client_auth
 * parameters to Twitter, with an Authorization header signed by the consumer key and secret.
 * Execute only starts the upload. The result comes through the completion handler, which reads the
 * form-encoded reply and passes token, secret, user id and screen name to the listener, or reports
 * a failure. Every outcome that reaches the listener also disposes the WebClient.
 */
using System;
using System.Globalization;
using System.Net;
using System.Text.RegularExpressions;
using Twitterizer;
using Welberel.Util;

namespace Welberel.Auth
{
    public class TwitterXAuthRequest
    {
        /// <summary>
        /// The builder signs this same URI and the upload posts to it, so the signature and the
        /// target always match.
        /// </summary>
        private static readonly Uri AUTH_URI = new Uri("https://api.twitter.com/oauth/access_token");

        private readonly ITwitterXAuthRequestListener listener;
        private readonly string consumerKey;
        private readonly string consumerSecret;
        private readonly string username;
        private readonly string password;

        public TwitterXAuthRequest(ITwitterXAuthRequestListener listener, string consumerKey, string consumerSecret, string username, string password)
        {
            this.listener = listener;
            this.consumerKey = consumerKey;
            this.consumerSecret = consumerSecret;
            this.username = username;
            this.password = password;
        }

        public void Execute()
        {
            WebClient client = new WebClient();
            // The handler is attached before the upload starts, so the completion cannot be
            // missed.
            client.UploadStringCompleted += UploadStringCompleted;
            try
            {
                // The credentials go in the body, which is signed with the consumer key and secret.
                WebRequestBuilder builder = new WebRequestBuilder(AUTH_URI, HTTPVerb.POST, new OAuthTokens { ConsumerKey = consumerKey, ConsumerSecret = consumerSecret });
                builder.Parameters.Add("x_auth_mode", "client_auth");
                builder.Parameters.Add("x_auth_username", username);
                builder.Parameters.Add("x_auth_password", password);
                builder.PrepareRequest();
                client.Headers["Authorization"] = builder.GenerateAuthorizationHeader();
                // The body is form-encoded from the same parameters the header was signed over.
                client.Headers["Content-Type"] = "application/x-www-form-urlencoded";
                // Completion arrives on the async callback, not on return.
                client.UploadStringAsync(AUTH_URI, "POST", RequestUtil.ParametersToString(builder.Parameters));
            }
            catch (WebException e)
            {
                // A WebException thrown while building or starting the request is reported here
                // and not through the completion handler.
                client.Dispose();
                listener.RequestFailed(this, e);
            }
        }

        private void UploadStringCompleted(object sender, UploadStringCompletedEventArgs e)
        {
            // Transport and HTTP errors arrive in e.Error, and reading e.Result in that case would
            // throw.
            if (e.Error != null)
            {
                listener.RequestFailed(this, e.Error);
                (sender as WebClient).Dispose();
                return;
            }

            string result = e.Result;

            // Each value is taken up to the next '&' and is not URL-decoded. A missing key gives
            // an empty string. For example,
            // "oauth_token=abc&oauth_token_secret=def&user_id=42&screen_name=bob" yields "abc".
            string token = Regex.Match(result, "oauth_token=([^&]+)").Groups[1].Value;
            string tokenSecret = Regex.Match(result, "oauth_token_secret=([^&]+)").Groups[1].Value;
            // An absent or non-numeric user_id fails the request.
            long userId;
            // Only user_id is checked. An empty token, secret or screen name is passed on as an
            // empty string.
            if (!long.TryParse(Regex.Match(result, "user_id=([^&]+)").Groups[1].Value, NumberStyles.Integer, CultureInfo.CurrentCulture, out userId))
            {
                (sender as WebClient).Dispose();
                listener.RequestFailed(this, new FormatException("The reply holds no numeric user_id."));
                return;
            }
            string screenName = Regex.Match(result, "screen_name=([^&]+)").Groups[1].Value;

            (sender as WebClient).Dispose();
            listener.RequestSuccessful(this, token, tokenSecret, userId, screenName);
        }
    }
}
