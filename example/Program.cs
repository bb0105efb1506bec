/*
 * Builds one failed-install event with a session id, custom fields including output lines, and a
 * caught exception, then prints its text form and posts its JSON form, under facility "installer",
 * to the URL in the first argument or a loopback default.
 */
using System;
using System.Threading;
using NLog;

namespace BRIVABEX.Installer.Setup.Logging.Example
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = args.Length > 0 ? args[0] : "http://127.0.0.1:12201/";
            // Message is a format string whose {0} is filled from Parameters.
            var logEvent = new CmLogEventInfo
            {
                Level = LogLevel.Error,
                LoggerName = "setup",
                Message = "Installing {0} failed",
                Parameters = new object[] { "example-app" },
                SessionId = Guid.NewGuid().ToString(),
                Fields = new { step = "copy files", output = new[] { "copying app.exe", "copying app.dll" } }
            };
            // Throwing and catching, rather than only constructing, gives the exception a stack
            // trace.
            try
            {
                throw new InvalidOperationException("disk full");
            }
            catch (Exception e)
            {
                logEvent.Exception = e;
            }

            var converter = new Converter();
            Console.Write(converter.GetString(logEvent));
            new HttpTransport().Send(url, converter.GetJson(logEvent, "installer").ToString());
            // Send posts on a pool thread, which ends with the process.
            Thread.Sleep(2000);
        }
    }
}
