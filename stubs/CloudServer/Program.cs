// Stand-in for the store's cloud back end (not the real service): console entry point.
using System;
using System.Threading;

namespace CloudServer
{
    public class Program
    {
        /// <summary>Usage: CloudServer [prefix] [seed file]; the prefix defaults to http://127.0.0.1:8090/.</summary>
        public static void Main(string[] args)
        {
            string prefix = args.Length > 0 ? args[0] : "http://127.0.0.1:8090/";
            string seedPath = args.Length > 1 ? args[1] : null;
            Server server = new Server(prefix, seedPath);
            server.Start();
            Console.WriteLine("CloudServer listening on " + server.prefix + " (Ctrl+C to stop)");
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
