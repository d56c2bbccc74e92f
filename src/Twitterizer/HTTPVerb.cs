namespace Twitterizer
{
    /// <summary>
    /// Represents the HTTP Verb used in the request
    /// </summary>
    public enum HTTPVerb
    {
        /// <summary>
        /// GET Request
        /// </summary>
        GET,

        /// <summary>
        /// POST Request
        /// </summary>
        POST,

        /// <summary>
        /// DELETE Request
        /// </summary>
        DELETE
    }
}
