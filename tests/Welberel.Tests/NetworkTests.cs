/*
 * Runs the handshake, xAuth and update-check clients against the local services that
 * ServicesFixture starts, and checks what each one reports. Each client calls back through one of
 * the listener interfaces this class implements. The callback stores the outcome in result or
 * error, then sets done, and the test thread waits on done before it asserts. xUnit builds a new
 * instance for every test, so done, result and error start empty each time.
 */
using System;
using System.Threading;
using Welberel.Auth;
using Welberel.Network;
using Xunit;

namespace Welberel.Tests
{
    public class NetworkTests : IClassFixture<ServicesFixture>,
        IDroplrHandshakeListener, ITwitterXAuthRequestListener, IApplicationUpdateEventListener
    {
        /// <summary>
        /// WaitOne returns false after this long, so a client that never calls back fails the test
        /// instead of hanging it.
        /// </summary>
        private static readonly TimeSpan WAIT = TimeSpan.FromSeconds(30);

        private readonly ManualResetEvent done = new ManualResetEvent(false);
        private string result;
        private Exception error;

        public NetworkTests(ServicesFixture services)
        {
        }

        [Fact]
        public void AccountSetupTradesTheCredentialsForAnApiKey()
        {
            new DroplrHandshakeHelper(ServicesFixture.USER, ServicesFixture.PASSWORD, this).DoHandshake();

            Assert.True(done.WaitOne(WAIT));
            Assert.Null(error);
            Assert.Matches("^[0-9a-f]{32}$", result);
        }

        [Fact]
        public void AccountSetupFailsOnAWrongPassword()
        {
            // The stub accepts only PASSWORD for USER, so this should reach HandshakeFailed with a
            // 401 in the message.
            new DroplrHandshakeHelper(ServicesFixture.USER, "wrong", this).DoHandshake();

            Assert.True(done.WaitOne(WAIT));
            Assert.Null(result);
            Assert.Contains("401", error.Message);
        }

        [Fact]
        public void XAuthRequestReportsTheIssuedToken()
        {
            // This key and secret are the pair the fixture hands the stub with --consumer.
            new TwitterXAuthRequest(this, "YOUR_CONSUMER_KEY", "YOUR_CONSUMER_SECRET", ServicesFixture.USER, ServicesFixture.PASSWORD).Execute();

            Assert.True(done.WaitOne(WAIT));
            Assert.Null(error);
            // RequestSuccessful joins token, secret, user id and screen name with spaces, and the
            // name must be USER.
            Assert.Matches("^[0-9a-f]{32} [0-9a-f]{32} [0-9]+ alice$", result);
        }

        [Fact]
        public void XAuthRequestFailsOnAnotherConsumerSecret()
        {
            new TwitterXAuthRequest(this, "YOUR_CONSUMER_KEY", "guessed", ServicesFixture.USER, ServicesFixture.PASSWORD).Execute();

            Assert.True(done.WaitOne(WAIT));
            Assert.Null(result);
            Assert.Contains("401", error.Message);
        }

        [Fact]
        public void UpdateCheckReportsANewerVersion()
        {
            // The stub advertises a version above 1.3.2, so UpdateAvailable should report LATEST;
            // any other outcome shows up here as a timeout.
            new UpdateChecker(new Welberel.Util.Version(1, 3, 2), this).CheckForUpdates();

            Assert.True(done.WaitOne(WAIT));
            Assert.Equal(ServicesFixture.LATEST, result);
        }

        void IDroplrHandshakeListener.HandshakeComplete(DroplrHandshakeHelper helper, string apiKey)
        {
            // The field is written before Set, so the test thread can read it once WaitOne
            // returns.
            result = apiKey;
            done.Set();
        }

        void IDroplrHandshakeListener.HandshakeFailed(DroplrHandshakeHelper helper, Exception e)
        {
            error = e;
            done.Set();
        }

        void ITwitterXAuthRequestListener.RequestSuccessful(TwitterXAuthRequest request, string token, string tokenSecret, long userId, string screenName)
        {
            result = token + " " + tokenSecret + " " + userId + " " + screenName;
            done.Set();
        }

        void ITwitterXAuthRequestListener.RequestFailed(TwitterXAuthRequest request, Exception e)
        {
            error = e;
            done.Set();
        }

        void IApplicationUpdateEventListener.UpdateAvailable(Welberel.Util.Version version)
        {
            result = version.ToString();
            done.Set();
        }
    }
}
