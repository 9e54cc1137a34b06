/*
 * Checks the booted game's platform services: store purchases and the receipt check, restore,
 * rewarded and launch ads with their saved cooldowns, mediation requests, Facebook shares, energy
 * notifications and metrics batches. Tests mix UI clicks with direct calls into the game's
 * singletons. The results are read from the records the tests inspect: PurchasingStandIn,
 * AndroidAdMediator, FB.SharedLinks, the game server's metrics batches and the saved notification
 * queue file. Some tests capture logs with Logs to assert on what the code logged. Several destroy
 * a manager and build a fresh one to check that saved state is read back as on a next launch.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using Facebook.Unity;
using Newtonsoft.Json.Linq;
using QuadaLor;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Purchasing;
using Xunit;
using static RentaLia.Tests.Game;
using Object = UnityEngine.Object;

namespace RentaLia.Tests
{
    /// Platform services in the started game: store and receipt check, ads, Facebook, notifications, metrics.
    public class PlatformTests
    {
        [Fact]
        public void StorePurchaseUnpaidShowsPurchaseFailedAndPaidStopsAtTheReceiptCheckWithNoReward()
        {
            using (Game.Boot())
            using (var logs = new Logs())
            {
                PassUpgradeTutorial();
                var menus = ToMenus();
                Click(menus.purchaseDiamondsHudButton.gameObject);
                StorePanel panel = null;
                // The first StorePanel with an active price label is the bundle bought with money,
                // not diamonds.
                Assert.True(Game.RunUntil(() => (panel = Object.FindObjectsOfType<StorePanel>().FirstOrDefault(p => p.priceLabel.gameObject.activeSelf)) != null), "no real-money bundle on the diamonds page");
                int diamonds = Diamonds.GetDiamonds();

                // Before NextPurchasePaid is set, the purchase does not go through, so the failed
                // popup shows and the diamond count is unchanged.
                Click(panel.transform.Find("Buy").gameObject);
                Assert.True(Game.RunUntil(() => Object.FindObjectOfType<PurchaseFailed>() != null), "no purchase-failed popup");
                Assert.Equal(diamonds, Diamonds.GetDiamonds());

                PurchasingStandIn.NextPurchasePaid = true;
                Assert.True(UIInput.Click(panel.transform.Find("Buy").gameObject));
                // A paid purchase reaches LambdaIAPVerifier.VerifyWithLambda. After 30 more runs,
                // the test expects no diamonds granted, no purchase counted in iap_count and no
                // confirmed transaction.
                Assert.True(Game.RunUntil(() => logs.Has("LambdaIAPVerifier.VerifyWithLambda")), "the receipt check never ran");
                Engine.Run(30);
                Assert.Equal(diamonds, Diamonds.GetDiamonds());
                Assert.Equal(0, Options().iap_count);
                Assert.Empty(PurchasingStandIn.ConfirmedTransactions);
            }
        }

        [Fact]
        public void RestorePurchasesInOptionsAnswersNotSupportedOnThisPlatform()
        {
            using (Game.Boot())
            using (var logs = new Logs())
            {
                var menus = ToMenus();
                Click(menus.transform.Find("Options Button").gameObject);
                GameObject restore = null;
                Assert.True(Game.RunUntil(() => (restore = GameObject.Find("Restore Purchases")) != null), "no options menu");
                Click(restore);
                // Restore is answered only through this log line; nothing is confirmed.
                Assert.True(Game.RunUntil(() => logs.Has("RestorePurchases FAIL. Not supported on this platform")), "restore gave no answer");
                Assert.Empty(PurchasingStandIn.ConfirmedTransactions);
            }
        }

        [Fact]
        public void RewardedAdGrantsItsRewardThenIsRefusedWithinItsSavedCooldown()
        {
            using (Game.Boot())
            {
                const string placement = AdSupport.ENERGY_REFILL_PLACEMENT;
                int rewards = 0;
                // The reward action counts calls, so a second grant would show as rewards == 2.
                var panel = AdPanel(placement, () => rewards++);
                panel.WatchAd();
                Assert.True(Game.RunUntil(() => rewards == 1), "the ad's reward never came");
                Assert.Equal(new[] { placement }, AndroidAdMediator.ShownPlacements);
                // Showing the ad starts its cooldown at once, so the placement is no longer ready.
                Assert.False(AdSupport.isAdReady(placement));

                // Within the cooldown: refused, nothing shown, no reward, the fail popup instead.
                panel = AdPanel(placement, () => rewards++);
                panel.WatchAd();
                Engine.Run(5);
                Assert.Single(AndroidAdMediator.ShownPlacements);
                Assert.Equal(1, rewards);
                // The failure popup is an instance of the "Ad Failed" prefab from AdPanel, so its
                // name has "(Clone)" appended.
                Assert.NotNull(GameObject.Find("Ad Failed(Clone)"));

                // A fresh AdManager (next launch) reads the cooldown back from its save.
                Object.Destroy(AdManager.Instance.gameObject);
                // Destroy takes effect at the end of a frame, so one step is needed before the
                // manager is gone.
                Engine.Step();
                // With no AdManager loaded, the placement reports ready. The save is read only
                // through InitSaveData followed by LoadLocalAdData.
                Assert.True(AdSupport.isAdReady(placement));
                AdManager.Instance.InitSaveData();
                AdManager.Instance.LoadLocalAdData();
                Assert.False(AdSupport.isAdReady(placement));
                // The saved cooldown ends about 8 hours after the ad; the one-minute window covers
                // the time the test itself takes.
                Assert.InRange(AdManager.Instance.LocalAdData.getTime(placement), DateTime.UtcNow.AddHours(8).AddMinutes(-1), DateTime.UtcNow.AddHours(8));
            }
        }

        [Fact]
        public void MediationDataIsRequestedAtBootWithThePurchaseCountAndRefreshedHourly()
        {
            using (Game.Boot())
            {
                // The boot request carries the saved purchase count (0 here), the game, the
                // platform and the language as a query string.
                Assert.Equal(new[] { "iap_count=0&game=wrecking_crew&platform=android&lang=en" }, AndroidAdMediator.MediationRequests);

                // Not again within the hour; due an hour after the last request.
                AdDataRequester.requestMediationData();
                Assert.Single(AndroidAdMediator.MediationRequests);
                // The expiry lies between 59 minutes and one hour from now, so the unforced call
                // above was skipped.
                Assert.InRange(AdDataRequester.MediationExpiry, DateTime.UtcNow.AddMinutes(59), DateTime.UtcNow.AddHours(1));

                // A forced refresh (as after a purchase) carries the new purchase count.
                Options().iap_count = 2;
                AdDataRequester.requestMediationData(true);
                Assert.Equal("iap_count=2&game=wrecking_crew&platform=android&lang=en", AndroidAdMediator.MediationRequests.Last());
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void LaunchAdShowsBeforeTheMenuMovesOnlyAfterTheUpgradeTutorial(bool tutorialPassed)
        {
            using (Game.Boot())
            {
                float speedWhileShown = -1;
                // Records the menu Animator's speed at the moment an ad shows. It stays at -1 if
                // no ad shows.
                ads.UnityAdManager.AdDidLoadCallback shown = (p, n, e) => speedWhileShown = Object.FindObjectOfType<MenuStateMachine>().GetComponent<Animator>().speed;
                AdSupport.onAdDidShow += shown;
                // onAdDidShow is subscribed through the type, so the finally block removes the
                // handler even when an assert fails and keeps it out of later tests.
                try
                {
                    if (tutorialPassed) PassUpgradeTutorial();
                    var menus = ToMenus();
                    var animator = menus.menuStateMachine.GetComponent<Animator>();
                    // Speed 1 means the menu is moving, whether or not an ad showed first.
                    Assert.True(Game.RunUntil(() => animator.speed == 1f), "the menu never moved");
                    if (!tutorialPassed)
                    {
                        Assert.Empty(AndroidAdMediator.ShownPlacements);
                        return;
                    }
                    Assert.Equal(new[] { AdSupport.MENU_INTERSTITIAL_PLACEMENT }, AndroidAdMediator.ShownPlacements);
                    // The animator was at speed 0 while the ad showed, so the menu waited for it.
                    Assert.Equal(0f, speedWhileShown);
                }
                finally
                {
                    AdSupport.onAdDidShow -= shown;
                }
            }
        }

        [Fact]
        public void FacebookShareSendsTheScoreAndACancelledShareChangesNothing()
        {
            using (Game.Boot())
            using (var logs = new Logs())
            {
                int coins = Coins.GetCoins(), diamonds = Diamonds.GetDiamonds();
                // Shares chapter 1, level 2, 12345 points and 3 stars, which the decoded query
                // shows as "12,345 points, 3 stars".
                FacebookManager.Instance.PostHighScore(1, 2, 12345, 3);
                Engine.Run(5);
                var link = Assert.Single(FB.SharedLinks);
                Assert.StartsWith("https://share.example/game?", link.AbsoluteUri);
                // The query is URL-encoded, so it is decoded before the text is matched.
                Assert.Contains("Chapter 1 level 2: 12,345 points, 3 stars", WebUtility.UrlDecode(link.Query));
                // A share that does not complete logs no FB_Share event and leaves coins and
                // diamonds unchanged.
                Assert.False(logs.Has("FB_Share"));
                Assert.Equal(coins, Coins.GetCoins());
                Assert.Equal(diamonds, Diamonds.GetDiamonds());
            }
        }

        [Fact]
        public void ResumingTheAppBeforeAnyEnergyChangeSyncsTheNotificationsWithoutAnError()
        {
            using (Game.Boot())
            using (var logs = new Logs())
            {
                // Pausing and resuming stands for the app going to the background and back before
                // any energy change. The step lets the resume handling run.
                Engine.Pause(true);
                Engine.Pause(false);
                Engine.Step();
                Assert.False(logs.Has("NullReferenceException"));
            }
        }

        [Fact]
        public void EnergyNotificationIsScheduledForFullEnergyReadBackAndCancelledWhenFull()
        {
            using (Game.Boot())
            {
                Energy.AdjustEnergy(-5);
                Engine.Step();
                // The queue holds one entry: "c" is its category and "t" is a DateTime.ToBinary
                // value written as a string.
                var queued = Assert.Single(SavedNotifications());
                Assert.Equal("energy", (string)queued["c"]);
                var due = DateTime.FromBinary(long.Parse((string)queued["t"]));
                Assert.InRange(due, DateTime.Now.AddMinutes(14), DateTime.Now.AddMinutes(15)); // 5 energy at 3 minutes each

                // Next launch: a new manager reads the saved queue back (and saves it again).
                var config = SOLVEDEXNotificationManager.Instance.notificationsConfig;
                // Destroying the singleton and stepping once frees Instance for a new manager. The
                // config is kept so the new one is set up the same way.
                Object.Destroy(SOLVEDEXNotificationManager.Instance.gameObject);
                Engine.Step();
                var manager = new GameObject("Notifications").AddComponent<SOLVEDEXNotificationManager>();
                manager.notificationsConfig = config;
                manager.init(Device.getDeviceId());
                // Deleting the file after init means the single file found after the next step
                // must have been saved again by the new manager.
                File.Delete(NotificationsFile());
                Engine.Step();
                // The re-saved entry must match the original JSON exactly.
                Assert.Equal(queued.ToString(), Assert.Single(SavedNotifications()).ToString());

                // Refilling the 5 energy back to full empties the queue.
                Energy.AdjustEnergy(5);
                Engine.Step();
                Assert.Empty(SavedNotifications());
            }
        }

        [Fact]
        public void LoggedEventsReachTheEndpointInBatchesWithTheDeviceInformation()
        {
            using (var game = Game.Boot())
            {
                int before = game.Server.MetricsBatches.Count, logged = 0;
                // Logs one event per loop pass until a batch beyond the ones present at the start
                // arrives. LogEvent must return true each time, and the limit is 3000.
                Assert.True(Game.RunUntil(() =>
                {
                    if (game.Server.MetricsBatches.Count > before) return true;
                    Assert.True(GameMetrics.Instance.LogEvent("test_event", new JObject { { "n", logged++ } }));
                    return false;
                }, 3000), "no batch reached the endpoint");
                // The first new batch sits at index before.
                var batch = JObject.Parse(game.Server.MetricsBatches[before]);
                var events = (JArray)batch["events"];
                Assert.Equal(20, events.Count); // the configured batch size
                // Events are batched in order, so the last one is the most recent test_event.
                Assert.Equal("test_event", (string)events.Last["name"]);
                // Each batch carries a device block with platform, model and device id.
                Assert.Equal("android", (string)batch["device"]["platform"]);
                Assert.Equal(SystemInfo.deviceModel, (string)batch["device"]["model"]);
                Assert.Equal(Device.getDeviceId(), (string)batch["device"]["ids"]["device_id"]);
            }
        }

        // ---- helpers ----

        /// The upgrade tutorial ends with the first crew member's power upgrade.
        static void PassUpgradeTutorial() => PlayerThrowable.GetThrowable(Host.GameContent.Crew[0].GetComponent<UniqueID>()).powerUpgrades = 1;

        /// The watch-ad button a refill popup instantiates (its button, animator and fail popup), with its reward action.
        static WatchAdPanel AdPanel(string placement, UnityEngine.Events.UnityAction reward)
        {
            // Builds the panel by hand: an Animator, a child "Watch" with a SquishButton, the
            // placement, the failure prefab and the reward action.
            var go = new GameObject("Watch Ad Panel");
            go.AddComponent<Animator>();
            // SetParent with false keeps the button's local transform under the panel.
            new GameObject("Watch").AddComponent<SquishButton>().transform.SetParent(go.transform, false);
            var panel = go.AddComponent<WatchAdPanel>();
            panel.adPlacementString = placement;
            panel.watchAdFailPopupPrefab = Engine.NewPrefab("Ad Failed");
            panel.onWatchAction = reward;
            return panel;
        }

        /// <summary>
        /// Single requires exactly one queued_notifications_ file in the solvedexSocial folder and
        /// throws if there are none or several.
        /// </summary>
        static string NotificationsFile() =>
            Directory.GetFiles(Path.Combine(Application.persistentDataPath, "solvedexSocial"), "queued_notifications_*").Single();

        /// The notifications SOLVEDEXNotificationManager has saved as queued.
        static List<JObject> SavedNotifications() =>
            ((JArray)JObject.Parse(File.ReadAllText(NotificationsFile()))["ns"]).Select(n => (JObject)n["obj"]).ToList();
    }
}
