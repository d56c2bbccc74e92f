/*
 * Checks the bytes and text RequestUtil builds for uploads and form posts, and how ResponseUtil
 * reads the upload reply.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using Welberel.Util;
using Xunit;

namespace Welberel.Tests
{
    public class RequestAndResponseTests
    {
        [Fact]
        public void PostBodyCarriesTheFileUnderItsIntendedName()
        {
            string file = Path.GetTempFileName();
            try
            {
                File.WriteAllBytes(file, new byte[] { 0, 1, 2, 255 });

                // The filename comes from the last segment of the second argument, not from the
                // temp file, and it sits between a fixed boundary header and a closing line.
                byte[] body = RequestUtil.PostBody(file, "/somewhere/screenshot_1.png");

                string head = "--0x45boundary\r\nContent-Disposition: form-data; name=\"file\"; filename=\"screenshot_1.png\"\r\n"
                    + "Content-Type: application/octet-stream\r\n\r\n";
                string tail = "\r\n--0x45boundary--\r\n";
                // The expected body is built as bytes because 0 and 255 must pass through
                // unchanged.
                List<byte> expected = new List<byte>(Encoding.UTF8.GetBytes(head));
                expected.AddRange(new byte[] { 0, 1, 2, 255 });
                expected.AddRange(Encoding.UTF8.GetBytes(tail));
                Assert.Equal(expected.ToArray(), body);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void ParametersAreFormEncoded()
        {
            IDictionary<string, string> parameters = new Dictionary<string, string>
            {
                { "fields[text]", "a b&c=d/é" },
                { "format", "Plain Text" }
            };

            // Spaces become %20, not +, reserved characters are percent-encoded, and é becomes its
            // two UTF-8 bytes.
            Assert.Equal("fields%5Btext%5D=a%20b%26c%3Dd%2F%C3%A9&format=Plain%20Text", RequestUtil.ParametersToString(parameters));
        }

        [Fact]
        public void Base64RoundTripsUtf8()
        {
            Assert.Equal("d2VsYmVyZWw6a8Op", RequestUtil.Base64Encode("welberel:ké"));
            Assert.Equal("C:\\ä.txt", RequestUtil.Base64Decode(RequestUtil.Base64Encode("C:\\ä.txt")));
        }

        [Fact]
        public void UrlComesOnlyFromSuccessReply()
        {
            // Only a reply starting with "1 " yields a URL, with its newline trimmed; a "0" reply,
            // empty text or HTML give null.
            Assert.Equal("http://d.example/x", ResponseUtil.GetUrl(Encoding.UTF8.GetBytes("1 http://d.example/x\n")));
            Assert.Null(ResponseUtil.GetUrl("0 not authorized"));
            Assert.Null(ResponseUtil.GetUrl(""));
            Assert.Null(ResponseUtil.GetUrl("<html>error</html>"));
        }
    }
}
