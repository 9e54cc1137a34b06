using System;
using System.IO;
using System.Threading;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RentaLia.Tests
{
    /// <summary>
    /// Starts the game the way the host does: the game server stand-in on loopback, the content, the boot scene.
    /// The engine is one static world, so the tests run one at a time.
    /// </summary>
    public sealed class Game : IDisposable
    {
        public readonly GameServerStandIn.Server Server;

        Game()
        {
            Server = GameServerStandIn.Server.Start(0);
            Engine.PersistentDataPath = Path.Combine(Path.GetTempPath(), "rentalia-test-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(Engine.PersistentDataPath);
            Host.GameContent.Build(Server.Url);
        }

        /// Builds the content and boots to the ready title screen.
        public static Game Boot()
        {
            var game = new Game();
            Host.GameContent.Boot();
            Assert.True(RunUntil(Host.GameContent.TitleReady, 6000), "the title screen never got ready");
            return game;
        }

        /// Builds the content only (nothing booted): for tests that build their own scene.
        public static Game Content() => new Game();

        /// Steps frames until the condition holds, giving loopback HTTP a moment between frames.
        public static bool RunUntil(Func<bool> condition, int maxFrames = 900) =>
            Engine.RunUntil(() => { if (condition()) return true; Thread.Sleep(1); return false; }, maxFrames);

        public void Dispose()
        {
            Engine.Reset();
            Server.Dispose();
        }
    }
}
