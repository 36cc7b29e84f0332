// Stand-in for the bank's core banking system (the Tallator CBS), which is not part of this
// repository. Usage: dotnet run --project stubs/TallatorCbs -- PORT
using System;
using System.IO;
using System.Threading;

namespace TallatorCbs
{
    public class Program
    {
        public static void Main(string[] args)
        {
            var standIn = new TallatorCbsStandIn(int.Parse(args[0]), Path.Combine(AppContext.BaseDirectory, "cbs-data.txt"));
            standIn.Start();
            Console.WriteLine("CBS stand-in listening on http://127.0.0.1:{0}/", args[0]);
            Thread.Sleep(Timeout.Infinite);
        }
    }
}
