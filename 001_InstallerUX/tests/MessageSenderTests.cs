/*
 * Runs a local HTTP listener and checks that SendAll posts a ready message as JSON with its extra
 * header, after a failing post and a skipped factory.
 */
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;
using Xunit;

namespace InstallerUX.Tests
{
    public class MessageSenderTests
    {
        /// <summary>
        /// The property name is lower case because it becomes the JSON key, as in {"text":"hello"}.
        /// </summary>
        class Note : IHttpMessage
        {
            public string text { get; set; }
        }

        class Factory : IHttpMessageFactory
        {
            public string Url;
            public bool Ready = true;
            public bool HasMessage() { return Ready; }
            public IHttpMessage GetMessage() { return new Note { text = "hello" }; }
            public string[] GetAdditionalHeaders() { return new[] { "X-msg-version: 1" }; }
            public string GetURL() { return Url; }
        }

        /// <summary>
        /// Asks the system for a free port and releases it at once, so nothing is left listening
        /// there.
        /// </summary>
        static int FreePort()
        {
            var socket = new TcpListener(IPAddress.Loopback, 0);
            socket.Start();
            int port = ((IPEndPoint)socket.LocalEndpoint).Port;
            socket.Stop();
            return port;
        }

        [Fact]
        public async Task PostsEachReadyMessageAsJsonAndGoesOnAfterAFailure()
        {
            string url = "http://127.0.0.1:" + FreePort() + "/";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                // The task answers only the first request that reaches the listener and records
                // what it saw.
                var received = Task.Run(() =>
                {
                    var context = listener.GetContext();
                    string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                    string result = context.Request.HttpMethod + " " + context.Request.Url.AbsolutePath + " " + context.Request.ContentType + " "
                        + context.Request.Headers["X-msg-version"] + " " + body;
                    context.Response.Close();
                    return result;
                });

                var sender = new MessageSender();
                // The first post goes to the released port and fails, and the second factory is
                // not ready, so only the third post reaches the listener.
                sender.SendLater(new Factory { Url = "http://127.0.0.1:" + FreePort() + "/closed" });
                sender.SendLater(new Factory { Url = url + "skipped", Ready = false });
                sender.SendLater(new Factory { Url = url });
                sender.SendAll();

                // WhenAny against a delay limits the wait to ten seconds, so a request that never
                // arrives fails the test instead of hanging it.
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(10000)));
                // The expected text is the method, path, content type, header value and body, in
                // that order.
                Assert.Equal("POST / application/json 1 {\"text\":\"hello\"}", await received);
            }
        }
    }
}
