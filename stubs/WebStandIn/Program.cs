// Stand-in, not part of the program: starts StandInServer from the command line.
using System;
using System.Threading;

namespace WebStandIn
{
    public static class Program
    {
        /// <summary>
        /// Usage: WebStandIn.exe folder [port]
        /// </summary>
        public static void Main(string[] args)
        {
            if (args.Length < 1)
            {
                Console.WriteLine("Usage: WebStandIn.exe folder [port]");
                return;
            }

            var server = new StandInServer(args[0], args.Length > 1 ? int.Parse(args[1]) : 8080);
            server.Start();
            Console.WriteLine("Serving {0} at {1}", server.RootFolder, server.BaseAddress);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
