using System;
using System.Linq;

namespace Twitterizer
{
    /// <summary>
    /// Represents the parsed response from the Twitter OAuth token request.
    /// </summary>
    [Serializable()]
    public class OAuthTokenResponse
    {
        /// <summary>
        /// Plain settable properties with no validation, marked Serializable for binary
        /// serialization.
        /// </summary>
        public string Token { get; set; }
        public string TokenSecret { get; set; }
        public decimal UserId { get; set; }
        public string ScreenName { get; set; }
        public string VerificationString { get; set; }
    }

}
