// Starts the stand-in for the Plurk API server: dotnet run --project stubs/PlurkServer -- PORT
using System;
using System.Threading;

namespace PlurkServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            var port = int.Parse(args[0]);
            new StandInServer(port).Start();
            Console.WriteLine(string.Format("Plurk API stand-in listening on http://127.0.0.1:{0}/API", port));
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
