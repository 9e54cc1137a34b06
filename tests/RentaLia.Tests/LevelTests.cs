/*
 * Checks what happens inside a chapter 1 level: the start-up, aiming and cancelling, the
 * clean-slate and eviction goals, wind and its upgrades, music, queued tutorials, the gold level,
 * the camera's view mode and the metrics events. `Shoot` drags the sling area from `Press`, and
 * `ShootAll` repeats it until the crew runs out. `DropInScoreArea` scores an object by dispatching
 * a trigger. `Sent` pulls the JSON payload of a metrics event out of the lines captured by `Logs`.
 * The static import of `Game` lets `Find`, `Click`, `RunUntil` and `Id` be called without
 * qualification.
 */
using System.Collections.Generic;
using System.Linq;
using DestructibleStructure;
using Host;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using static RentaLia.Tests.Game;

namespace RentaLia.Tests
{
    /// <summary>
    /// The level controller: chapter 1's levels as the host builds them, started from Level Select.
    /// </summary>
    public class LevelTests
    {
        /// <summary>
        /// Screen point where aim drags begin; most shots release it 300 units lower.
        /// </summary>
        static readonly Vector2 Press = new Vector2(540f, 600f);

        /// A drag on the HUD's aim area from Press, released at to.
        static bool Shoot(Vector2 to) =>
            UIInput.Drag(Object.FindObjectOfType<SlingDragArea>().gameObject, Press, to);

        static PlayerBall[] Balls() => Object.FindObjectsOfType<PlayerBall>();

        /// Fires every crew member left (waiting for each reload), then lets the balls come to rest.
        static void ShootAll(Manager m)
        {
            // Each shot waits, within a bound of 120, for shooting to be allowed again, so the
            // loop ends only when no crew remains.
            while (m.hud.crewSelect.RemainingCrew() > 0)
            {
                Assert.True(Game.RunUntil(m.isShootingAllowed, 120));
                Assert.True(Shoot(Press - new Vector2(0f, 300f)));
            }
            // Sleeping every ball's `Rigidbody` puts them all at rest at once.
            foreach (var ball in Balls()) ball.GetComponent<Rigidbody>().Sleep();
        }

        /// The data of the one metrics event of that name the game logged as sent.
        static Newtonsoft.Json.Linq.JObject Sent(Logs log, string eventName) =>
            Newtonsoft.Json.Linq.JObject.Parse(Assert.Single(log.Lines, l => l.StartsWith("Send Metrics: " + eventName + " ")).Substring(("Send Metrics: " + eventName + " ").Length));

        /// <summary>
        /// Dispatches the score area's trigger with the object's collider, so the object counts as
        /// scored without being moved.
        /// </summary>
        static void DropInScoreArea(Manager m, Component thing) =>
            Physics.DispatchTrigger(m.scoreArea.GetComponent<Collider>(), thing.GetComponent<Collider>());

        [Fact]
        public void LevelStartSetsUpTowersCrewGoalAndRaisesOnLevelStartOnceSettled()
        {
            using (Game.Boot())
            {
                int started = 0;
                bool warmingAtStart = true;
                // Counts the raises and records whether the manager was still warming up at the
                // moment of the raise.
                System.Action onStart = () => { started++; warmingAtStart = Manager.Instance.IsWarmingUp; };
                // The handler is removed in `finally`, so a failed assert cannot leave it
                // subscribed to the static event.
                Manager.onLevelStart += onStart;
                try
                {
                    var m = Game.Play(4);
                    // Sixty further frames give a second or late raise time to show up in the
                    // count.
                    Engine.Run(60);
                    Assert.Equal(1, started);
                    Assert.False(warmingAtStart);
                    var tower = Object.FindObjectOfType<DestructibleTower>();
                    Assert.Equal(12, tower.blockListCount);
                    // The tower's `Rigidbody` is expected to be non-kinematic once the level has
                    // settled.
                    Assert.False(tower.GetComponent<Rigidbody>().isKinematic);
                    Assert.IsType<GameLevelModeCleanSlate>(m.gameMode);
                    // A clean-slate goal counts every block, so its total here is 12.
                    Assert.Equal(12, m.gameMode.GetGameGoalProgress().goalTotal);
                    Assert.Equal(new[] { "Bruiser", "Driller", "Boomer" }, m.hud.crewSelect.GetRemainingCrew().Select(c => c.DisplayName));
                    Assert.Equal("3", m.hud.crewSelect.remainingLabel.text);
                    Assert.NotNull(m.hud.goal.GetComponentInChildren<PercentGoal>());
                    Assert.False(m.hud.GetComponent<Animator>().GetBool("Wind Show"));
                    Assert.True(m.hud.GetComponent<Animator>().GetBool("HUD Show"));
                    Assert.Equal(Sling.SlingState.STATE_READY, m.sling.getState());
                }
                finally { Manager.onLevelStart -= onStart; }
            }
        }

        [Fact]
        public void DragAimsReleaseLaunchesTheCurrentCrewAndReleaseOverCancelAreaCancels()
        {
            using (Game.Boot())
            {
                var m = Game.Play(4);
                // Pulled down 300 px of 1920: 0.156 of the screen, under maxPull 0.25, so 0.625 of full speed.
                Assert.True(Shoot(Press - new Vector2(0f, 300f)));
                var ball = Assert.Single(Balls());
                Assert.Equal("Bruiser", ball.throwable.DisplayName);
                Assert.Equal(0.625f * m.maxLaunchSpeed, ball.GetComponent<Rigidbody>().velocity.magnitude, 3);
                // A positive z velocity means the ball flies into the level.
                Assert.True(ball.GetComponent<Rigidbody>().velocity.z > 0f);
                Assert.Equal(2, m.hud.crewSelect.RemainingCrew());
                Assert.Equal("Driller", m.hud.crewSelect.GetCurrentCrew().DisplayName);
                Assert.Equal(Sling.SlingState.STATE_INACTIVE, m.sling.getState());

                // The sling has to be ready again before the second drag.
                Assert.True(Game.RunUntil(() => m.sling.getState() == Sling.SlingState.STATE_READY, 60));
                // Released at y 1850, near the top of the 1920-high screen, over the cancel area.
                // No ball is launched, the crew count is unchanged and nothing stays loaded in the
                // sling.
                Assert.True(Shoot(new Vector2(540f, 1850f)));
                Assert.Single(Balls());
                Assert.Equal(2, m.hud.crewSelect.RemainingCrew());
                Assert.Equal(Sling.SlingState.STATE_READY, m.sling.getState());
                Assert.False(m.isBallLoadedInSling());
            }
        }

        [Fact]
        public void CleanSlateGoalRisesWithDestroyedBlocksAndAtTheTargetTheLevelIsWonWithStars()
        {
            using (Game.Boot())
            {
                var m = Game.Play(4);
                var blocks = Object.FindObjectsOfType<DestructibleTowerBlock>().Take(6).ToArray();
                foreach (var block in blocks.Take(5)) DropInScoreArea(m, block);
                var progress = m.gameMode.GetGameGoalProgress();
                Assert.Equal(5, progress.goalValue);
                // Five of twelve blocks is 41.67%, and the goal's roller shows 41.
                Assert.Equal(41, m.hud.goal.GetComponentInChildren<PercentGoal>().GetComponent<ValueRoller>().Value);
                Assert.False(progress.GameOver);

                // The sixth of twelve blocks reaches the 50% target exactly.
                DropInScoreArea(m, blocks[5]);
                Assert.True(progress.playerWon);
                // 6 blocks (12 points) plus three unthrown crew at 500 each: past the three-star score.
                Assert.Equal(12 + 3 * 500, progress.GetTotalScore());
                Assert.Equal(3, progress.starsAchieved);
                Assert.True(progress.starsEarnedByScore);
                // Here the `Victory` component sits on the popup object itself, not below it.
                Assert.True(Game.RunUntil(() => m.hud.popupObj != null && m.hud.popupObj.GetComponent<Victory>() != null, 120));
            }
        }

        [Fact]
        public void EvictionLevelIsWonWhenEveryRobotIsKnockedOut()
        {
            using (Game.Boot())
            {
                var m = Game.Play(2);
                Assert.IsType<GameLevelModeEviction>(m.gameMode);
                var goal = m.hud.goal.GetComponentInChildren<EvictGoal>();
                // Level 2 has two robots to evict, so the label starts at "0/2".
                Assert.Equal("0/2", goal.amountLabel.text);
                var robots = Object.FindObjectsOfType<GameLevelEvictionTarget>();
                foreach (var robot in robots)
                {
                    Assert.True(Game.RunUntil(m.isShootingAllowed, 120));
                    Assert.True(Shoot(Press - new Vector2(0f, 300f)));
                    // Each robot is knocked out by a hand-dispatched collision from the newest
                    // ball on its character collider.
                    Physics.DispatchCollision(Balls().Last().GetComponent<Collider>(), robot.characterColl.GetComponent<Collider>(), robot.transform.position, Vector3.forward * 10f);
                }
                Assert.Equal("2/2", goal.amountLabel.text);
                Assert.True(m.gameMode.GetGameGoalProgress().playerWon);
                // Two frames after the win, the knocked-out robots are expected to be gone from
                // the scene.
                Engine.Run(2);
                Assert.Empty(Object.FindObjectsOfType<GameLevelEvictionTarget>());
            }
        }

        [Fact]
        public void WindIsShownAndPushesABallLessAsItsWindResistanceRises()
        {
            using (Game.Boot())
            {
                Game.Options().HasSeenRate = true; // asked to rate on an earlier play of level 1-3
                var m = Game.Play(3);
                Game.DismissTutorial(m);
                Assert.True(m.hud.GetComponent<Animator>().GetBool("Wind Show"));
                Assert.Equal("WIND/BREEZE", m.hud.windIndicator.label.text);
                // Level 1-3's wind has a magnitude of 5 when no resistance is upgraded.
                Assert.Equal(5f, m.FinalWindVector.magnitude, 3);

                // Measures how much a freshly launched ball's velocity changes over 15 frames.
                float Drift()
                {
                    Assert.True(Game.RunUntil(m.isShootingAllowed, 120));
                    Assert.True(Shoot(Press - new Vector2(0f, 300f)));
                    var body = Balls().Last().GetComponent<Rigidbody>();
                    var v0 = body.velocity;
                    Engine.Run(15);
                    return (body.velocity - v0).magnitude;
                }
                float none = Drift();
                // The current crew member is the next to be thrown, so its wind upgrade is raised
                // to the maximum before the second shot.
                var next = m.hud.crewSelect.GetCurrentCrew();
                next.windUpgrades = next.upgradesData.upgradeMax;
                float upgraded = Drift();
                Assert.True(none > 0f);
                // Maxed wind resistance has to cut the change to under half of what it was.
                Assert.True(upgraded < none * 0.5f, upgraded + " vs " + none);
            }
        }

        [Fact]
        public void ALevelPlaysItsChaptersMusic()
        {
            using (Game.Boot())
            {
                Game.Play(4);
                // Exactly one source is expected to be looping a clip and playing; `Single` fails
                // on none or on several.
                var music = AudioManager.Instance.GetComponents<AudioSource>().Single(s => s.clip != null && s.loop && s.isPlaying);
                Assert.Same(Chapter.CurrentChapter.backgroundMusic, music.clip);
            }
        }

        [Fact]
        public void TheEnvironmentWindResistanceUpgradeWeakensTheLevelsWind()
        {
            using (Game.Boot())
            {
                PlayerInventory.Instance.FindItemDataByType<WindResistance>().windUpgrade = 5; // half of upgradeMax 10: 0.45 of the 0.9 most
                var m = Game.Play(3);
                // With the base wind of 5, the expected magnitude is 5 × 0.55 = 2.75.
                Assert.Equal(5f * (1f - 0.45f), m.FinalWindVector.magnitude, 3);
            }
        }

        [Fact]
        public void LevelTutorialsOpenOnceThroughTheHudPopupQueueWhenTheLevelStarts()
        {
            using (Game.Boot())
            {
                // Level 1-1 (the player's own copy) with the wind tutorial after its fire tutorial.
                var level = PlayerInventory.Instance.FindItem(GameContent.Levels[0].gameObject).ItemType.GetComponent<LevelDataObject>();
                // Level 1-3's tutorial refs are appended, so level 1-1 opens its own fire tutorial
                // and then 1-3's wind tutorial.
                level.tutorialObjectsRef = level.tutorialObjectsRef.Concat(GameContent.Levels[2].tutorialObjectsRef).ToArray();
                var m = Game.Play(1);
                Engine.Run(30);
                // Passing true also finds inactive objects, which is how the queued wind tutorial
                // is seen before it opens.
                var fire = Assert.Single(Object.FindObjectsOfType<FireTutorial>(true));
                var wind = Assert.Single(Object.FindObjectsOfType<WindTutorial>(true));
                Assert.Same(fire.gameObject, m.hud.popupObj);
                Assert.False(wind.gameObject.activeSelf);
                // While a tutorial is the HUD popup, the aim drag is not delivered.
                Assert.False(Shoot(Press - new Vector2(0f, 300f)));

                Click(Find(fire.gameObject, "Dismiss"));
                Assert.True(RunUntil(() => m.hud.popupObj == wind.gameObject && wind.gameObject.activeSelf), "the wind tutorial never followed");
                Click(Find(wind.gameObject, "Dismiss"));
                Assert.True(RunUntil(() => m.hud.popupObj == null), "the wind tutorial never closed");
                // Once dismissed, no in-game tutorial object remains, active or not, and aiming
                // works again.
                Assert.Empty(Object.FindObjectsOfType<InGameTutorial>(true));
                Assert.True(Shoot(Press - new Vector2(0f, 300f)));
            }
        }

        [Fact]
        public void TheScriptedGoldLevelShowsTwelveGoldBlocksToAPlayerWithNoStarsOnIt()
        {
            using (Game.Boot())
            {
                // The gold block and crew capsule level 1-6 unlocks.
                foreach (var id in new[] { "block-gold", "block-crew-capsule" })
                    PlayerInventory.Instance.AddItem(DataManager.Instance.LoadObjectSYNC<PlayerBlock>(Id(id)).gameObject, 1);
                // The level is played with the gold block and crew capsule already owned.
                Game.Play(10);
                Assert.Equal(12, Object.FindObjectsOfType<GoldBlock>().Length);
                Assert.Single(Object.FindObjectsOfType<CrewCapsule>());
            }
        }

        /// A finger on the level outside the HUD, as the engine's input reads it: down at the first point, a frame at
        /// each next one, then up.
        static void Touch(params Vector2[] path)
        {
            // Mouse0 is held for the whole path, with one frame per point. It is then released and
            // stepped once more so the release is read.
            Engine.SetKey(KeyCode.Mouse0, true);
            foreach (var point in path)
            {
                Input.mousePosition = point;
                Engine.Step();
            }
            Engine.SetKey(KeyCode.Mouse0, false);
            Engine.Step();
        }

        [Fact]
        public void InViewModeADragOrbitsTheCameraInsteadOfAimingAndTheWayBackTurnsItBack()
        {
            using (Game.Boot())
            using (var log = new Logs())
            {
                var m = Game.Play(4);
                var cam = Camera.main.transform;
                float yaw = cam.eulerAngles.y;
                var aim = Object.FindObjectOfType<SlingDragArea>().gameObject;

                Click(Find(m.hud.gameObject, "Camera"));
                // In view mode the aim area can no longer be reached by input.
                Assert.False(UIInput.Reachable(aim));
                // The orbit waits out a press under way when it starts: the drag after a first touch turns the camera.
                Touch(Press);
                Touch(Press, Press + new Vector2(200f, 0f));
                // `DeltaAngle` measures the shortest turn, so yaw that wraps past 360 degrees
                // still compares correctly.
                Assert.True(Mathf.Abs(Mathf.DeltaAngle(cam.eulerAngles.y, yaw)) > 5f, "the drag never orbited the camera");

                Click(Find(m.hud.gameObject, "View Back"));
                // View Back returns the yaw to within 0.1 degrees of where it started, after which
                // aiming works again.
                Assert.True(RunUntil(() => Mathf.Abs(Mathf.DeltaAngle(cam.eulerAngles.y, yaw)) < 0.1f, 300), "the camera never turned back");
                Assert.True(Shoot(Press - new Vector2(0f, 300f)));
                m.QuitGame(true);
                // Quitting sends a level_quit event that records the visit to view mode.
                Assert.Equal(1, (int)Sent(log, "level_quit")["entered_view_mode"]);
            }
        }

        [Fact]
        public void LevelStatsRecordShotsFirstHitAndResultAndSendTheLevelEvent()
        {
            using (Game.Boot())
            using (var log = new Logs())
            {
                var m = Game.Play(4);
                Assert.True(Shoot(Press - new Vector2(0f, 300f)));
                var block = Object.FindObjectsOfType<DestructibleTowerBlock>().First();
                string blockName = block.name;
                // Only the first shot hits a block, dispatched on the first block found, so the
                // record can be checked against that block's name.
                Physics.DispatchCollision(Balls()[0].GetComponent<Collider>(), block.GetComponent<Collider>(), block.transform.position, Vector3.forward);
                ShootAll(m);
                // All three shots are spent without meeting the goal, so the level ends as lost.
                Assert.True(Game.RunUntil(() => m.gameMode.GetGameGoalProgress().GameOver, 300));
                m.QuitGame(true);

                var data = Sent(log, "level_failed");
                var shots = (Newtonsoft.Json.Linq.JArray)data["shots"];
                Assert.Equal(3, shots.Count);
                // The stats record each shot's ball type, and the first shot is recorded as
                // "DEFAULT".
                Assert.Equal("DEFAULT", (string)shots[0]["ball_type"]);
                Assert.Equal(blockName, (string)shots[0]["first_block"]);
                // A shot that hit no block records "none" as its first block.
                Assert.Equal("none", (string)shots[1]["first_block"]);
                Assert.Equal(4, (int)data["current_level"]["level"]);
                // The event carries level 4 and its clean-slate target of 12 blocks.
                Assert.Equal(12, (int)data["goal_target"]);
            }
        }
    }
}
