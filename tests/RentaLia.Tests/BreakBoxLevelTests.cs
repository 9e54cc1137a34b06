/*
 * Drives the booted game from the menus into break-box levels and checks the boxes placed, the
 * rewards paid, refill prices, boards kept between visits and the weekly change of level. Each
 * test boots with Game.Boot and reaches the menus through ToMenus, one of the Game helpers
 * imported with using static (as are Click, Find, Id and InMenus). Enter then clicks a button and
 * steps frames until Manager.onLevelStart fires. Shots go through the sling's drag area, scoring
 * goes through trigger contacts with the level's score area, and Shown waits for popups. For the
 * big box, BigBox has to run before its play button is pressed.
 */
using System.Linq;
using DestructibleStructure;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static RentaLia.Tests.Game;

namespace RentaLia.Tests
{
    /// <summary>The box-opening level and the weekly big break box, entered from the menus.</summary>
    public class BreakBoxLevelTests
    {
        /// <summary>
        /// Screen point where every sling pull starts; Shoot drags from here to 300 pixels lower.
        /// </summary>
        static readonly Vector2 Press = new Vector2(540f, 600f);

        [Fact]
        public void OwnedBoxesArePlacedInTheChosenLevelAndBrokenForRewardCardsThenTheMenusComeBack()
        {
            using (Game.Boot())
            {
                var menus = ToMenus();
                BreakBoxCurrency.AddAmount(2, BreakBoxCurrency.RarityTier.Rarity.COMMON);
                BreakBoxCurrency.AddAmount(1, BreakBoxCurrency.RarityTier.Rarity.RARE);
                int coins = Coins.GetCoins();

                // Three boxes: the chapter's last level (four placeholders); the spare one goes.
                var m = Enter(() => Click(Find(menus.gameObject, "Break Boxes")));
                // The level's display name shows which break-box level the menus picked for three
                // boxes.
                Assert.Equal("Break Box 2", m.levelData.levelDataObject.DisplayName);
                Assert.IsType<GameLevelModeBreakBox>(m.gameMode);
                // One frame passes before the reward boxes are counted.
                Engine.Run(1);
                var boxes = Object.FindObjectsOfType<GameLevelBreakBoxReward>();
                Assert.Equal(3, boxes.Length);
                Assert.Equal(0, BreakBoxCurrency.GetTotalBreakBoxes());
                var goal = m.hud.goal.GetComponentInChildren<BreakBoxChestGoal>();
                // The goal label reads found/total and starts at 0 of the 3 boxes placed.
                Assert.Equal("0/3", goal.amountLabel.text);

                Assert.True(Game.RunUntil(m.isShootingAllowed, 120));
                Assert.True(Shoot());
                var ball = Object.FindObjectOfType<PlayerBall>().GetComponent<Collider>();
                // The same ball collides with each box at that box's position, at speed 10 along
                // forward, so all three break in one pass and the label goes from 0/3 to 3/3.
                foreach (var box in boxes) Physics.DispatchCollision(ball, box.GetComponent<Collider>(), box.transform.position, Vector3.forward * 10f);
                Assert.Equal("3/3", goal.amountLabel.text);
                // The boxes pay 2 × 50 = 100 coins over the count taken before entering, and one
                // driller extra ball.
                Assert.Equal(coins + 2 * 50, Coins.GetCoins());
                Assert.Equal(1, PlayerInventory.Instance.GetItemAmount(Id("extra-ball-driller")));
                Assert.True(m.gameMode.GetGameGoalProgress().playerWon);

                // Three reward cards, one for each box broken; after Collect the menus must come
                // back.
                CollectCards(3);
                InMenus();
            }
        }

        [Fact]
        public void TheBigBoxIsPlayedWithItsCrewKeepsItsBoardWhenRefusedARefillAndItsGoalGrantsEpicRewards()
        {
            using (Game.Boot())
            {
                var menus = ToMenus();
                // BigBox waits for the week's level and unlocks the feature, giving the two crew
                // for today.
                var data = BigBox();
                var play = menus.GetComponentInChildren<BigBreakBoxTimer>().ButtonPlayBreakBox.gameObject;

                var m = Enter(() => Click(play));
                // The level started is the week's level held by the big-box data.
                Assert.Equal(data.CurrentBreakBoxLevel.ID, m.levelData.levelDataObjectRef.ID);
                Assert.Equal(2, m.hud.crewSelect.RemainingCrew());
                // Scoring three blocks moves the box's shared progress to 0.25.
                foreach (var block in Object.FindObjectsOfType<DestructibleTowerBlock>().Take(3)) DropInScoreArea(m, block);
                Assert.Equal(0.25f, data.CurrentProgress);
                // Spending both crew brings up the fail popup. No characters are left and the
                // first refill costs 50.
                ShootAll(m);
                var fail = Shown<BigBreakBoxFailPopup>();
                Assert.Equal(0, data.TotalAvailableCharacters);
                Assert.Equal("50", fail.TextObjForPrice.text);
                // Refusing the refill returns to the menus with the progress (0.25) kept rather
                // than reset.
                Click(Find(fail.gameObject, "No"));
                menus = InMenus();
                Assert.Equal(0.25f, data.CurrentProgress);

                // Out of crew, the menus offer the refill: the free item goes first and the board comes back as left.
                PlayerInventory.Instance.AddItem(DataManager.Instance.LoadObjectSYNC(Id("free-big-box-refill"), false) as GameObject, 1);
                // Diamonds are noted before the refill so the test can show that the free item is
                // used instead of paying.
                int diamonds = Diamonds.GetDiamonds();
                Click(menus.GetComponentInChildren<BigBreakBoxTimer>().ButtonPlayBreakBox.gameObject);
                var more = Shown<BigBreakBoxGetMoreShotsPopup>();
                Assert.True(more.freeTextObj.activeSelf);
                // Get spends the free item (its amount goes to 0), costs no diamonds and gives two
                // crew again. The goal value of 3 and the board come back as they were left.
                m = Enter(() => Click(Find(more.gameObject, "Get")));
                Assert.Equal(0, PlayerInventory.Instance.GetItemAmount(Id("free-big-box-refill")));
                Assert.Equal(diamonds, Diamonds.GetDiamonds());
                Assert.Equal(2, m.hud.crewSelect.RemainingCrew());
                Assert.Equal(3, m.gameMode.GetGameGoalProgress().goalValue);
                var left = Object.FindObjectsOfType<DestructibleTowerBlock>();
                // Nine tower blocks are left on the restored board.
                Assert.Equal(9, left.Length);

                foreach (var block in left.Take(4)) DropInScoreArea(m, block);
                // Four more blocks complete the box. Completing it pays 10 diamonds and one reward
                // card.
                Assert.True(data.IsCompleted);
                Assert.Equal(diamonds + 10, Diamonds.GetDiamonds());
                CollectCards(1);
                var timer = InMenus().GetComponentInChildren<BigBreakBoxTimer>();
                // A frame after the menus return, the play button of the finished box is disabled.
                Engine.Run(1);
                Assert.False(timer.ButtonPlayBreakBox.enabled);
            }
        }

        [Fact]
        public void ARefillCostsFiftyDiamondsPlusTenForEachEarlierOneAndBringsTwoMoreCrew()
        {
            using (Game.Boot())
            {
                var menus = ToMenus();
                var data = BigBox();
                Diamonds.AdjustDiamonds(100);
                var m = Enter(() => Click(menus.GetComponentInChildren<BigBreakBoxTimer>().ButtonPlayBreakBox.gameObject));
                // First refill 50, second 60: 50 plus 10 for the one refill before it. Each
                // accepted refill brings the crew back to two and sets the extra characters to 2.
                foreach (var price in new[] { "50", "60" })
                {
                    ShootAll(m);
                    var fail = Shown<BigBreakBoxFailPopup>();
                    Assert.Equal(price, fail.TextObjForPrice.text);
                    Click(Find(fail.gameObject, "Yes"));
                    Assert.True(Game.RunUntil(() => m.hud.crewSelect.RemainingCrew() == 2, 60), "no more crew");
                    Assert.Equal(2, data.AvailableExtraCharacters);
                }
                Assert.Equal(120 - 50 - 60, Diamonds.GetDiamonds());
                // After two paid refills the level is still running.
                Assert.False(m.gameMode.GetGameGoalProgress().GameOver);

                // Too few diamonds for the third: the popup turns into Buy Diamonds, which goes to the store's diamonds.
                ShootAll(m);
                Click(Find(Shown<BigBreakBoxFailPopup>().gameObject, "Yes"));
                var buy = Shown<BuyDiamonds>();
                Assert.True(buy.storeLabel.gameObject.activeSelf);
                Click(Find(buy.gameObject, "Buy"));
                // The store can take up to 1200 frames to open, the longest wait in this file.
                Assert.True(Game.RunUntil(() => Object.FindObjectOfType<StoreMenu>() != null, 1200), "the store never opened");
            }
        }

        [Fact]
        public void ABigBoxLeftMidPlayComesBackWithItsTowersLooseBlocksGoalProgressAndBallsLeft()
        {
            using (Game.Boot())
            {
                var menus = ToMenus();
                BigBox();
                var m = Enter(() => Click(menus.GetComponentInChildren<BigBreakBoxTimer>().ButtonPlayBreakBox.gameObject));
                var tower = Object.FindObjectOfType<DestructibleTower>();
                Assert.True(Game.RunUntil(m.isShootingAllowed, 120));
                Assert.True(Shoot());
                var ball = Object.FindObjectOfType<PlayerBall>();
                var hit = tower.blockList[0];
                // The block's velocity relative to the ball is the ball's velocity reversed, a
                // head-on hit on the tower's first block.
                Physics.DispatchCollision(ball.GetComponent<Collider>(), hit.boxColl, hit.transform.position, -ball.GetComponent<Rigidbody>().velocity);
                Engine.Run(2);
                foreach (var block in Object.FindObjectsOfType<DestructibleTowerBlock>().Take(3)) DropInScoreArea(m, block);
                Engine.Run(2);
                // Block and loose-block counts are taken after the hit and the three scored blocks
                // have settled, to compare after the return.
                int blocks = Object.FindObjectsOfType<DestructibleTowerBlock>().Length, loose = Object.FindObjectsOfType<LooseBlock>().Length;
                Assert.Equal(3, m.gameMode.GetGameGoalProgress().goalValue);
                Assert.True(loose > 0, "the hit loosened no block");

                Click(Find(m.hud.gameObject, "Pause"));
                Pause pause = null;
                // The pause screen counts only once it exists and UI input can reach it.
                Assert.True(Game.RunUntil(() => (pause = Object.FindObjectOfType<Pause>()) != null && UIInput.Reachable(pause.gameObject)), "no pause screen");
                Click(Find(pause.gameObject, "Quit"));
                menus = InMenus();

                // Re-entering restores the same tower blocks, loose blocks and goal value of 3.
                // One crew member is left, since one was shot before leaving.
                m = Enter(() => Click(menus.GetComponentInChildren<BigBreakBoxTimer>().ButtonPlayBreakBox.gameObject));
                Assert.Equal(blocks, Object.FindObjectsOfType<DestructibleTowerBlock>().Length);
                Assert.Equal(loose, Object.FindObjectsOfType<LooseBlock>().Length);
                Assert.Equal(3, m.gameMode.GetGameGoalProgress().goalValue);
                Assert.Equal(1, m.hud.crewSelect.RemainingCrew());
            }
        }

        [Fact]
        public void TwoNewCrewJoinEachDayAndANewWeekMovesToTheNextBigBoxLevelAfresh()
        {
            using (Game.Boot())
            {
                var menus = ToMenus();
                var data = BigBox();
                data.AvailableCharacters = 0; // today's two spent
                // Two hours (and half a minute) before the next two: the timer counts down, nothing to collect yet.
                var timer = menus.GetComponentInChildren<BigBreakBoxTimer>();
                // The last daily grant is set 21:59:30 before server time. Taking the existing
                // comment's two hours and a half minute, the next grant is 24:00:00 − 21:59:30 =
                // 2:00:30 away, so the timer label starts with 02:00:.
                data.NewDailyCharacterLastTime = WCGameServer.Instance.CurentEstimatedServerTime - new System.TimeSpan(21, 59, 30);
                Engine.Run(1);
                Assert.False(timer.LabelCollectNow.gameObject.activeSelf);
                Assert.StartsWith("02:00:", timer.LabelTimer.text);
                // The debug offset is moved on by 24 × 60; the week steps below add seven times as
                // much. Entering waits for server time to be in sync again.
                GlobalTimer.DebugTimeOffset = 24 * 60;
                Assert.True(Game.RunUntil(() => WCGameServer.Instance.IsTimeStateOk, 1800), "the server time never synced again");
                var m = Enter(() => Click(menus.GetComponentInChildren<BigBreakBoxTimer>().ButtonPlayBreakBox.gameObject));
                Assert.Equal(2, m.hud.crewSelect.RemainingCrew());
                // The week's level ID is kept to check the move to the next level and the loop
                // back.
                string week = data.CurrentBreakBoxLevel.ID;
                DropInScoreArea(m, Object.FindObjectOfType<DestructibleTowerBlock>());
                // Quitting with one block scored must leave a saved state for this level and
                // progress above zero.
                m.QuitGame(true);
                InMenus();
                Assert.True(LevelSerializer.SavedLevelStates.Instance.HasSaveForLevelID(week));
                Assert.True(data.CurrentProgress > 0f);

                // Each new week moves on to the next level, looping, and starts it afresh.
                GlobalTimer.DebugTimeOffset += 7 * 24 * 60;
                // After one week step the level differs and progress is back at 0.
                Assert.True(Game.RunUntil(() => data.CurrentBreakBoxLevel.ID != week, 1800), "the week never moved on");
                Assert.Equal(0f, data.CurrentProgress);
                GlobalTimer.DebugTimeOffset += 7 * 24 * 60;
                // After a second week step the first level comes back, and its old saved state is
                // gone.
                Assert.True(Game.RunUntil(() => data.CurrentBreakBoxLevel.ID == week, 1800), "the levels never looped");
                Assert.False(LevelSerializer.SavedLevelStates.Instance.HasSaveForLevelID(week));
            }
        }

        // ---- helpers ----

        /// The big box unlocked as the reveal does (two crew for today), once the week's level is set from server time.
        static BigBreakBoxData BigBox()
        {
            // The big-box data is an item in the player's inventory, found by its type.
            var data = PlayerInventory.Instance.FindItemDataByType<BigBreakBoxData>();
            // Waits until server time is valid and the week's level is set; CurrentBreakBoxLevel
            // is tested as an object, non-null or live.
            Assert.True(Game.RunUntil(() => WCGameServer.Instance.IsTimeStateOk && data.CurrentBreakBoxLevel, 1800), "no week's level");
            Engine.Run(1);
            // The break-box lock-out is lifted before the big box's own FeatureUnlocked runs, with
            // a frame stepped before and after.
            BreakBoxLockOutChecker.SetUserHasUnlockedBreakBoxes();
            data.FeatureUnlocked();
            Engine.Run(1);
            return data;
        }

        /// Runs the action and steps frames until the level it loads has started.
        static Manager Enter(System.Action action)
        {
            // The handler is added before the action runs, so a level that starts during the click
            // itself is still seen.
            bool started = false;
            System.Action onStart = () => started = true;
            Manager.onLevelStart += onStart;
            try
            {
                action();
                Assert.True(Game.RunUntil(() => started, 1200), "the level never started");
            }
            finally { Manager.onLevelStart -= onStart; }
            // Gives the manager of the level that just started.
            return Manager.Instance;
        }

        /// The popup content once its popup is open and it has started.
        static T Shown<T>() where T : PopupContent
        {
            T content = null;
            // The content has to exist and be reachable by UI input. One more frame passes before
            // it is returned so its fields are filled.
            Assert.True(Game.RunUntil(() => (content = Object.FindObjectOfType<T>()) != null && UIInput.Reachable(content.gameObject), 600), "no " + typeof(T).Name);
            Engine.Run(1);
            return content;
        }

        static bool Shoot() => UIInput.Drag(Object.FindObjectOfType<SlingDragArea>().gameObject, Press, Press - new Vector2(0f, 300f));

        static void ShootAll(Manager m)
        {
            // Shoots until no crew is left, waiting each time until the level allows shooting.
            while (m.hud.crewSelect.RemainingCrew() > 0)
            {
                Assert.True(Game.RunUntil(m.isShootingAllowed, 120));
                Assert.True(Shoot());
            }
            // Once the last shot is fired, every ball's Rigidbody is put to sleep.
            foreach (var ball in Object.FindObjectsOfType<PlayerBall>()) ball.GetComponent<Rigidbody>().Sleep();
        }

        /// <summary>
        /// Sends a trigger contact between the score area's collider and the thing's collider, as
        /// if the thing had fallen in.
        /// </summary>
        static void DropInScoreArea(Manager m, Component thing) =>
            Physics.DispatchTrigger(m.scoreArea.GetComponent<Collider>(), thing.GetComponent<Collider>());

        /// The reward cards come up over the HUD: each flips when pressed, then Collect ends the level.
        static void CollectCards(int count)
        {
            UIBreakBoxRewards cards = null;
            // The cards can take up to 2400 frames to come up after the level ends.
            Assert.True(Game.RunUntil(() => (cards = Object.FindObjectOfType<UIBreakBoxRewards>()) != null, 2400), "no reward cards");
            Engine.Run(2);
            var faces = cards.GetComponentsInChildren<UIBreakBoxRewardCard>();
            Assert.Equal(count, faces.Length);
            // Collect stays hidden until the cards are flipped.
            Assert.False(cards.ButtonCollect.activeSelf);
            foreach (var card in faces) Click(card.gameObject);
            // Thirty frames let the flips finish before each card's image and its sprite are
            // checked.
            Engine.Run(30);
            Assert.All(faces, f => Assert.True(f.transform.Find("CardImage").gameObject.activeSelf));
            Assert.All(faces, f => Assert.NotNull(f.transform.Find("CardImage").GetComponent<UnityEngine.UI.Image>().sprite)); // its rarity's frame
            Click(cards.ButtonCollect);
        }
    }
}
