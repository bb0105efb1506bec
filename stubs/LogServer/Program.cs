// Stand-in for the log server that the library's messages go to: it prints each request and
// answers 200, nothing more.
using System;
using System.IO;
using System.Net;
using System.Text;

namespace BRIVABEX.Installer.Setup.Logging.Stubs
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var listener = new HttpListener();
            listener.Prefixes.Add(args.Length > 0 ? args[0] : "http://127.0.0.1:12201/");
            listener.Start();
            while (true)
            {
                var context = listener.GetContext();
                using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                {
                    Console.WriteLine("{0} {1} {2}", context.Request.HttpMethod, context.Request.ContentType, reader.ReadToEnd());
                }
                context.Response.StatusCode = 200;
                context.Response.Close();
            }
        }
    }
}
