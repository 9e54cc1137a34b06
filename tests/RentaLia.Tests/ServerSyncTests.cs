/*
 * Exercises the game's server sync end to end: each test boots a Game, steps frames with RunPaced
 * until a WCGameServer flag or a server-side fact holds, then checks both sides, with game.Server
 * supplying player ids, saved states and a counter of tokens to refuse. RunPaced keeps frames at
 * wall-clock pace so timers and network replies interleave as in a running app, and RunCoroutine
 * together with Then lets a test wait for a coroutine's end the same way. SavedLogin reads the
 * login kept in SecurePlayerPrefs, and Unpack turns a saved state back into text for comparison
 * with a local inventory dump.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using SecPlayerPrefs;
using UnityEngine;
using Xunit;

namespace RentaLia.Tests
{
    /// <summary>The game's sync with the server stand-in (connect, server time, save, restore, command queue, sign-in).</summary>
    public class ServerSyncTests
    {
        [Fact]
        public void ConnectCreatesThePlayerAndASecondStartLoadsTheSamePlayer()
        {
            using (var game = Game.Boot())
            {
                Assert.True(RunPaced(() => WCGameServer.Instance.IsConnected), "never connected");
                // Assert.Single both checks that the first connect created exactly one player and
                // hands back its id.
                string id = Assert.Single(game.Server.PlayerIds);
                Assert.Equal(id, SavedLogin().playerData.playerID);

                // The app starts again on the same device (same data folder) against the same server.
                Host.GameContent.Build(game.Server.Url);
                Host.GameContent.Boot();
                Assert.True(Game.RunUntil(Host.GameContent.TitleReady, 6000), "the second start never got ready");
                Assert.True(RunPaced(() => WCGameServer.Instance.IsConnected), "the second start never connected");
                Assert.Equal(id, Assert.Single(game.Server.PlayerIds));
                Assert.Equal(id, SavedLogin().playerData.playerID);
            }
        }

        [Fact]
        public void ServerTimeNotificationMakesTheTimeStateOkAndTheEstimateFollowsTheServerClock()
        {
            using (var game = Game.Boot())
            {
                var wc = WCGameServer.Instance;
                Assert.True(RunPaced(() => wc.IsTimeStateOk), "no server time arrived");
                DateTime first = wc.CurentEstimatedServerTime;
                // Right after the first notification the estimate must lie within two seconds of
                // the device's UTC clock.
                Assert.InRange((first - DateTime.UtcNow).TotalSeconds, -2, 2);

                // The condition never holds, so this only runs two seconds of frames and its false
                // result is ignored; the estimate should then have advanced by roughly two
                // seconds, hence the 1.5 to 3 second range.
                RunPaced(() => false, 2);
                Assert.True(wc.IsTimeStateOk);
                Assert.InRange((wc.CurentEstimatedServerTime - first).TotalSeconds, 1.5, 3);
            }
        }

        [Fact]
        public void SavePlayerStateSendsTheInventoryZlibBase64ToTheServer()
        {
            using (var game = Game.Boot())
            {
                var wc = WCGameServer.Instance;
                Assert.True(RunPaced(() => wc.IsConnected), "never connected");
                string id = game.Server.PlayerIds.Single();
                // The added gold makes the saved inventory differ from the starting one.
                PlayerInventory.Instance.AddItem(InventoryTypes.instance.gold, 25);

                wc.SavePlayerState();

                Assert.True(RunPaced(() => game.Server.GetSavedState(id) != null), "no save reached the server");
                var local = new StringBuilder();
                PlayerInventory.Instance.SaveInventory(local);
                // The server holds base64 of zlib data; once unpacked it must match the local
                // SaveInventory text exactly.
                Assert.Equal(local.ToString(), Unpack(game.Server.GetSavedState(id)));
            }
        }

        [Fact]
        public void RestoreReplacesTheInventoryWithTheSavedOneAndKeepsItWhenNothingIsSaved()
        {
            using (var game = Game.Boot())
            {
                var wc = WCGameServer.Instance;
                var inventory = PlayerInventory.Instance;
                var gold = InventoryTypes.instance.gold;
                Assert.True(RunPaced(() => wc.IsConnected), "never connected");
                inventory.AddItem(gold, 25);
                // The amount after the save is what a restore must bring back.
                int saved = inventory.GetItemAmount(gold);
                wc.SavePlayerState();
                Assert.True(RunPaced(() => game.Server.GetSavedState(game.Server.PlayerIds.Single()) != null), "no save reached the server");

                // These 100 gold exist only locally, so a correct restore drops them.
                inventory.AddItem(gold, 100);
                Assert.True(RunCoroutine(wc.DoRestorePlayerState(false)), "the restore never ended");
                Assert.Equal(saved, inventory.GetItemAmount(gold));

                // A new account: its player has nothing saved, so the load fails and the local inventory stays.
                inventory.AddItem(gold, 7);
                // The assert below shows that clearing save data and restoring registers a second
                // player on the server, and that this restore leaves the local amount, saved plus
                // 7, untouched.
                wc.ClearSaveData();
                Assert.True(RunCoroutine(wc.DoRestorePlayerState(false)), "the failed restore never ended");
                Assert.Equal(2, game.Server.PlayerIds.Count);
                Assert.Equal(saved + 7, inventory.GetItemAmount(gold));
            }
        }

        [Fact]
        public void FailedPostEndsInTheConnectionErrorAndTheTimeSyncIsSentAgainOnceTheServerIsBack()
        {
            using (var game = Game.Boot())
            {
                var wc = WCGameServer.Instance;
                Assert.True(RunPaced(() => wc.IsConnected && wc.IsTimeStateOk), "the first time sync never came back");
                try
                {
                    // With the server disposed, every later post fails.
                    game.Server.Dispose();
                    GlobalTimer.DebugTimeOffset = 5; // the device clock jumps 5 minutes: the game asks the server for its time
                    Assert.True(RunPaced(() => !wc.IsConnected), "the failed post did not end in the connection error");
                    Assert.False(wc.IsTimeStateOk);

                    // Restarting on the same port lets the game reach it again; the wait is
                    // widened to 30 seconds for the resend.
                    using (GameServerStandIn.Server.Start(game.Server.Port))
                        Assert.True(RunPaced(() => wc.IsConnected && wc.IsTimeStateOk, 30), "the time sync was not sent again");
                }
                finally
                {
                    // GlobalTimer.DebugTimeOffset is static, so it is reset even when an assert
                    // fails, keeping later tests off the shifted clock.
                    GlobalTimer.DebugTimeOffset = 0;
                }
            }
        }

        [Fact]
        public void TwoCommandsSentInOneBatchAreBothResolved()
        {
            using (var game = Game.Boot())
            {
                var wc = WCGameServer.Instance;
                Assert.True(RunPaced(() => wc.IsConnected && wc.IsTimeStateOk), "never connected");
                // The queue comes from the BriraTorServer component on the same object as
                // WCGameServer.
                var queue = wc.GetComponent<BriraTorServer>().commandQueue;
                int resolved = 0, rejected = 0;
                // Counting resolved and rejected together lets the wait end on either outcome;
                // only then is it checked that both resolved.
                queue.Execute(new CommandGetServerTime()).Promise.Then(() => resolved++).Catch(e => rejected++);
                queue.Execute(new CommandGetServerTime(), true).Promise.Then(() => resolved++).Catch(e => rejected++);
                Assert.True(RunPaced(() => resolved + rejected == 2), "the batch was never answered");
                Assert.Equal(2, resolved);
                Assert.True(wc.IsConnected);
            }
        }

        [Fact]
        public void SilentLoginReachesTheSubscribersAndA401RenewsTheTokenAndRetriesOnce()
        {
            using (var game = Game.Boot())
            {
                var wc = WCGameServer.Instance;
                var gold = InventoryTypes.instance.gold;
                Assert.True(RunPaced(() => wc.IsConnected && wc.IsTimeStateOk), "never connected");
                var logins = new List<AuthClientLoginData>();
                int finished = 0;
                // Handlers record every successful login and every finish, so the counts below
                // show how many sign-ins happened.
                AuthClientPlugin.Instance.OnLoginSuccess += d => logins.Add(d);
                AuthClientPlugin.Instance.OnFinished += () => finished++;

                Assert.True(AuthClientPlugin.Instance.SilentLogin());
                Assert.True(RunPaced(() => finished == 1), "OnFinished never came");
                Assert.False(string.IsNullOrEmpty(Assert.Single(logins).token));

                // The server refuses the token once: the game signs in again and the retried save goes through.
                string id = game.Server.PlayerIds.Single();
                PlayerInventory.Instance.AddItem(gold, 10);
                // One refused request must cost exactly one renewal, taking the login count from 1
                // to 2.
                game.Server.RefuseTokens = 1;
                wc.SavePlayerState();
                Assert.True(RunPaced(() => game.Server.GetSavedState(id) != null), "the retried save never arrived");
                Assert.Equal(2, logins.Count);
                Assert.True(wc.IsConnected);

                // Refused again after the renewal: no second retry, the post fails and the batch's promises are rejected.
                string saved = game.Server.GetSavedState(id);
                PlayerInventory.Instance.AddItem(gold, 10);
                // With two refusals both the first post and its retry are refused; three logins in
                // total means only one renewal, and a counter of 0 shows the server saw both
                // requests.
                game.Server.RefuseTokens = 2;
                bool rejected = false;
                // This command is queued before the save so that it rides in the failing batch and
                // its promise must be rejected.
                wc.GetComponent<BriraTorServer>().commandQueue.Execute(new CommandGetServerTime()).Promise.Catch(e => rejected = true);
                wc.SavePlayerState();
                Assert.True(RunPaced(() => !wc.IsConnected), "the refused save did not end in the connection error");
                Assert.True(rejected, "the refused command was left waiting");
                Assert.Equal(3, logins.Count);
                Assert.Equal(0, game.Server.RefuseTokens);
                // The refused save must leave the earlier saved state unchanged.
                Assert.Equal(saved, game.Server.GetSavedState(id));
            }
        }

        /// Steps frames no faster than the wall clock, as the engine runs them, until the condition holds.
        static bool RunPaced(Func<bool> condition, double seconds = 15)
        {
            // The condition is tested before any step, so a condition that already holds returns
            // true without running a frame.
            var wall = Stopwatch.StartNew();
            int start = Time.frameCount;
            while (!condition())
            {
                // The limit is measured on the wall clock, not in frames, so slow frames shorten
                // the number of steps taken.
                if (wall.Elapsed.TotalSeconds > seconds)
                    return false;
                Engine.Step();
                // Worked example: with a FrameTime of 1/60 s, 30 frames are half a second of game
                // time; if only 0.4 s of wall time has passed, ahead is 0.1 s and the loop sleeps
                // that long, otherwise it sleeps 1 ms.
                double ahead = (Time.frameCount - start) * Engine.FrameTime - wall.Elapsed.TotalSeconds;
                Thread.Sleep(ahead > 0.001 ? TimeSpan.FromSeconds(ahead) : TimeSpan.FromMilliseconds(1));
            }
            return true;
        }

        static bool RunCoroutine(IEnumerator routine)
        {
            bool done = false;
            // The flag is set only when the wrapped routine has finished, and RunPaced then waits
            // for it under the default limit.
            WCGameServer.Instance.StartCoroutine(Then(routine, () => done = true));
            return RunPaced(() => done);
        }

        static IEnumerator Then(IEnumerator routine, Action done)
        {
            // Yielding the nested coroutine makes Then resume only after the routine ends, so done
            // runs last.
            yield return WCGameServer.Instance.StartCoroutine(routine);
            done();
        }

        static PlayerLoginData SavedLogin() =>
            JsonConvert.DeserializeObject<PlayerLoginData>(SecurePlayerPrefs.GetString("playerLoginData", ""));

        /// <summary>
        /// Base64 decode, zlib uncompress, then read the bytes as ASCII, reversing the encoding the
        /// save sent to the server.
        /// </summary>
        static string Unpack(string saved) =>
            Encoding.ASCII.GetString(Ionic.Zlib.ZlibStream.UncompressBuffer(Convert.FromBase64String(saved)));
    }
}
