/*
 * Plays chapter 1's levels to their ending screens and checks what each ending pays, spends,
 * unlocks and saves. Each test boots the game with `Game.Boot`, starts a level by number with
 * `Game.Play`, and drives it with simulated drags, clicks, key presses and hand-dispatched physics
 * events. `Throw`, `Win`, `Screen<T>` and `Click` are chained in that order: shoot, push the goal
 * past its target, wait for the HUD popup holding a given screen, then press that screen's
 * buttons. The tests share global game state (`Manager.Instance`, `PlayerInventory.Instance`,
 * `Time.timeScale`, coins, energy and diamonds), so expected values are taken relative to amounts
 * read just before the action.
 */
using System.Linq;
using DestructibleStructure;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace RentaLia.Tests
{
    /// <summary>
    /// The end of a level: chapter 1's levels as the host builds them, played to their end through the HUD's
    /// screens, whose animations' events the content declares.
    /// </summary>
    public class LevelEndTests
    {
        /// <summary>
        /// Screen point where every aim drag starts; `Throw` releases it 300 units straight below.
        /// </summary>
        static readonly Vector2 Press = new Vector2(540f, 600f);

        /// <summary>
        /// Waits, within a bound of 300, until the manager allows shooting and no HUD popup is
        /// open, then drags the sling area downward. It returns the last `PlayerBall` found, which
        /// the callers use as the ball just launched. A failed wait or a drag that is not delivered
        /// fails the test rather than returning.
        /// </summary>
        static PlayerBall Throw(Manager m)
        {
            Assert.True(Game.RunUntil(() => m.isShootingAllowed() && m.hud.popupObj == null, 300));
            Assert.True(UIInput.Drag(Object.FindObjectOfType<SlingDragArea>().gameObject, Press, Press - new Vector2(0f, 300f)));
            return Object.FindObjectsOfType<PlayerBall>().Last();
        }

        /// Knocks 7 of level 1-4's 12 blocks into the score area: past its 50% goal.
        static void Win(Manager m)
        {
            // The trigger is dispatched straight between the score area and each block's collider,
            // so the blocks count as scored without being moved there or any physics step running.
            foreach (var block in Object.FindObjectsOfType<DestructibleTowerBlock>().Take(7))
                Physics.DispatchTrigger(m.scoreArea.GetComponent<Collider>(), block.GetComponent<Collider>());
        }

        /// <summary>
        /// Waits until the HUD's open popup contains a `T` somewhere below it. The failure message
        /// names whichever popup was open, or "none", which shows what came up instead. The
        /// component is looked up again on return, so it belongs to the popup open at that moment.
        /// </summary>
        static T Screen<T>(Manager m) where T : Component
        {
            Assert.True(Game.RunUntil(() => m.hud.popupObj != null && m.hud.popupObj.GetComponentInChildren<T>() != null, 300), typeof(T).Name + " never opened: " + (m.hud.popupObj == null ? "none" : m.hud.popupObj.name));
            return m.hud.popupObj.GetComponentInChildren<T>();
        }

        /// Taps a squish button and waits out its press animation, after which it invokes onClick.
        static void Click(Component parent, string path)
        {
            var go = parent.transform.Find(path).gameObject;
            Assert.True(UIInput.Click(go), path);
            // The `TouchScreen` above the button holds a "Button" code while a press is under way;
            // its clearing is the sign that the press has finished.
            var screen = go.GetComponentInParent<TouchScreen>();
            Assert.True(Game.RunUntil(() => !screen.touchScreenCodes.Contains("Button"), 3000), path + " never finished its press");
        }

        /// <summary>
        /// Level numbers are 1-based, so `Owned(4)` looks up `GameContent.Levels[3]`. The
        /// null-conditional yields null when the inventory lacks the level, which is how the tests
        /// tell locked levels from unlocked ones.
        /// </summary>
        static LevelDataObject Owned(int levelNumber) =>
            PlayerInventory.Instance.FindItem(GameContent.Levels[levelNumber - 1].gameObject)?.ItemType.GetComponent<LevelDataObject>();

        /// <summary>
        /// Covers the three pause exits in turn: resume, restart and quit.
        /// </summary>
        [Fact]
        public void PauseStopsTimeAndResumeRestartAndQuitDoWhatTheySay()
        {
            using (Game.Boot())
            {
                var m = Game.Play(4);
                Click(m.hud, "Pause");
                var pause = Screen<Pause>(m);
                // One step after the screen appears, the pause is expected to have frozen time and
                // blocked shooting.
                Engine.Step();
                Assert.Equal(0f, Time.timeScale);
                Assert.False(m.isShootingAllowed());

                Click(pause, "Buttons/Resume");
                Assert.True(Game.RunUntil(() => m.hud.popupObj == null, 300), "the pause never closed");
                Assert.Equal(1f, Time.timeScale);
                // A throw after resuming shows shooting works again.
                Throw(m);

                // Escape is held for a single step and then released, opening the pause from the
                // keyboard instead of the HUD button.
                Engine.SetKey(KeyCode.Escape, true);
                Engine.Step();
                Engine.SetKey(KeyCode.Escape, false);
                pause = Screen<Pause>(m);
                Engine.Step();
                int energy = Energy.GetEnergy();
                Click(pause, "Buttons/ReplayLayout/Replay");
                // A replay loads a new `Manager`, so the wait is for an instance that differs from
                // the old one and has finished warming up.
                Assert.True(Game.RunUntil(() => Manager.Instance != null && Manager.Instance != m && !Manager.Instance.IsWarmingUp, 3000));
                m = Manager.Instance;
                // A replay costs 10 energy.
                Assert.Equal(energy - 10, Energy.GetEnergy());
                Assert.Equal(1f, Time.timeScale);
                // The crew spent before the replay is back: the reloaded level starts with all 3.
                Assert.Equal(3, m.hud.crewSelect.RemainingCrew());

                Click(m.hud, "Pause");
                pause = Screen<Pause>(m);
                Engine.Step();
                Click(pause, "Buttons/Quit");
                Assert.True(Game.RunUntil(() => Object.FindObjectOfType<LevelSelect>() != null, 3000));
                Assert.Equal(1f, Time.timeScale);
                Assert.Null(Object.FindObjectOfType<Manager>());
                // The chapter index is 0-based, so adding 1 checks that Level Select reopened on
                // chapter 1.
                Assert.Equal(1, Chapter.CurrentChapter.GetChapterIndex() + 1);
            }
        }

        [Fact]
        public void VictoryRecordsScoreAndStarsPaysCoinsEnergyAndChapterGoldAndSaves()
        {
            using (Game.Boot())
            {
                var m = Game.Play(4);
                int coins = Coins.GetCoins(), energy = Energy.GetEnergy();
                // The twelfth block is made gold before the throw so the hit below lands on a gold
                // block.
                var gold = Object.FindObjectOfType<DestructibleTower>().blockList[11];
                gold.blockMat.AddSpecialBlock(new GoldBlockConfig());
                var ball = Throw(m);
                // The collision is dispatched by hand, so the gold block is hit without the ball
                // having to fly to it.
                Physics.DispatchCollision(ball.GetComponent<Collider>(), gold.boxColl, gold.transform.position, -ball.GetComponent<Rigidbody>().velocity);
                // Two frames let the hit be processed before the win ends the level.
                Engine.Run(2);
                Win(m);
                // Progress is read as soon as the goal is met, before the victory screen opens.
                var progress = m.gameMode.GetGameGoalProgress();
                var victory = Screen<Victory>(m);

                var level = Owned(4);
                Assert.Equal(3, progress.starsAchieved);
                Assert.Equal(progress.GetTotalScore(), level.highScore);
                Assert.Equal(progress.starsAchieved, level.starsEarned);
                int blocks = m.gameMode.GetBlocksDestroyed();
                // Chapter gold adds 10, 20 and 30 for the first, second and third star, so three
                // stars pay 60.
                int chapterGold = new[] { 10, 20, 30 }.Take(progress.starsAchieved).Sum();
                // Coins are a flat 50 plus 5 per destroyed block plus the chapter gold. With 7
                // blocks destroyed and three stars that would be 50 + 35 + 60 = 145.
                Assert.Equal(coins + 50 + 5 * blocks + chapterGold, Coins.GetCoins());
                // The energy bonus is indexed by stars: none gives 0, one gives 2, two give 6,
                // three give 15.
                Assert.Equal(energy + new[] { 0, 2, 6, 15 }[progress.starsAchieved], Energy.GetEnergy());

                // Saved: the next launch reads the same.
                var saved = Newtonsoft.Json.Linq.JObject.Parse(SecPlayerPrefs.SecurePlayerPrefs.GetString("PlayerInventory", "{}"));
                // The level's entry is matched by its `ID`, and its first component's data holds
                // the saved high score.
                var savedLevel = saved["items"].First(i => (string)i["ID"] == "level-1-4");
                Assert.Equal(level.highScore, (long)savedLevel["components"][0]["data"]["highScore"]);
            }
        }

        /// Shoots every crew member left and lets the bodies settle until the out-of-shots popup opens.
        static RefillEnergy OutOfShots(Manager m)
        {
            while (m.hud.crewSelect.RemainingCrew() > 0) Throw(m);
            // Sleeping every ball's `Rigidbody` puts them at rest at once, without waiting for
            // them to stop.
            foreach (var ball in Object.FindObjectsOfType<PlayerBall>()) ball.GetComponent<Rigidbody>().Sleep();
            var more = Screen<RefillEnergy>(m);
            // Returns only once the enclosing `Popup` reports `Active`, not merely once the
            // content exists.
            Assert.True(Game.RunUntil(() => more.GetComponentInParent<Popup>().Active, 300));
            return more;
        }

        /// <summary>
        /// The out-of-shots popup is opened four times in a row, each time taking a different way
        /// out: diamonds, free item, ad and "No".
        /// </summary>
        [Fact]
        public void OutOfShotsOffersMoreForDiamondsAFreeItemOrAnAdAndNoLeadsToGameOver()
        {
            using (Game.Boot())
            {
                var m = Game.Play(4);
                int diamonds = Diamonds.GetDiamonds();
                Click(OutOfShots(m), "Buy");
                // With no free-shots item, "Buy" costs 5 diamonds and restores all 3 crew without
                // ending the level.
                Assert.Equal(diamonds - 5, Diamonds.GetDiamonds());
                Assert.Equal(3, m.hud.crewSelect.RemainingCrew());
                Assert.False(m.gameMode.GetGameGoalProgress().GameOver);

                // Once a free-shots item is owned, "Buy" spends that item instead: diamonds stay
                // where the first purchase left them, and the item count drops to 0.
                PlayerInventory.Instance.AddItem(DataManager.Instance.LoadObjectSYNC<PlayerInventoryItemType>(new UniqueIDRef { ID = "free-shots" }), 1);
                Click(OutOfShots(m), "Buy");
                Assert.Equal(diamonds - 5, Diamonds.GetDiamonds());
                Assert.Equal(0, PlayerInventory.Instance.GetItemAmount(new UniqueIDRef { ID = "free-shots" }));
                Assert.Equal(3, m.hud.crewSelect.RemainingCrew());

                var more = OutOfShots(m);
                // The ad's "Watch" button hangs under the `Popup`, not under the `RefillEnergy`
                // content, so it is found from the popup.
                Click(more.GetComponentInParent<Popup>(), "More Shots Ad(Clone)/Watch");
                // An ad grants only a single shot, and the crew member it gives is Boomer.
                Assert.True(Game.RunUntil(() => m.hud.crewSelect.RemainingCrew() == 1, 300), "the ad gave no shot");
                Assert.Equal("Boomer", m.hud.crewSelect.GetCurrentCrew().DisplayName);

                // Declining opens Game Over, whose Quit returns to Level Select.
                Click(OutOfShots(m), "No");
                var over = Screen<GameOver>(m);
                Click(over, "Buttons/Quit");
                Assert.True(Game.RunUntil(() => Object.FindObjectOfType<LevelSelect>() != null, 3000));
            }
        }

        /// <summary>
        /// Passing null accepts any manager that has loaded and finished warming up.
        /// </summary>
        static Manager NextManager(Manager old)
        {
            Assert.True(Game.RunUntil(() => Manager.Instance != null && Manager.Instance != old && !Manager.Instance.IsWarmingUp, 3000), "no level loaded");
            return Manager.Instance;
        }

        [Fact]
        public void ReplaySpendsTheEnergyAndReloadsNextAsksForEnergyWhenShortThenLoadsTheNextLevel()
        {
            using (Game.Boot())
            {
                Game.Options().HasSeenRate = true; // asked to rate on an earlier play of level 1-3
                var m = Game.Play(3);
                Game.DismissTutorial(m);
                Win(m);
                var victory = Screen<Victory>(m);
                int energy = Energy.GetEnergy();
                Click(victory, "Buttons/Replay");
                m = NextManager(m);
                Assert.Equal(energy - 10, Energy.GetEnergy());
                Assert.Equal("level-1-3", m.levelData.levelDataObject.GetComponent<UniqueID>().ID);

                Game.DismissTutorial(m);
                Win(m);
                victory = Screen<Victory>(m);
                // `AdjustEnergy` takes a change, so subtracting the current amount sets energy to
                // exactly 5.
                Energy.AdjustEnergy(5 - Energy.GetEnergy());
                Click(victory, "Buttons/Next");
                // With 5 energy, Next opens the refill offer inside the victory popup, and no
                // energy-use effect is spawned.
                Assert.NotNull(victory.GetComponentInChildren<RefillEnergy>());
                Assert.Null(Object.FindObjectOfType<EnergyUseEffect>());

                // With 15 energy, Next spends 10 and loads level 1-4, leaving 5.
                Energy.AdjustEnergy(10);
                Click(victory, "Buttons/Next");
                m = NextManager(m);
                Assert.Equal(5, Energy.GetEnergy());
                Assert.Equal("level-1-4", m.levelData.levelDataObject.GetComponent<UniqueID>().ID);
            }
        }

        [Fact]
        public void AWinOpensTheNextLevelAndEnoughStarsOpenTheNextChapter()
        {
            using (Game.Boot())
            {
                var m = Game.Play(1);
                Game.DismissTutorial(m);
                // Level 1-2 is not in the inventory until 1-1 is won.
                Assert.Null(Owned(2));
                Win(m);
                Screen<Victory>(m);
                Assert.NotNull(Owned(2));
                // The win also moves the options' current level on to 1-2.
                Assert.Equal("level-1-2", PlayerInventory.Instance.FindItemDataByType<GameOptions>().CurrentLevel);
                Assert.False(PlayerInventory.Instance.HasItem(DataManager.Instance.LoadObjectSYNC<Chapter>(new UniqueIDRef { ID = "chapter-2" }).gameObject));

                m.QuitGame(true);
                m = Game.Play(4);
                Win(m);
                Screen<Victory>(m);
                // After wins on 1-1 and 1-4, chapter 1 totals 6 stars. At that total, chapter 2
                // and its first level appear in the inventory.
                Assert.Equal(6, LevelDataObject.GetAllStars(true));
                var chapter2 = DataManager.Instance.LoadObjectSYNC<Chapter>(new UniqueIDRef { ID = "chapter-2" });
                Assert.True(PlayerInventory.Instance.HasItem(chapter2.gameObject));
                Assert.True(PlayerInventory.Instance.HasItem(DataManager.Instance.LoadObjectSYNC<LevelDataObject>(chapter2.levelRefs[0]).gameObject));
            }
        }

        [Fact]
        public void AWinLightsTheBronzeStarAsTheScoreRollsIn()
        {
            using (Game.Boot())
            {
                var m = Game.Play(4);
                Win(m);
                var victory = Screen<Victory>(m);
                // The victory animator's "Bronze Star" flag is expected to be set while the score
                // rolls in.
                Assert.True(Game.RunUntil(() => victory.GetComponent<Animator>().GetBool("Bronze Star"), 300), "the bronze star never lit");
            }
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void TheRewardedAdOrAnOwnedCoinDoublerDoublesTheLevelsCoinsOnce(bool ownsDoubler)
        {
            using (Game.Boot())
            {
                if (ownsDoubler) PlayerInventory.Instance.AddItem(DataManager.Instance.LoadObjectSYNC<PlayerInventoryItemType>(new UniqueIDRef { ID = "coin-doubler" }), 1);
                var m = Game.Play(4);
                int coins = Coins.GetCoins();
                Win(m);
                var victory = Screen<Victory>(m);
                // The coins the win paid, measured before any doubling.
                int earned = Coins.GetCoins() - coins;
                Assert.True(earned > 0);
                var anim = victory.GetComponent<Animator>();
                // Without a doubler the ad panel must be offered and watched. An owned doubler
                // doubles the coins with no ad.
                if (!ownsDoubler)
                {
                    Assert.True(Game.RunUntil(() => anim.GetBool("Ads Panel"), 3000), "no ad offered");
                    Click(victory, "Watch Ad/Button");
                }
                Assert.True(Game.RunUntil(() => anim.GetBool("Buttons"), 3000), "the buttons never came up");
                // Sixty more frames after the buttons show give a second doubling time to appear.
                // The total then proves the coins were doubled exactly once: if 145 were earned,
                // the total rises by 290.
                Engine.Run(60);
                Assert.Equal(coins + 2 * earned, Coins.GetCoins());
                // The double-coins ad placement is shown once when watched and never when a
                // doubler is owned.
                Assert.Equal(ownsDoubler ? 0 : 1, AndroidAdMediator.ShownPlacements.Count(p => p == AdSupport.DOUBLE_COINS_PLACEMENT));
            }
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void RatePromptAsksOnceOnItsLevelYesOpensTheStorePageNoAsksWhatWentWrong(bool yes)
        {
            using (Game.Boot())
            {
                var m = Game.Play(3);
                Game.DismissTutorial(m);
                var love = Screen<LoveGame>(m);
                // The prompt marks itself as seen as soon as it shows, which keeps it from asking
                // on later plays.
                Assert.True(PlayerInventory.Instance.FindItemDataByType<GameOptions>().HasSeenRate);
                Assert.True(Game.RunUntil(() => love.GetComponentInParent<Popup>().Active, 300));
                Click(love, yes ? "Yes" : "No");
                if (yes)
                {
                    var rate = Screen<RateGame>(m);
                    Assert.True(Game.RunUntil(() => rate.GetComponentInParent<Popup>().Active, 300));
                    Click(rate, "Rate");
                    Assert.StartsWith("market://details?id=", Engine.LastOpenedUrl);
                }
                else
                {
                    var what = Screen<Whatwhat>(m);
                    // No opens the `Whatwhat` screen instead, with no rate screen and no store
                    // URL.
                    Assert.Null(m.hud.popupObj.GetComponentInChildren<RateGame>());
                    Assert.False((Engine.LastOpenedUrl ?? "").StartsWith("market:"));
                }
                // Either way the flow ends with no popup open, or with `Whatwhat` still showing.
                Assert.True(Game.RunUntil(() => m.hud.popupObj == null || m.hud.popupObj.GetComponentInChildren<PopupContent>() is Whatwhat, 300));
            }
        }

        [Fact]
        public void LosingTheTutorialLevelWithoutAPowerUpgradeLeadsToAFreeFirstPowerUpgradeAndBack()
        {
            using (Game.Boot())
            {
                // Level 5 is played through without a power upgrade, and losing it opens the
                // upgrade tutorial offer.
                var m = Game.Play(5);
                while (m.hud.crewSelect.RemainingCrew() > 0) Throw(m);
                foreach (var ball in Object.FindObjectsOfType<PlayerBall>()) ball.GetComponent<Rigidbody>().Sleep();
                var go = Screen<GoToUpgradeTutorial>(m);
                Click(go, "Go");
                StatsPanel stats = null;
                Assert.True(Game.RunUntil(() => (stats = Object.FindObjectOfType<StatsPanel>()) != null && Object.FindObjectOfType<UpgradeTutorial>() != null, 3000), "no crew upgrades with the tutorial");
                var tutorial = Object.FindObjectOfType<UpgradeTutorial>();
                Assert.True(Game.RunUntil(() => tutorial.upgradeBrakerPopup.activeSelf, 3000), "the power stat was never pointed at");

                // Coins are set to zero so that a successful upgrade shows it was given for free.
                Coins.AdjustCoins(-Coins.GetCoins());
                Assert.True(UIInput.Click(stats.powerStat.gameObject));
                // The stat description is showing power once its title equals the power stat's
                // title in upper case.
                Assert.True(Game.RunUntil(() => stats.statDescription.titleLabel.text == stats.powerStat.GetTitle().ToUpper(), 300));
                Click(stats.statDescription, "Upgrade");
                // Bruiser's first power upgrade has been applied.
                Assert.Equal(1, PlayerThrowable.GetThrowable(new UniqueIDRef { ID = "crew-bruiser" }).powerUpgrades);
                Assert.True(Game.RunUntil(() => tutorial.returnToLevelPopup.activeSelf, 300));
                Click(tutorial.returnToLevelPopup.GetComponentInChildren<SquishButton>(), "");
                // Any loaded manager is accepted, since the old level is gone by now; the return
                // lands on level 1-5.
                m = NextManager(null);
                Assert.Equal("level-1-5", m.levelData.levelDataObject.GetComponent<UniqueID>().ID);
            }
        }
    }
}
