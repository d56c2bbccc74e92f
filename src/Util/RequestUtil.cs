using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Welberel.Util
{
    /// <summary>
    /// Builds the bodies and header values of the requests sent to the service.
    /// </summary>
    public class RequestUtil
    {
        /// <summary>
        /// The multipart boundary that UploadQueue names in its Content-Type header.
        /// </summary>
        private static readonly string BOUNDARY = "0x45boundary";

        private RequestUtil() {}

        public static string Base64Encode(string text)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes(text));
        }

        public static string Base64Decode(string base64)
        {
            return Encoding.UTF8.GetString(Convert.FromBase64String(base64));
        }

        /// <summary>
        /// Gives an application/x-www-form-urlencoded body of the parameters.
        /// </summary>
        public static string ParametersToString(IDictionary<string, string> parameters)
        {
            return string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }

        /// <summary>
        /// Gives the multipart/form-data body that carries the content of filename in one part
        /// named "file", under the file name of intendedFilename.
        /// </summary>
        public static byte[] PostBody(string filename, string intendedFilename)
        {
            string head = "--" + BOUNDARY + "\r\n"
                + "Content-Disposition: form-data; name=\"file\"; filename=\"" + Path.GetFileName(intendedFilename) + "\"\r\n"
                + "Content-Type: application/octet-stream\r\n\r\n";
            string tail = "\r\n--" + BOUNDARY + "--\r\n";

            using (MemoryStream body = new MemoryStream())
            {
                byte[] headBytes = Encoding.UTF8.GetBytes(head);
                byte[] content = File.ReadAllBytes(filename);
                byte[] tailBytes = Encoding.UTF8.GetBytes(tail);
                body.Write(headBytes, 0, headBytes.Length);
                body.Write(content, 0, content.Length);
                body.Write(tailBytes, 0, tailBytes.Length);
                return body.ToArray();
            }
        }
    }
}
