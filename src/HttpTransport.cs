/*
 * Posts a message string as a UTF-8 JSON body to a URL on a thread-pool thread, so Send returns
 * before delivery happens. A failure is only written to the console: there is no retry, and the
 * caller gets no result.
 */
using System;
using System.Net;
using System.Text;
using System.Threading;

namespace BRIVABEX.Installer.Setup.Logging
{
    public class HttpTransport
    {
        public void Send(string url, string message)
        {
            // Each call queues its own work item, so messages from separate calls may arrive out
            // of order.
            ThreadPool.QueueUserWorkItem(s =>
            {
                HttpWebRequest httpRequest = null;
                try
                {
                    // Created inside the try, so a malformed or non-HTTP URL is reported like any
                    // other failed delivery instead of ending the process from the pool thread.
                    httpRequest = (HttpWebRequest) WebRequest.Create(url);
                    var body = Encoding.UTF8.GetBytes(message);

                    httpRequest.Method = "POST";
                    httpRequest.ContentType = "application/json";
                    // This is the byte count, not the character count; for example, "é" counts as
                    // two bytes.
                    httpRequest.ContentLength = body.Length;

                    using (var stream = httpRequest.GetRequestStream())
                    {
                        stream.Write(body, 0, body.Length);
                    }
                    // This waits for the server, and an error status throws a WebException that
                    // the catch below reports.
                    using (var response = httpRequest.GetResponse())
                    {
                        response.Close();
                    }
                }
                catch (Exception e)
                {
                    Console.WriteLine("Exception while attempting to send logs to server: " + e.Message);
                }
                finally
                {
                    httpRequest?.Abort();
                    httpRequest = null;
                }
            });
        }
    }
}
