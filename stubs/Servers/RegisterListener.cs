// Stand-in for the point-of-sale register: listens on 127.0.0.1:Port, where the program sends its
// reply to each command, and prints every reply it receives.
using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;

namespace StandIns
{
    public class RegisterListener : IDisposable
    {
        readonly TcpListener listener;
        public int Port { get; }
        public BlockingCollection<string> Replies { get; } = new BlockingCollection<string>();

        public RegisterListener(int port)
        {
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Port = ((IPEndPoint)listener.LocalEndpoint).Port;
            Task.Run(Serve);
        }

        async Task Serve()
        {
            while (true)
            {
                TcpClient client;
                try { client = await listener.AcceptTcpClientAsync(); }
                catch (Exception) { return; }
                using (client)
                using (var reader = new StreamReader(client.GetStream(), Encoding.UTF8))
                {
                    var reply = (await reader.ReadToEndAsync()).TrimEnd();
                    Console.WriteLine("Register received:" + Environment.NewLine + reply);
                    Replies.Add(reply);
                }
            }
        }

        public void Dispose() => listener.Stop();
    }
}
