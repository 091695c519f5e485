// Shared by the stand-ins for outside hosts (stubs/NasDevice, stubs/CloudService): a small HTTP
// server on 127.0.0.1 that hands each request, one at a time, to the host's Handle.
using System;
using System.Collections.Specialized;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace Stubs.Hosting
{
    public abstract class HttpHost
    {
        private HttpListener listener;
        private readonly object gate = new object();

        public int Port { get; private set; }

        public string BaseUri { get { return "http://127.0.0.1:" + Port; } }

        /// <summary>Listens on 127.0.0.1; port 0 takes a free port.</summary>
        public void Start(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Port = port;
            listener = new HttpListener();
            listener.Prefixes.Add(BaseUri + "/");
            listener.Start();
            Task.Run(Serve);
        }

        public void Stop()
        {
            listener.Close();
        }

        private async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync().ConfigureAwait(false); }
                catch (Exception) { return; }
                var request = context.Request;
                var raw = request.RawUrl;
                int mark = raw.IndexOf('?');
                // Paths are matched without doubled or trailing slashes.
                var path = "/" + string.Join("/", (mark < 0 ? raw : raw.Substring(0, mark)).Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries));
                var query = ParseQuery(mark < 0 ? string.Empty : raw.Substring(mark + 1));
                var body = new StreamReader(request.InputStream, Encoding.UTF8).ReadToEnd();
                if (request.ContentType != null && request.ContentType.StartsWith("application/x-www-form-urlencoded"))
                {
                    query.Add(ParseQuery(body));
                }
                try
                {
                    lock (gate)
                    {
                        Handle(context, path, query, body);
                    }
                }
                catch (Exception ex)
                {
                    Reply(context, 500, "text/plain", ex.Message);
                }
            }
        }

        /// <summary>
        /// Decodes key=value pairs joined by '&amp;' ('+' is a space). System.Web's parser is not
        /// used: under Mono it puts its web configuration in place of the program's appSettings.
        /// </summary>
        private static NameValueCollection ParseQuery(string text)
        {
            var result = new NameValueCollection();
            foreach (var pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int equals = pair.IndexOf('=');
                Func<string, string> decode = part => Uri.UnescapeDataString(part.Replace('+', ' '));
                result.Add(decode(equals < 0 ? pair : pair.Substring(0, equals)), equals < 0 ? string.Empty : decode(pair.Substring(equals + 1)));
            }
            return result;
        }

        /// <summary>Answers one request; query holds the query string and any form fields.</summary>
        protected abstract void Handle(HttpListenerContext context, string path, NameValueCollection query, string body);

        protected static void Reply(HttpListenerContext context, int status, string contentType, string body)
        {
            var bytes = Encoding.UTF8.GetBytes(body);
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            context.Response.ContentLength64 = bytes.Length;
            context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            context.Response.Close();
        }

        protected static void Redirect(HttpListenerContext context, string location)
        {
            context.Response.StatusCode = 302;
            context.Response.RedirectLocation = location;
            context.Response.Close();
        }

        protected static string NewToken()
        {
            return Guid.NewGuid().ToString("N");
        }
    }
}
