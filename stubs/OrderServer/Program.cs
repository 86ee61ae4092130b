// Starts the stand-in for the vendor's order server (see Server.cs):
//   OrderServer.exe [--port N] [--account USER:PASS]... [--delay SECONDS]
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace OrderServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int port = 8080;
            double delaySeconds = 5;
            Dictionary<string, string> accounts = new Dictionary<string, string>();
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                switch (args[i])
                {
                    case "--port":
                        port = int.Parse(args[i + 1], CultureInfo.InvariantCulture);
                        break;
                    case "--delay":
                        delaySeconds = double.Parse(args[i + 1], CultureInfo.InvariantCulture);
                        break;
                    case "--account":
                        int colon = args[i + 1].IndexOf(':');
                        accounts[args[i + 1].Substring(0, colon)] = args[i + 1].Substring(colon + 1);
                        break;
                    default:
                        Console.WriteLine("Unknown argument " + args[i]);
                        return;
                }
            }

            Server server = new Server(port, accounts, delaySeconds);
            server.Start();
            Console.WriteLine("Listening on " + server.Url);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
