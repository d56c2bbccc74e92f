/*
 * Runs the Python services script and points this process's web request settings at it until
 * Dispose kills the script.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;

namespace Welberel.Tests
{
    /// <summary>
    /// Starts the servers' stand-in from stubs/ and sends every web request through it.
    /// </summary>
    public sealed class ServicesFixture : IDisposable
    {
        public const string USER = "alice";
        public const string PASSWORD = "open sesame";
        public const string LATEST = "9.9.9";

        private readonly Process process;

        public ServicesFixture()
        {
            string dir = AppDomain.CurrentDomain.BaseDirectory;
            // Walks up from the build output directory until one holds stubs/services.py.
            while (!File.Exists(Path.Combine(dir, "stubs", "services.py")))
            {
                dir = Path.GetDirectoryName(dir.TrimEnd(Path.DirectorySeparatorChar));
            }
            // With port 0 the script picks a free port, which it prints as its first output line.
            ProcessStartInfo start = new ProcessStartInfo("python3")
            {
                Arguments = "\"" + Path.Combine(dir, "stubs", "services.py") + "\" --port 0 --user \"" + USER + ":" + PASSWORD
                    + "\" --consumer YOUR_CONSUMER_KEY:YOUR_CONSUMER_SECRET --latest " + LATEST,
                UseShellExecute = false,
                RedirectStandardOutput = true
            };
            process = Process.Start(start);
            int port = int.Parse(process.StandardOutput.ReadLine());

            // Bodies go out without waiting for 100-Continue, every certificate is accepted, and
            // all WebRequests use the script as proxy.
            ServicePointManager.Expect100Continue = false;
            ServicePointManager.ServerCertificateValidationCallback = (sender, certificate, chain, errors) => true;
            WebRequest.DefaultWebProxy = new WebProxy("127.0.0.1", port);
        }

        public void Dispose()
        {
            process.Kill();
            process.Dispose();
        }
    }
}
