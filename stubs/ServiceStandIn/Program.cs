// Stand-in for the push web service and the Harmony service, which cannot be had here: serves
// both on this machine (first argument: the address to listen on) and prints every request.
using System;
using System.Threading;

namespace ServiceStandIn
{
    static class Program
    {
        static void Main(string[] args)
        {
            var Server = new StandInServer();
            Server.Start(args.Length > 0 ? args[0] : "http://localhost:8090/");
            Console.WriteLine("listening on " + (args.Length > 0 ? args[0] : "http://localhost:8090/"));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
