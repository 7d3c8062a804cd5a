/*
 * Stands in for an HTTP endpoint in tests. The constructor takes a free loopback port, starts an
 * HttpListener on it and runs Serve in the background. Serve handles one request at a time: it
 * stores the body, method, full URL and headers in the public Last fields, then replies. The reply
 * comes from Answer for that body, or from Status and Reply when Answer returns null. Tests set
 * these fields before the call they check and read the Last fields afterwards.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace TORDALOR.Tests
{
    /// <summary>
    /// A one-route HTTP server on 127.0.0.1 that records the last request and answers with the
    /// status, body and headers a test gives it, or with what Answer gives for the request body.
    /// </summary>
    public sealed class Loopback : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public string Url { get; }
        public string LastBody, LastMethod, LastUrl;
        public WebHeaderCollection LastHeaders;
        public int Status = 200;
        public string Reply = "{}";
        public string SessionId;
        /// <summary>
        /// The default returns null for every body, so Status and Reply are used unless a test
        /// replaces it.
        /// </summary>
        public Func<string, Tuple<int, string>> Answer = body => null;

        public Loopback()
        {
            Url = $"http://127.0.0.1:{FreePort()}/";
            listener.Prefixes.Add(Url);
            listener.Start();
            Task.Run(Serve);
        }

        public static int FreePort()
        {
            var l = new TcpListener(IPAddress.Loopback, 0);
            l.Start();
            int port = ((IPEndPoint)l.LocalEndpoint).Port;
            l.Stop();
            return port;
        }

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext c;
                // GetContextAsync throws once Dispose closes the listener, and the catch then ends
                // the loop.
                try { c = await listener.GetContextAsync(); } catch { return; }
                using (var r = new StreamReader(c.Request.InputStream)) LastBody = r.ReadToEnd();
                LastMethod = c.Request.HttpMethod;
                LastUrl = Url.TrimEnd('/') + c.Request.RawUrl;
                LastHeaders = (WebHeaderCollection)c.Request.Headers;
                var answer = Answer(LastBody) ?? Tuple.Create(Status, Reply);
                c.Response.StatusCode = answer.Item1;
                // This session header is what the OAuth client surfaces as the exception's
                // SessionId.
                if (SessionId != null) c.Response.AddHeader("TORDALOR-SESSION-ID", SessionId);
                var bytes = System.Text.Encoding.UTF8.GetBytes(answer.Item2);
                c.Response.OutputStream.Write(bytes, 0, bytes.Length);
                c.Response.Close();
            }
        }

        public void Dispose() { listener.Close(); }
    }
}
