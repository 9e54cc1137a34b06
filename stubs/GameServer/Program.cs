// Stands in for the game's server: runs the stand-in until stopped (Ctrl+C).
using System;
using System.Threading;

namespace GameServerStandIn
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            int index = Array.IndexOf(args, "--port");
            string setting = index >= 0 && index + 1 < args.Length ? args[index + 1] : Environment.GetEnvironmentVariable("GAMESERVER_PORT");
            using (var server = Server.Start(string.IsNullOrEmpty(setting) ? 0 : int.Parse(setting)))
            {
                server.Log = Console.WriteLine;
                Console.WriteLine("game server stand-in listening on " + server.Url);
                var stop = new ManualResetEventSlim();
                Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
                stop.Wait();
            }
        }
    }
}
