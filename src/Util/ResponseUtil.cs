using System.Text;

namespace Welberel.Util
{
    /// <summary>
    /// Reads the service's upload replies: a status character ('1' on success), one separator
    /// character, then the URL of the drop.
    /// </summary>
    public class ResponseUtil
    {
        private ResponseUtil() {}

        public static string GetUrl(byte[] response)
        {
            return GetUrl(Encoding.UTF8.GetString(response));
        }

        /// <summary>
        /// Gives the URL of a success reply, null for anything else.
        /// </summary>
        public static string GetUrl(string response)
        {
            if (response == null || response.Length < 3 || response[0] != '1')
            {
                return null;
            }
            return response.Substring(2).Trim();
        }
    }
}
