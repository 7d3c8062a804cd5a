// Starts the stand-ins on 127.0.0.1: StandIns.exe [--auth PORT] [--gateway PORT] [--register PORT]
// The gateway accepts only the access tokens that the authentication stand-in issued, so it runs
// with it. Runs until it is stopped (Ctrl-C or kill).
using System;
using System.Threading;

namespace StandIns
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            AuthenticationStandIn auth = null;
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                int port = int.Parse(args[i + 1]);
                switch (args[i])
                {
                    case "--auth":
                        auth = new AuthenticationStandIn(port);
                        Console.WriteLine("Authentication stand-in on " + auth.Url);
                        break;
                    case "--gateway":
                        var gateway = new GatewayStandIn(port, token => auth != null && auth.IsIssued(token));
                        Console.WriteLine("Gateway stand-in on " + gateway.Url);
                        break;
                    case "--register":
                        new RegisterListener(port);
                        Console.WriteLine("Register listening on 127.0.0.1:" + port);
                        break;
                    default:
                        throw new ArgumentException("Unknown option " + args[i]);
                }
            }
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
