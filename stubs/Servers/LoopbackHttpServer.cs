// Shared HTTP plumbing of the authentication and gateway stand-ins: an HttpListener on 127.0.0.1
// that hands each request to the stand-in and writes its JSON answer.
using System;
using System.IO;
using System.Net;
using System.Text;
using System.Threading.Tasks;

namespace StandIns
{
    public abstract class LoopbackHttpServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public int Port { get; }
        public string Url => $"http://127.0.0.1:{Port}";

        protected LoopbackHttpServer(int port)
        {
            Port = port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            Task.Run(Serve);
        }

        /// <summary>
        /// Answers one request: the status and a JSON body (null for none).
        /// </summary>
        protected abstract Tuple<int, string> Handle(string method, string path, string authorization, string body);

        async Task Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = await listener.GetContextAsync(); }
                catch (Exception) { return; }
                _ = Task.Run(() => Answer(context));
            }
        }

        void Answer(HttpListenerContext context)
        {
            string body;
            using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                body = reader.ReadToEnd();
            Tuple<int, string> answer;
            try
            {
                answer = Handle(context.Request.HttpMethod, context.Request.Url.AbsolutePath, context.Request.Headers["Authorization"], body);
            }
            catch (Exception ex)
            {
                answer = Tuple.Create(500, ex.Message);
            }
            Console.WriteLine($"{GetType().Name}: {context.Request.HttpMethod} {context.Request.Url.AbsolutePath} -> {answer.Item1}");
            context.Response.StatusCode = answer.Item1;
            context.Response.AddHeader("TORDALOR-SESSION-ID", Guid.NewGuid().ToString());
            if (answer.Item2 != null)
            {
                var bytes = Encoding.UTF8.GetBytes(answer.Item2);
                context.Response.ContentType = "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
            }
            context.Response.Close();
        }

        public void Dispose() => listener.Close();
    }
}
