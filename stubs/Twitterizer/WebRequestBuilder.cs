// Stand-in for the Twitterizer library's WebRequestBuilder, which no registry here serves: OAuth 1.0a
// request signing (HMAC-SHA1), written from its callers in this program and compiled into it by
// src/Welberel.csproj.
namespace Twitterizer
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Security.Cryptography;
    using System.Text;

    /// <summary>
    /// Signs one request with the consumer's and the user's tokens and gives its OAuth
    /// Authorization header.
    /// </summary>
    public class WebRequestBuilder
    {
        private const string UNRESERVED = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789-._~";

        private readonly Uri requestUri;
        private readonly HTTPVerb verb;
        private readonly OAuthTokens tokens;
        private string nonce;
        private string timestamp;

        public WebRequestBuilder(Uri requestUri, HTTPVerb verb, OAuthTokens tokens)
        {
            this.requestUri = requestUri;
            this.verb = verb;
            this.tokens = tokens;
            this.Parameters = new Dictionary<string, string>();
        }

        /// <summary>
        /// The form parameters sent in the request body; they are signed along with the request.
        /// </summary>
        public IDictionary<string, string> Parameters { get; private set; }

        /// <summary>
        /// Draws the nonce and the timestamp that the signature covers.
        /// </summary>
        public void PrepareRequest()
        {
            this.nonce = Guid.NewGuid().ToString("N");
            this.timestamp = ((long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Gives the value of the Authorization header: "OAuth " and the signed oauth_ parameters.
        /// </summary>
        public string GenerateAuthorizationHeader()
        {
            SortedDictionary<string, string> oauth = new SortedDictionary<string, string>(StringComparer.Ordinal);
            oauth.Add("oauth_consumer_key", this.tokens.ConsumerKey);
            oauth.Add("oauth_nonce", this.nonce);
            oauth.Add("oauth_signature_method", "HMAC-SHA1");
            oauth.Add("oauth_timestamp", this.timestamp);
            oauth.Add("oauth_version", "1.0");
            if (!string.IsNullOrEmpty(this.tokens.AccessToken))
            {
                oauth.Add("oauth_token", this.tokens.AccessToken);
            }

            oauth.Add("oauth_signature", this.Sign(oauth));
            return "OAuth " + string.Join(", ", oauth.Select(p => Encode(p.Key) + "=\"" + Encode(p.Value) + "\""));
        }

        /// <summary>
        /// The signature base string is the method, the URL without its query, and every oauth_,
        /// query and body parameter, encoded and sorted; the key is both secrets joined by '&'.
        /// </summary>
        private string Sign(IDictionary<string, string> oauth)
        {
            List<KeyValuePair<string, string>> all = new List<KeyValuePair<string, string>>(oauth.Concat(this.Parameters));
            foreach (string pair in this.requestUri.Query.TrimStart('?').Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                string[] kv = pair.Split(new[] { '=' }, 2);
                all.Add(new KeyValuePair<string, string>(Uri.UnescapeDataString(kv[0]), kv.Length > 1 ? Uri.UnescapeDataString(kv[1]) : ""));
            }

            string normalized = string.Join("&", all
                .Select(p => Encode(p.Key) + "=" + Encode(p.Value))
                .OrderBy(p => p, StringComparer.Ordinal));
            string url = this.requestUri.GetLeftPart(UriPartial.Path);
            string baseString = this.verb + "&" + Encode(url) + "&" + Encode(normalized);
            string key = Encode(this.tokens.ConsumerSecret) + "&" + Encode(this.tokens.AccessTokenSecret);

            using (HMACSHA1 hmac = new HMACSHA1(Encoding.ASCII.GetBytes(key)))
            {
                return Convert.ToBase64String(hmac.ComputeHash(Encoding.ASCII.GetBytes(baseString)));
            }
        }

        /// <summary>
        /// Percent-encodes every UTF-8 byte outside the unreserved characters, in upper-case hex.
        /// </summary>
        private static string Encode(string value)
        {
            StringBuilder encoded = new StringBuilder();
            foreach (byte b in Encoding.UTF8.GetBytes(value ?? ""))
            {
                if (UNRESERVED.IndexOf((char)b) >= 0)
                {
                    encoded.Append((char)b);
                }
                else
                {
                    encoded.Append('%').Append(b.ToString("X2", CultureInfo.InvariantCulture));
                }
            }
            return encoded.ToString();
        }
    }
}
