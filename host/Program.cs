// The start: serves the game server stand-in on loopback, builds the content, boots and runs frames until the title screen is ready.
using System;
using System.IO;
using UnityEngine;

namespace Host
{
    public static class Program
    {
        public static int Main(string[] args)
        {
            using (var server = GameServerStandIn.Server.Start(0))
            {
                Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "rentalia-host-" + Guid.NewGuid().ToString("N"));
                Directory.CreateDirectory(Engine.PersistentDataPath);
                GameContent.Build(server.Url);
                Engine.LogHandler = (type, message) => Console.WriteLine(type == LogType.Log ? message : "[" + type + "] " + message);
                Console.WriteLine("game server stand-in on " + server.Url);
                GameContent.Boot();
                // Frames are paced to the wall clock, as the engine runs them (Bootup waits two real seconds).
                var clock = System.Diagnostics.Stopwatch.StartNew();
                bool ready = Engine.RunUntil(() =>
                {
                    if (GameContent.TitleReady()) return true;
                    double ahead = Time.frameCount * Engine.FrameTime - clock.Elapsed.TotalSeconds;
                    if (ahead > 0) System.Threading.Thread.Sleep(TimeSpan.FromSeconds(ahead));
                    return false;
                }, 1800);
                Console.WriteLine(ready ? "Title screen ready after " + Time.frameCount + " frames" : "Title screen not ready after " + Time.frameCount + " frames");
                return ready ? 0 : 1;
            }
        }
    }
}
