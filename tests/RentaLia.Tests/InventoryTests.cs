/*
 * Drives the booted game through its real menus and data calls to check what the player owns:
 * saving and restarting, paying and receiving prices, store pages, crew and environment upgrades,
 * energy regained over server time, the daily free break box, box rewards and the break-box
 * lock-out. Each test boots a fresh game with Game.Boot inside a using block, so currencies start
 * from the same amounts (200 coins and 20 diamonds, as the asserts show) and the engine is reset
 * on dispose. Most taps go through Click, which waits until the target is reachable and then steps
 * the button's frames, so an assert right after a Click sees its effect.
 */
using System.Linq;
using System.Text;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static RentaLia.Tests.Game;

namespace RentaLia.Tests
{
    /// <summary>Inventory, currencies, crew data and the store, in the started game.</summary>
    public class InventoryTests
    {
        /// <summary>
        /// Only what was saved before the restart comes back: the 200 starting coins plus the 55
        /// saved make 255, while the 1000 added after SaveInventory are lost.
        /// </summary>
        [Fact]
        public void WhatWasOwnedAndSavedComesBackAfterARestart()
        {
            using (var game = Game.Boot())
            {
                Coins.AdjustCoins(55);
                PlayerThrowable.GetThrowable(Id("crew-bruiser")).powerUpgrades = 2;
                PlayerInventory.Instance.AddItem(Host.GameContent.Levels[5].gameObject, 1); // level 1-6 brings the Driller at the next start
                PlayerInventory.Instance.SaveInventory();
                Coins.AdjustCoins(1000);

                // The app starts again on the same device (same data folder).
                Host.GameContent.Build(game.Server.Url);
                // Booting again over the same temporary data folder reads back the saved inventory
                // instead of starting fresh.
                Host.GameContent.Boot();
                Assert.True(Game.RunUntil(Host.GameContent.TitleReady, 6000), "the second start never got ready");
                Assert.Equal(255, Coins.GetCoins());
                Assert.Equal(20, Diamonds.GetDiamonds());
                Assert.Equal(2, PlayerThrowable.GetThrowable(Id("crew-bruiser")).powerUpgrades);
                // Owning level 1-6 unlocked the Driller at this start, while the Boomer stays
                // locked.
                Assert.True(PlayerThrowable.GetThrowable(Id("crew-driller")).IsUnlocked);
                Assert.False(PlayerThrowable.GetThrowable(Id("crew-boomer")).IsUnlocked);
            }
        }

        /// <summary>
        /// 15 of the starting 20 diamonds can be paid once, and the second try finds only 5 and
        /// leaves them. 300 coins can't be paid from 200; Receive adds 300 to make 500, and paying
        /// then brings it back to 200.
        /// </summary>
        [Fact]
        public void APriceIsTakenOnlyWhenItCanBePaidAndReceiveGrantsIt()
        {
            using (var game = Game.Boot())
            {
                var diamonds = new Price { amount = 15, currencyRef = Diamonds.GetRef() };
                Assert.True(diamonds.Purchase());
                Assert.Equal(5, Diamonds.GetDiamonds());
                // A failed Purchase takes nothing.
                Assert.False(diamonds.Purchase());
                Assert.Equal(5, Diamonds.GetDiamonds());

                var coins = new Price { amount = 300, currencyRef = Coins.GetRef() };
                Assert.False(coins.Purchase());
                Assert.Equal(200, Coins.GetCoins());
                coins.Receive();
                Assert.Equal(500, Coins.GetCoins());
                Assert.True(coins.Purchase());
                Assert.Equal(200, Coins.GetCoins());
            }
        }

        /// <summary>
        /// The coins page's first pack costs 10 diamonds (20 to 10, coins 200 to 300). With only 5
        /// diamonds the same tap opens the go-to-diamonds popup and changes nothing, and its Go
        /// leads to the diamonds page.
        /// </summary>
        [Fact]
        public void StoreSellsCoinsForDiamondsSendsTheShortToDiamondsAndAnUnpaidStorePurchaseFails()
        {
            using (var game = Game.Boot())
            {
                var menus = ToMenus();
                PlayerThrowable.GetThrowable(Id("crew-bruiser")).powerUpgrades = 1; // past the upgrade tutorial
                // The coins store button is tapped only after the HUD has enabled it.
                Assert.True(Game.RunUntil(() => menus.purchaseCoinsHudButton.enabled));
                Click(menus.transform.Find("Store Buttons/Coins").gameObject);
                Assert.True(Game.RunUntil(() => menus.menuStateMachine.currentMenu is StoreMenu && Panel(menus) != null), "the coins page never opened");

                Click(Find(Panel(menus).gameObject, "Buy"));
                Assert.Equal(300, Coins.GetCoins());
                Assert.Equal(10, Diamonds.GetDiamonds());

                // Leaves 5 diamonds, short of the pack's price of 10.
                Diamonds.AdjustDiamonds(-5);
                Click(Find(Panel(menus).gameObject, "Buy"));
                GoToDiamonds go = null;
                Assert.True(Game.RunUntil(() => (go = menus.GetComponentInChildren<GoToDiamonds>()) != null), "the go-to-diamonds popup never opened");
                Assert.Equal(300, Coins.GetCoins());
                Assert.Equal(5, Diamonds.GetDiamonds());

                Click(Find(go.gameObject, "Go"));
                // The diamonds page is told apart from the coins page by its price label being
                // shown.
                Assert.True(Game.RunUntil(() => Panel(menus) != null && Panel(menus).priceLabel.gameObject.activeSelf), "the diamonds page never opened");

                // The Special page: the one-time upgrades (the starter pack waits for its timer) and the free refills.
                var store = (StoreMenu)menus.menuStateMachine.currentMenu;
                // Special lists four panels; the last one costs 15 diamonds (30 to 15) and grants
                // one free-shots and one free-big-box-refill.
                Click(Find(store.storeList.buttons, "Special"));
                var special = menus.GetComponentsInChildren<StorePanel>();
                Assert.Equal(4, special.Length);
                // Raises diamonds from 5 to 30 so that the last Special panel can be paid.
                Diamonds.AdjustDiamonds(25);
                Click(Find(special.Last().gameObject, "Buy"));
                Assert.Equal(15, Diamonds.GetDiamonds());
                Assert.Equal(1, PlayerInventory.Instance.GetItemAmount(Id("free-shots")));
                Assert.Equal(1, PlayerInventory.Instance.GetItemAmount(Id("free-big-box-refill")));

                // The Break Boxes page: a box bought through its pre-purchase popup.
                Click(Find(store.storeList.buttons, "Break Boxes"));
                // The box's Buy only opens a popup showing the price and the rare chance; only the
                // popup's own Buy takes the 10 diamonds (15 to 5) and adds one rare box.
                Click(Find(Panel(menus).gameObject, "Buy"));
                BreakBoxPrePurchasePopup box = null;
                Assert.True(Game.RunUntil(() => (box = menus.GetComponentInChildren<BreakBoxPrePurchasePopup>()) != null && UIInput.Reachable(box.gameObject)), "the box's popup never opened");
                Assert.Equal("10", box.priceText.text);
                Assert.Equal("10%", box.PercentageRare.text);
                Click(Find(box.gameObject, "Buy"));
                Assert.Equal(5, Diamonds.GetDiamonds());
                Assert.Equal(1, BreakBoxCurrency.GetAmount(BreakBoxCurrency.RarityTier.Rarity.RARE));
            }
        }

        /// <summary>
        /// Luck is selected before Upgrade, so the single tick lands on luck for 50 coins (200 to
        /// 150) and power stays 0. With no coins left, the same Upgrade opens the store instead and
        /// the count stays at 1.
        /// </summary>
        [Fact]
        public void CoinsPayOneTickOfTheChosenCrewStatAndTooFewCoinsOpenTheStore()
        {
            using (var game = Game.Boot())
            {
                var menus = ToMenus();
                Click(menus.transform.Find("Left Tabs/Crew Upgrades").gameObject);
                Assert.True(Game.RunUntil(() => menus.menuStateMachine.currentMenu is CrewUpgrade), "Crew Upgrades never opened");
                var panel = menus.GetComponentInChildren<StatsPanel>();
                var upgrade = Find(panel.gameObject, "Upgrade");

                Click(panel.luckStat.gameObject);
                Click(upgrade);
                var bruiser = PlayerThrowable.GetThrowable(Id("crew-bruiser"));
                Assert.Equal(1, bruiser.luckUpgrades);
                Assert.Equal(0, bruiser.powerUpgrades);
                Assert.Equal(150, Coins.GetCoins());
                // Compares the serialized text, so the key name and spacing of the inventory JSON
                // must match exactly.
                Assert.Contains("\"luckUpgrades\": 1", SavedInventory());

                // Sets coins to zero by subtracting the current amount.
                Coins.AdjustCoins(-Coins.GetCoins());
                Click(upgrade);
                Assert.True(Game.RunUntil(() => menus.menuStateMachine.currentMenu is StoreMenu && Panel(menus) != null), "the store never opened");
                Assert.Equal(1, bruiser.luckUpgrades);
                // The store opens with its price label hidden, unlike the diamonds page the store
                // test waits for.
                Assert.False(Panel(menus).priceLabel.gameObject.activeSelf);
            }
        }

        /// <summary>
        /// Coins go from 200 to 600. Two ticks on each of the three block tabs leave the energy
        /// maximum at 20, and two ticks of wind resistance on the fourth tab raise it to 25 and
        /// spend the last coin.
        /// </summary>
        [Fact]
        public void EnvironmentUpgradesRaiseBlockFrequencyAndWindResistanceAndThenTheEnergyMaximum()
        {
            using (var game = Game.Boot())
            {
                var menus = ToMenus();
                BreakBoxLockOutChecker.SetUserHasUnlockedBreakBoxes(); // the break block comes with break boxes
                foreach (var block in new[] { "block-gold", "block-crew-capsule" }) // as level 1-6's unlocks grant them
                    PlayerInventory.Instance.AddItem((GameObject)DataManager.Instance.LoadObjectSYNC(Id(block)), 1);
                Coins.AdjustCoins(400);
                Click(menus.transform.Find("Left Tabs/Environment Upgrades").gameObject);
                Assert.True(Game.RunUntil(() => menus.menuStateMachine.currentMenu is EnvironmentMenu), "the environment menu never opened");
                var menu = (EnvironmentMenu)menus.menuStateMachine.currentMenu;
                var upgrade = Find(menu.statsPanel.gameObject, "Upgrade");
                var price = menu.statsPanel.statDescription.priceLabel;
                var tabs = menu.blocksTabs.buttons.transform;
                // Waits for the maximum to settle at 20 before any upgrade, so the later checks
                // compare against a known base.
                Assert.True(Game.RunUntil(() => Energy.GetMaxEnergy() == 20));
                Assert.Equal("50", price.text);

                Click(upgrade);
                Click(upgrade);
                Assert.Equal(2, PlayerBlock.GetBlock(Id("block-break")).frequencyUpgrade);
                // The break block's price rises from 50 to 150 after its two ticks.
                Assert.Equal("150", price.text);
                foreach (int block in new[] { 1, 2 })
                {
                    // Tabs 1 and 2 are the other two blocks; tab 3 is wind resistance, whose price
                    // starts again at 50.
                    Click(tabs.GetChild(block).gameObject);
                    Click(upgrade);
                    Click(upgrade);
                }
                Assert.Equal(20, Energy.GetMaxEnergy());

                Click(tabs.GetChild(3).gameObject);
                Assert.Equal("50", price.text);
                Click(upgrade);
                Click(upgrade);
                var wind = PlayerInventory.Instance.FindItemDataByType<WindResistance>();
                Assert.Equal(2, wind.windUpgrade);
                Assert.Equal(0, Coins.GetCoins());
                // The maximum follows the upgrades only over later frames, hence the wait.
                Assert.True(Game.RunUntil(() => Energy.GetMaxEnergy() == 25), "the energy maximum did not follow the upgrades");
            }
        }

        [Fact]
        public void EnergyComesBackOnePerIntervalOfTrustedServerTimeUpToTheMaxAndTheRefillFillsItForDiamonds()
        {
            using (var game = Game.Boot())
            {
                var menus = ToMenus();
                // Energy comes back only against synced server time, so the test waits for
                // IsTimeStateOk first.
                Assert.True(Game.RunUntil(() => WCGameServer.Instance.IsTimeStateOk && Energy.GetMaxEnergy() == 20), "no trusted server time");
                var timer = menus.GetComponentInChildren<EnergyTimer>();
                Energy.AdjustEnergy(-5);
                Assert.True(Game.RunUntil(() => timer.GetComponent<Animator>().GetBool("Show")), "the energy timer never showed");
                // The countdown reads minutes and seconds, under four minutes.
                Assert.Matches(@"^[0-3]:\d\d$", timer.timerLabel.text);

                // Seven minutes of offset yield two intervals (15 to 17) with one minute left
                // toward the third, which the offset of 9 completes (18).
                GlobalTimer.DebugTimeOffset = 7;
                Assert.True(Game.RunUntil(() => Energy.GetEnergy() == 17, 1800), "two intervals gave no energy");
                GlobalTimer.DebugTimeOffset = 9; // the minute left over counts toward the third
                Assert.True(Game.RunUntil(() => Energy.GetEnergy() == 18, 1800), "the minute left over was lost");
                // Sixty more minutes are far more than the two missing points need, yet energy
                // stops at 20, stays there over 30 more frames, and the timer hides.
                GlobalTimer.DebugTimeOffset = 7 + 60;
                Assert.True(Game.RunUntil(() => Energy.GetEnergy() == 20, 1800), "energy never came back to the max");
                Game.RunUntil(() => false, 30);
                Assert.Equal(20, Energy.GetEnergy());
                Assert.False(timer.GetComponent<Animator>().GetBool("Show"));

                // From 20 down to 8; the refill popup's Buy fills it back to 20 for 10 diamonds
                // (20 to 10).
                Energy.AdjustEnergy(-12);
                Click(menus.transform.Find("Store Buttons/Energy").gameObject);
                RefillEnergy refill = null;
                Assert.True(Game.RunUntil(() => (refill = menus.GetComponentInChildren<RefillEnergy>()) != null), "the refill popup never opened");
                Click(Find(refill.gameObject, "Buy"));
                Assert.Equal(20, Energy.GetEnergy());
                Assert.Equal(10, Diamonds.GetDiamonds());
            }
        }

        [Fact]
        public void TheFreeBreakBoxIsAddedOncePerServerDayWhenItsAdIsAccepted()
        {
            using (var game = Game.Boot())
            {
                var menus = ToMenus();
                BreakBoxLockOutChecker.SetUserHasUnlockedBreakBoxes();
                // The free box is counted per server day, so the test waits for the time sync
                // first.
                Assert.True(Game.RunUntil(() => WCGameServer.Instance.IsTimeStateOk), "no trusted server time");
                var button = menus.GetComponentInChildren<FreeBreakBoxTimer>().ButtonPlayBreakBox;
                Assert.True(Game.RunUntil(() => button.enabled), "the free box stayed locked");
                var collect = button.gameObject;

                // No closes the popup, adds no box and shows no ad placement.
                AnswerTheAd(menus, collect, "No");
                Assert.True(Game.RunUntil(() => menus.GetComponentInChildren<ShowAdPopup>() == null), "No left the ad popup open");
                Assert.Equal(0, BreakBoxCurrency.GetAmount(BreakBoxCurrency.RarityTier.Rarity.COMMON));
                Assert.Empty(AndroidAdMediator.ShownPlacements);

                AnswerTheAd(menus, collect, "Yes");
                Assert.True(Game.RunUntil(() => BreakBoxCurrency.GetAmount(BreakBoxCurrency.RarityTier.Rarity.COMMON) == 1), "no box after the ad");
                // A second tap on the same day opens no ad popup and adds nothing.
                Click(collect);
                Game.RunUntil(() => false, 60);
                Assert.Null(menus.GetComponentInChildren<ShowAdPopup>());
                Assert.Equal(1, BreakBoxCurrency.GetAmount(BreakBoxCurrency.RarityTier.Rarity.COMMON));

                // One day in minutes; once the time syncs again, a Yes adds a second box.
                GlobalTimer.DebugTimeOffset = 24 * 60;
                Assert.True(Game.RunUntil(() => WCGameServer.Instance.IsTimeStateOk, 1800), "the server time never synced again");
                AnswerTheAd(menus, collect, "Yes");
                Assert.True(Game.RunUntil(() => BreakBoxCurrency.GetAmount(BreakBoxCurrency.RarityTier.Rarity.COMMON) == 2), "no box the next day");
            }
        }

        /// <summary>
        /// Opening boxes straight from the rewards config: a common box pays coins, an uncommon one
        /// a power boost plus one random reward, and rare boxes hand out the Driller extra ball
        /// once. The buff bar and the squad tray then list what was granted, and the power boosts
        /// expire while the extra ball stays.
        /// </summary>
        [Fact]
        public void BoxRewardsGrantCoinsATimedPowerUpAndAUniqueExtraBallListedInTheTray()
        {
            using (var game = Game.Boot())
            {
                var menus = ToMenus();
                var config = DataManager.Instance.LoadObjectSYNC<BreakBoxRewardsConfig>(Id("break-box-rewards"));
                // Generates a box's rewards, grants each one to the player and returns how many
                // there were.
                int Open(BreakBoxCurrency.RarityTier.Rarity rarity)
                {
                    var rewards = config.GenerateRewardsForBox(rarity, true);
                    foreach (var reward in rewards) reward.RewardToPlayer();
                    return rewards.Count;
                }

                // A common box gives 50 coins here (200 to 250).
                Open(BreakBoxCurrency.RarityTier.Rarity.COMMON);
                Assert.Equal(250, Coins.GetCoins());
                Assert.Equal(2, Open(BreakBoxCurrency.RarityTier.Rarity.UNCOMMON)); // its power boost and one random reward
                Assert.Equal(1, PlayerInventory.Instance.GetItemAmount(Id("power-up-power")));
                // Two rare boxes together grant the Driller extra ball only once; after that, a
                // rare box generates no rewards at all.
                Open(BreakBoxCurrency.RarityTier.Rarity.RARE);
                Open(BreakBoxCurrency.RarityTier.Rarity.RARE);
                Assert.Equal(1, PlayerInventory.Instance.GetItemAmount(Id("extra-ball-driller")));
                Assert.Empty(config.GenerateRewardsForBox(BreakBoxCurrency.RarityTier.Rarity.RARE, true));

                var buffs = menus.GetComponentInChildren<BuffBarMenu>();
                var squad = menus.GetComponentInChildren<ExtraSquadMenu>();
                // The bar and the tray are refreshed by hand and given two frames to lay out their
                // entries.
                buffs.Refresh();
                squad.Refresh();
                Game.RunUntil(() => false, 2);
                Assert.Single(buffs.listSpawnPoint.GetComponentsInChildren<TimedPowerupEntry>());
                Assert.True(squad.nextSquad.gameObject.activeSelf);
                // The tray shows the second crew member's icon as the next squad member.
                Assert.Equal(Host.GameContent.Crew[1].icon, squad.nextSquad.icon.sprite);

                // One more boost and a wind boost: the bar groups the two power boosts behind one entry, and its button opens the list.
                PlayerInventory.Instance.AddItem((GameObject)DataManager.Instance.LoadObjectSYNC(Id("power-up-power")), 1);
                PlayerInventory.Instance.AddItem((GameObject)DataManager.Instance.LoadObjectSYNC(Id("power-up-wind")), 1);
                buffs.Refresh();
                Game.RunUntil(() => false, 2);
                // Three entries in all: the two power boosts sit inside one aggregate entry, and
                // the wind boost stands alone.
                var group = Assert.Single(buffs.listSpawnPoint.GetComponentsInChildren<TimedPowerupAggregateEntry>());
                Assert.Equal(2, group.GetComponentsInChildren<TimedPowerupEntry>().Length);
                Assert.Equal(3, buffs.listSpawnPoint.GetComponentsInChildren<TimedPowerupEntry>().Length);
                // The Buffs button expands the list.
                Click(Find(buffs.gameObject, "Buffs"));
                Assert.False(buffs.collapsed);

                // The power boosts expire on their own over frames; the wind boost and the extra
                // ball stay.
                Assert.True(Game.RunUntil(() => PlayerInventory.Instance.FindItem(Id("power-up-power")) == null, 1200), "the power-up never expired");
                buffs.Refresh();
                Game.RunUntil(() => false, 2);
                Assert.Single(buffs.listSpawnPoint.GetComponentsInChildren<TimedPowerupEntry>()); // the wind boost lasts
                Assert.Equal(1, PlayerInventory.Instance.GetItemAmount(Id("extra-ball-driller")));
            }
        }

        /// <summary>
        /// Break boxes start locked out, with the reveal invisible. Owning the starter pack fades
        /// the reveal in but keeps the lock; only tapping the reveal lifts it, opens the intro
        /// popup, hides the reveal and clears the free box's lock cover. Two characters then become
        /// available in the big break box data.
        /// </summary>
        [Fact]
        public void BreakBoxesStayLockedUntilTheUnlockConditionHoldsAndTheRevealIsPressed()
        {
            using (var game = Game.Boot())
            {
                var menus = ToMenus();
                var reveal = menus.GetComponentInChildren<BreakBoxRevealer>();
                var free = menus.GetComponentInChildren<FreeBreakBoxTimer>();
                // A few frames let the menus apply the starting lock state before it is checked.
                Game.RunUntil(() => false, 5);
                Assert.True(BreakBoxLockOutChecker.IsLockedOut());
                Assert.True(free.LockOutGO.activeSelf);
                Assert.Equal(0f, reveal.GetComponent<CanvasGroup>().alpha);

                PlayerInventory.Instance.AddItem((GameObject)DataManager.Instance.LoadObjectSYNC(Id("starter-pack")), 1);
                Assert.True(Game.RunUntil(() => reveal.GetComponent<CanvasGroup>().alpha == 1f), "the reveal never showed");
                Assert.True(BreakBoxLockOutChecker.IsLockedOut());

                Click(reveal.gameObject);
                Assert.False(BreakBoxLockOutChecker.IsLockedOut());
                Assert.True(Game.RunUntil(() => menus.GetComponentInChildren<OffLinePopup>() != null), "the break-box intro never opened");
                Assert.False(reveal.gameObject.activeSelf);
                Assert.True(Game.RunUntil(() => !free.LockOutGO.activeSelf));
                Assert.Equal(2, PlayerInventory.Instance.FindItemDataByType<BigBreakBoxData>().AvailableCharacters);
            }
        }

        // ---- helpers ----

        static string SavedInventory()
        {
            // Collects the inventory text that SaveInventory writes into a StringBuilder.
            var json = new StringBuilder();
            PlayerInventory.Instance.SaveInventory(json);
            return json.ToString();
        }

        /// <summary>
        /// Returns the first StorePanel under the menus, or null while no store page is open.
        /// </summary>
        static StorePanel Panel(MenuManager menus) => menus.GetComponentInChildren<StorePanel>();

        /// The collect button asks to watch an ad; Yes shows it (the ad stand-in shows then dismisses it), No declines.
        static void AnswerTheAd(MenuManager menus, GameObject collect, string answer)
        {
            // The popup opens over later frames, so it is awaited before its Yes or No child is
            // tapped by name.
            Click(collect);
            ShowAdPopup ad = null;
            Assert.True(Game.RunUntil(() => (ad = menus.GetComponentInChildren<ShowAdPopup>()) != null), "the ad popup never opened");
            Click(Find(ad.gameObject, answer));
        }

    }
}
