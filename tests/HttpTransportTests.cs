/*
 * Checks that HttpTransport.Send delivers a message as a UTF-8 JSON POST and that failed delivery
 * prints a fixed line to the console instead of throwing. Both tests wait up to ten seconds for
 * the effect of Send rather than checking right after it returns.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xunit;

namespace BRIVABEX.Installer.Setup.Logging.Tests
{
    public class HttpTransportTests
    {
        /// <summary>
        /// Port 0 lets the system pick a free port; stopping the probe frees it for the listener,
        /// or leaves it with nothing listening for the failure test.
        /// </summary>
        private static string FreeLoopbackUrl()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint) probe.LocalEndpoint).Port;
            probe.Stop();
            return "http://127.0.0.1:" + port + "/";
        }

        [Fact]
        public async Task SendPostsMessageAsJson()
        {
            string url = FreeLoopbackUrl();
            // The non-ASCII character makes the UTF-8 body longer than the string.
            const string message = "{\"message\":\"Größe\"}";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add(url);
                listener.Start();
                var received = listener.GetContextAsync();

                new HttpTransport().Send(url, message);

                // WhenAny returns the received task only if a request came within ten seconds, so
                // a lost request fails the test instead of hanging it.
                Assert.Same(received, await Task.WhenAny(received, Task.Delay(TimeSpan.FromSeconds(10))));
                var context = await received;
                var request = context.Request;
                Assert.Equal("POST", request.HttpMethod);
                Assert.Equal("application/json", request.ContentType);
                Assert.Equal(message, new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd());
                context.Response.Close();
            }
        }

        [Fact]
        public void SendPrintsLineWhenDeliveryFails()
        {
            const string line = "Exception while attempting to send logs to server:";
            // Console.Out is swapped to capture the printed line and restored in finally so later
            // tests write to the real console.
            var saved = Console.Out;
            var output = new StringWriter();
            Console.SetOut(output);
            try
            {
                // Nothing listens on the fresh port, so this post cannot be delivered.
                new HttpTransport().Send(FreeLoopbackUrl(), "{}");

                Assert.True(SpinWait.SpinUntil(() => output.ToString().Contains(line), TimeSpan.FromSeconds(10)));

                // A malformed URL is reported the same way, not left to end the process.
                output.GetStringBuilder().Clear();
                new HttpTransport().Send("not a url", "{}");
                Assert.True(SpinWait.SpinUntil(() => output.ToString().Contains(line), TimeSpan.FromSeconds(10)));
            }
            finally
            {
                Console.SetOut(saved);
            }
        }
    }
}
