/*
 * Tests tower destruction, either on a level built by hand in Scene or on a level of the booted
 * game. Scene resets the engine and builds a camera with a shaker, a disabled Manager with a score
 * area and explosion spawner, and a material lookup with four materials. Level.Tower then lays out
 * a grid of block cells, and Ball fires one crew member's ball at a position. Contacts come only
 * from Physics.DispatchCollision and DispatchTrigger. Heard records destroy and score events
 * through Block's static listener calls. Scene has to run first, because Ball reads s_level.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using DestructibleStructure;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;
using Object = UnityEngine.Object;

namespace RentaLia.Tests
{
    /// <summary>
    /// Towers, blocks and balls, on the level's objects built as a level scene holds them (level
    /// controller, score zone, explosion spawner, material lookup, towers of cells) or in the booted
    /// game's levels; contacts come through the engine stand-in's dispatch calls.
    /// </summary>
    public class DestructionTests
    {
        [Fact]
        public void BallHitBreaksBlocksAwayAndTheTowerMeshFollowsTheCellsLeft()
        {
            // Disposed when the test ends, which removes it from Block's listeners.
            using var heard = new Heard();
            // A 3×4×1 tower, all wood except one glass cell at x 2, y 3: the top row's far corner.
            var tower = Scene().Tower(Vector3.zero, 3, 4, 1, (x, y, z) => x == 2 && y == 3 ? Glass : Wood);
            Engine.Run(10);
            // The mesh covers only outer faces: 12 front + 12 back + 4 + 4 sides + 3 top + 3
            // bottom = 38, at four vertices each.
            Assert.Equal(38 * 4, tower.GetComponent<MeshFilter>().sharedMesh.vertexCount);

            // The ball sits level with the top row (y 3 × 0.5 = 1.5), to the left of the tower.
            var ball = Ball<PlayerBall>(PlayerThrowable.BallType.DEFAULT, new Vector3(-1f, 1.5f, 0f));
            // Both top corners are hit at a relative speed of 10 along −x.
            Hit(ball, Cell(tower, 0, 3), new Vector3(-10f, 0f, 0f));
            Hit(ball, Cell(tower, 2, 3), new Vector3(-10f, 0f, 0f));
            Engine.Run(3);

            // The wood corner came loose as a free body where it was; the glass one shattered.
            var loose = Object.FindObjectsOfType<LooseBlock>().Single();
            // Cell (0,3) sat at 0.5 × (0, 3, 0) = (0, 1.5, 0), and the loose body takes its place.
            Assert.Equal(new Vector3(0f, 1.5f, 0f), loose.transform.position);
            Assert.False(loose.rBody.isKinematic);
            // 12 − 2 = 10 cells remain. Each removed corner takes four outer faces and bares two
            // new ones.
            Assert.Equal(10, tower.objectsInStruct);
            Assert.Equal(new[] { "Glass" }, heard.Destroyed.Select(b => b.blockMat.materialObject.name));
            // Two top corners gone: 34 open faces left.
            Assert.Equal(34 * 4, tower.GetComponent<MeshFilter>().sharedMesh.vertexCount);

            // A touch under the wood's adherence leaves the block in place.
            Hit(ball, Cell(tower, 1, 3), new Vector3(-0.1f, 0f, 0f));
            Engine.Run(3);
            // Still 10 cells after the 0.1 touch on (1,3); wood's adherence is 1 in Scene's table.
            Assert.Equal(10, tower.objectsInStruct);
        }

        [Fact]
        public void ExplosiveBallBlowsLooseTheBlocksInReachHarderNearTheBlast()
        {
            // A 16×2×1 wood tower: 32 cells at x 0 to 7.5 and y 0 and 0.5.
            var tower = Scene().Tower(Vector3.zero, 16, 2, 1);
            Engine.Run(10);
            // The callback runs before Init, so the ball is set up with its material, Explodable
            // and blast stat when it starts.
            var ball = Ball<ExplosiveBall>(PlayerThrowable.BallType.EXPLOSIVE, new Vector3(-0.5f, 0.25f, 0f), b =>
            {
                // Explodable reads its object's material for the blast sound.
                b.gameObject.AddComponent<BlockMaterial>().SetMat(s_level.materials[Explosive], 0, 0, false);
                b.gameObject.AddComponent<Explodable>();
                var stat = b.throwable.gameObject.AddComponent<BallExplosionStat>();
                // With min and max the same, the reach is 1.6 whichever one is used.
                stat.explosionRadiusMin = stat.explosionRadiusMax = 1.6f;
            });
            ball.GetComponent<Rigidbody>().velocity = new Vector3(10f, 0f, 0f);
            Engine.Run(2);

            Hit(ball, Cell(tower, 0, 0), new Vector3(-10f, 0f, 0f));
            Engine.Run(2);

            Assert.True(ball == null, "the ball blew up");
            var loose = Object.FindObjectsOfType<LooseBlock>().OrderBy(b => b.transform.position.x).ToList();
            // Blocks up to 1.6 from the blast (x <= 1) went; the rest of the tower stands.
            Assert.Equal(6, loose.Count);
            Assert.All(loose, b => Assert.True(b.transform.position.x <= 1f));
            Assert.Equal(26, tower.objectsInStruct);
            Assert.All(loose, b => Assert.True(b.rBody.velocity.magnitude > 0f, "pushed by the blast"));
            // The list is ordered by x, so the first entry is nearest the blast and the last is
            // farthest.
            Assert.True(loose.First().rBody.velocity.magnitude > loose.Last().rBody.velocity.magnitude, "nearer blocks are pushed harder");
        }

        [Fact]
        public void DrillPassesThroughBlocksUntilSteelStopsIt()
        {
            using var heard = new Heard();
            // A 6×1×2 tower, two cells deep, with steel only at x 4 on the front layer (z 0).
            var tower = Scene().Tower(Vector3.zero, 6, 1, 2, (x, y, z) => x == 4 && z == 0 ? Steel : Wood);
            var ball = Ball<DrillerBall>(PlayerThrowable.BallType.DRILL, new Vector3(-1f, 0.25f, 0f), b =>
            {
                // A drilling ball moves as a trigger without gravity; the test checks that steel
                // turns both back.
                b.GetComponent<Collider>().isTrigger = true;
                b.GetComponent<Rigidbody>().useGravity = false;
                new GameObject("Drill_wave").AddComponent<ParticleSystem>().transform.SetParent(b.transform, false);
            });
            var body = ball.GetComponent<Rigidbody>();
            body.velocity = new Vector3(10f, 0f, 0f);
            Engine.Run(2);

            // The ball is moved onto each front cell in turn, and a trigger contact is sent for
            // it.
            foreach (int x in new[] { 0, 1, 2, 3, 4, 5 })
            {
                ball.transform.position = Cell(tower, x, 0).transform.position;
                Physics.DispatchTrigger(ball.GetComponent<Collider>(), Cell(tower, x, 0).boxColl);
                Engine.Run(1);
            }

            // Wood was drilled through, steel stopped the drill: it falls as a solid body.
            Assert.Equal(4, heard.Destroyed.Count);
            Assert.All(heard.Destroyed, b => Assert.Equal("Wood", b.blockMat.materialObject.name));
            Assert.Equal(Vector3.zero, body.velocity);
            Assert.False(ball.GetComponent<Collider>().isTrigger);
            Assert.True(body.useGravity);
            // 12 − 4 = 8 cells remain.
            Assert.Equal(8, tower.objectsInStruct);
        }

        [Fact]
        public void PushThroughBallPushesTheBlocksInItsPathAsideAndKeepsGoing()
        {
            // An 8×3×1 wood tower; the ball is level with the middle row (y 1 × 0.5 = 0.5).
            var tower = Scene().Tower(Vector3.zero, 8, 3, 1);
            Engine.Run(10);
            var ball = Ball<PushThroughBall>(PlayerThrowable.BallType.PUSH_THROUGH, new Vector3(-0.5f, 0.5f, 0f),
                b => b.throwable.gameObject.AddComponent<BallDampenStat>());
            var body = ball.GetComponent<Rigidbody>();
            body.velocity = new Vector3(20f, 0f, 0f);
            Engine.Run(2);

            Hit(ball, Cell(tower, 0, 1), new Vector3(-20f, 0f, 0f));
            Engine.Run(1);

            var loose = Object.FindObjectsOfType<LooseBlock>();
            Assert.True(loose.Length >= 3, "blocks along the path came loose: " + loose.Length);
            // At least one block was pushed ahead at 10 or more along x.
            Assert.Contains(loose, b => b.rBody.velocity.x >= 10f);
            // Dampen 0.5 at no upgrades: the ball goes on at half its speed.
            Assert.Equal(new Vector3(10f, 0f, 0f), body.velocity);
        }

        [Fact]
        public void PushThroughBallSetsOffAnExplosiveBlockInItsPath()
        {
            // An 8×5×1 tower with an explosive cell at x 0, y 1 (height 0.5), given a blast radius
            // of 2.
            var tower = Scene().Tower(Vector3.zero, 8, 5, 1, (x, y, z) => x == 0 && y == 1 ? Explosive : Wood);
            Cell(tower, 0, 1).gameObject.AddComponent<Explodable>().radius = 2f;
            Engine.Run(10);
            var ball = Ball<PushThroughBall>(PlayerThrowable.BallType.PUSH_THROUGH, new Vector3(-0.3f, 0.5f, 0f),
                b => b.throwable.gameObject.AddComponent<BallDampenStat>());
            ball.GetComponent<Rigidbody>().velocity = new Vector3(20f, 0f, 0f);
            Engine.Run(2);

            Hit(ball, Cell(tower, 0, 1), new Vector3(-20f, 0f, 0f));
            Engine.Run(2);

            // The blast reaches the top row, which the ball's push leaves alone.
            Assert.Contains(Object.FindObjectsOfType<LooseBlock>(), b => b.transform.position.y >= 2f);
        }

        [Fact]
        public void EachCrewMemberThrowsTheBallOfItsKindAndTheClusterSplitsALifetimeAfterTheThrow()
        {
            using (Game.Boot())
            {
                // From 1-6 on, a level throws the whole crew.
                var m = Game.Play(8);
                // The throws happen lazily, when Assert.Equal enumerates the sequence. Enumerating
                // it again would throw four more balls.
                var kinds = Enumerable.Range(0, 4).Select(_ => Throw(m).GetType());
                Assert.Equal(new[] { typeof(PlayerBall), typeof(DrillerBall), typeof(ExplosiveBall), typeof(PushThroughBall) }, kinds);

                // The fifth throw is the Gunk crew member, whose ball splits.
                var ball = Throw(m);
                var crew = ball.throwable;
                Assert.Equal(PlayerThrowable.ThrowableType.Gunk, crew.type);
                var velocity = ball.GetComponent<Rigidbody>().velocity;
                var thrown = Object.FindObjectsOfType<PlayerBall>();
                // The split has to add three balls within 45 frames of the throw.
                Assert.True(Game.RunUntil(() => Object.FindObjectsOfType<PlayerBall>().Length == thrown.Length + 3, 45), "split into three more");

                var split = Object.FindObjectsOfType<PlayerBall>().Except(thrown).ToList();
                Assert.All(split, b =>
                {
                    var v = b.GetComponent<Rigidbody>().velocity;
                    // Each split ball keeps the thrown speed to three decimals, flies 45° off the
                    // thrown direction and keeps the same crew member.
                    Assert.Equal(velocity.magnitude, v.magnitude, 3);
                    Assert.Equal(45f, Vector3.Angle(velocity, v), 0);
                    Assert.Same(crew, b.throwable);
                });
            }
        }

        [Fact]
        public void ABallOnTheExplosiveBlockBlowsItUpShakesTheCameraShattersTheGlassAndLoosensTheRestWithTheirSounds()
        {
            using (Game.Boot())
            {
                var errors = new List<string>();
                var log = Engine.LogHandler;
                // Errors and exceptions are collected while every message is still passed to the
                // previous handler; the finally block puts that handler back for later tests.
                Engine.LogHandler = (type, message) => { if (type == LogType.Exception || type == LogType.Error) errors.Add(message); log(type, message); };
                try
                {
                    // Level 1-7's second tower: an explosive block at its foot, a row of glass on top.
                    var m = Game.Play(7);
                    var tower = GameObject.Find("Tower B").GetComponent<DestructibleTower>();
                    // Cell (1,0) of Tower B is the explosive block at its foot.
                    var explosive = Cell(tower, 1, 0);
                    Assert.Equal("Explosive", explosive.blockMat.materialObject.name);
                    var ball = Throw(m);
                    // The relative velocity is the ball's velocity reversed: the ball runs head on
                    // into the block.
                    Hit(ball, explosive, -ball.GetComponent<Rigidbody>().velocity);
                    Engine.Run(3);

                    Assert.True(explosive == null, "the explosive block blew up");
                    Assert.True(Camera.main.transform.rotation != Quaternion.identity, "the camera shook");
                    Assert.DoesNotContain(Object.FindObjectsOfType<DestructibleTowerBlock>(), b => b.blockMat.materialObject.name == "Glass");
                    Assert.True(Object.FindObjectsOfType<LooseBlock>().Length > 1, "the blast loosened the wood");
                    // The sounds are gathered from every AudioSource on the AudioManager's object
                    // through the clips each has played.
                    var played = AudioManager.Instance.GetComponents<AudioSource>().SelectMany(a => a.playedClips).Select(c => c.name);
                    Assert.Contains("Explosion destroy", played);
                    Assert.Contains("Glass destroy", played);
                    Assert.Empty(errors);
                }
                finally { Engine.LogHandler = log; }
            }
        }

        [Fact]
        public void GoldBlockHitByABallRewardsTheChaptersGoldIntoTheLevelInventory()
        {
            using (Game.Boot())
            {
                // Plays level 1-6 through both block unlocks, so the level holds the gold block
                // and the crew capsule.
                var m = PlayTheBlockUnlocks();
                var block = Object.FindObjectsOfType<GoldBlock>().Single().GetComponent<DestructibleTowerBlock>();
                var tower = block.GetComponentInParent<DestructibleTower>();

                var ball = Throw(m);
                Physics.DispatchCollision(ball.GetComponent<Collider>(), block.boxColl, block.transform.position, -ball.GetComponent<Rigidbody>().velocity);
                Engine.Run(2);

                var coins = GameMaterialTypesLookup.Instance.GoldBlockMat.goldCurrencyItem.gameObject;
                // The reward is counted in the level's obtained inventory, not in the player's
                // inventory, at the chapter's gold-block amount.
                Assert.Equal(Chapter.CurrentChapter.goldBlockReward, m.gameMode.GetGameGoalProgress().ObtainedInventory.GetItemAmount(coins));
                Assert.True(block == null, "the gold block is gone");
                Assert.Equal(11, tower.blockListCount);
            }
        }

        [Fact]
        public void CrewCapsuleHitByALuckyBallUnlocksItsCrewMemberTwiceOnePopupAfterTheOther()
        {
            using (Game.Boot())
            {
                var m = PlayTheBlockUnlocks();
                var block = Object.FindObjectsOfType<CrewCapsule>().Single().GetComponent<DestructibleTowerBlock>();

                // Luck at its top makes the lucky find certain: the capsule rewards twice, the second time lucky.
                var crew = m.hud.crewSelect.GetCurrentCrew();
                // With luck upgrades at their maximum and a top luck of 1, the lucky second reward
                // can't fail.
                crew.luckUpgrades = crew.upgradesData.upgradeMax;
                crew.playerballPrefab.luckMax = 1f;
                var ball = Throw(m);
                Physics.DispatchCollision(ball.GetComponent<Collider>(), block.boxColl, block.transform.position, -ball.GetComponent<Rigidbody>().velocity);
                Engine.Run(2);
                Assert.True(block == null, "the capsule is gone");
                // Past the first four entries, the remaining crew holds the capsule's crew member
                // twice.
                Assert.Equal(new[] { crew, crew }, m.hud.crewSelect.GetRemainingCrew().Skip(4));

                // Each unlock plays in the HUD's popup, the lucky one (its vortex) once the first one's animation is done.
                var anim = m.hud.crewUnlockAnim;
                Assert.True(Game.RunUntil(anim.IsAnimActive, 10), "the unlock never played");
                Assert.NotNull(m.hud.popupObj.GetComponent<CrewUnlock>());
                // The first popup shows no lucky vortex; it appears only with the second unlock.
                Assert.DoesNotContain(anim.crewUnlockSpawn.GetComponentsInChildren<Transform>(), t => t.name.StartsWith("Lucky Vortex"));
                Assert.True(Game.RunUntil(() => anim.crewUnlockSpawn.GetComponentsInChildren<Transform>().Any(t => t.name.StartsWith("Lucky Vortex")), 300), "the lucky unlock never played");
                Assert.True(Game.RunUntil(() => m.hud.popupObj == null, 300), "the popups never closed");
            }
        }

        [Fact]
        public void BreakBoxRestsOnItsTowerFallsWhenTheTowerGoesAndCountsForTheModeWhenABallBreaksIt()
        {
            using (Game.Boot())
            {
                // Level 1-9 holds a break box over its tower (3 wide, 4 rows of 0.5).
                var m = Game.Play(9);
                var box = Object.FindObjectOfType<GameLevelBreakBoxObject>();
                var body = box.GetComponent<Rigidbody>();
                // 1.75 is the top face of a fourth row of 0.5 cells (1.5 + 0.25), if the first row
                // is centred at y 0.
                Assert.Equal(1.75f, box.GetComponent<BoxCollider>().bounds.min.y, 3);
                Assert.True(body.isKinematic, "held on the tower");

                // The ball is on its way while the whole tower goes into the score area: the box drops.
                var ball = Throw(m);
                var zone = m.scoreArea.GetComponent<Collider>();
                // Every tower block gets a trigger contact with the score area, so nothing is left
                // under the box.
                foreach (var block in Object.FindObjectsOfType<DestructibleTowerBlock>()) Physics.DispatchTrigger(zone, block.boxColl);
                Assert.True(Game.RunUntil(() => !body.isKinematic, 10), "the box stayed up");
                // Once the box falls, it is no longer bonded to the tower.
                Assert.Null(box.GetComponent<DestructibleBond>());

                var tier = box.breakBox;
                Physics.DispatchCollision(ball.GetComponent<Collider>(), box.GetComponent<Collider>(), box.transform.position, -ball.GetComponent<Rigidbody>().velocity);
                Engine.Run(1);
                Assert.True(box == null, "the box is broken");
                // One unit of the box's tier item goes into the level's obtained inventory.
                Assert.Equal(1, m.gameMode.GetGameGoalProgress().ObtainedInventory.GetItemAmount(tier.gameObject));
                Assert.True(m.hud.BreakBoxIcon.BreakBoxIcon.activeSelf, "the HUD shows the box found");
                Assert.Same(tier.rarity.hudIcon, m.hud.BreakBoxIcon.BreakBoxIcon.GetComponent<UnityEngine.UI.Image>().sprite);
            }
        }

        [Fact]
        public void ATowerFallingOntoTheGroundBreaksTheBlockItLandsOn()
        {
            using var logs = new Game.Logs();
            // A 3×2×1 tower raised to y 1, so its bottom faces are at 1 − 0.25 = 0.75.
            var tower = Scene().Tower(new Vector3(0f, 1f, 0f), 3, 2, 1);
            Engine.Run(10);
            // The ground is a static collider: no Rigidbody.
            var ground = new GameObject("Ground").AddComponent<BoxCollider>();
            // The ground is 1 high and centred at 0.25, so its top at 0.75 meets the bottom faces
            // of the tower.
            ground.size = new Vector3(20f, 1f, 20f);
            ground.transform.position = new Vector3(0f, 0.25f, 0f);
            // The tower's playback reports a fall at 20 per second, the speed of the landing.
            tower.GetComponent<PhysicsPlayback>().lastVelocity = new Vector3(0f, -20f, 0f);

            var landing = Cell(tower, 1, 0);
            // The contact point is the landing cell's bottom face, and the ground comes up at 20
            // relative to the cell.
            Physics.DispatchCollision(landing.boxColl, ground, landing.transform.position + Vector3.down * 0.25f, new Vector3(0f, 20f, 0f));
            Engine.Run(2);

            Assert.DoesNotContain(logs.Lines, l => l.Contains("Exception"));
            // At least one of the six cells must break.
            Assert.True(tower.objectsInStruct < 6, "the landing broke nothing");
        }

        [Fact]
        public void AnObjectOnlyTheCrewCanBreakIgnoresOtherHardHits()
        {
            // A one-cell tower gives a block collider that is not a player projectile.
            var tower = Scene().Tower(Vector3.zero, 1, 1, 1);
            var crate = new GameObject("Crate");
            crate.transform.position = new Vector3(3f, 0f, 0f);
            crate.AddComponent<Rigidbody>();
            var target = crate.AddComponent<BoxCollider>();
            var destructible = crate.AddComponent<DestructibleObject>();
            destructible.destroyFromOnlyPlayerProjectile = true;
            // The threshold of 1 is far below the hit speed of 30, so only the source decides
            // whether the crate reacts.
            destructible.impactThreshold = 1f;
            var sources = new List<DestructibleObject.DestructionSource>();
            // Each force the crate accepts adds its source to the list.
            destructible.onForceRecieve += (source, blast) => sources.Add(source);

            // A tower cell hitting at 30 gives no event, because the crate takes only player
            // projectiles.
            Physics.DispatchCollision(Cell(tower, 0, 0).boxColl, target, crate.transform.position, new Vector3(-30f, 0f, 0f));
            Assert.Empty(sources);
            var ball = Ball<PlayerBall>(PlayerThrowable.BallType.DEFAULT, new Vector3(2.5f, 0f, 0f));
            // The same hit from a fired ball is reported once, with the BALL source.
            Physics.DispatchCollision(ball.GetComponent<Collider>(), target, crate.transform.position, new Vector3(-30f, 0f, 0f));
            Assert.Equal(new[] { DestructibleObject.DestructionSource.BALL }, sources);
        }

        [Fact]
        public void BlockFallingIntoTheScoreZoneIsScoredOnceAndDestroyed()
        {
            using var heard = new Heard();
            var level = Scene();
            var tower = level.Tower(Vector3.zero, 3, 4, 1);
            Engine.Run(10);
            // Knocks the top-left wood corner loose, as in the first test.
            Hit(Ball<PlayerBall>(PlayerThrowable.BallType.DEFAULT, new Vector3(-1f, 1.5f, 0f)), Cell(tower, 0, 3), new Vector3(-10f, 0f, 0f));
            var loose = Object.FindObjectsOfType<LooseBlock>().Single();
            Engine.Run(1);

            var zone = level.manager.scoreArea.GetComponent<Collider>();
            Physics.DispatchTrigger(zone, loose.GetComponent<Collider>());
            // The second trigger contact with the same block must not score it again.
            Physics.DispatchTrigger(zone, loose.GetComponent<Collider>());
            Engine.Run(1);

            Assert.Equal(new Block[] { loose }, heard.Scored);
            Assert.Single(heard.Destroyed);
            // The one destroy event says the score zone destroyed the block.
            Assert.True(heard.ZoneDestroyed.Single());
            Assert.True(loose == null, "the block is gone");
        }

        // ---- the level's objects, as a level scene holds them ----

        const string Wood = "Wood", Glass = "Glass", Steel = "Steel", Explosive = "Explosive";

        sealed class Level
        {
            /// <summary>
            /// The hand-built level's Manager, which holds the score area, explosion spawner and
            /// level stats.
            /// </summary>
            public Manager manager;
            /// <summary>
            /// Material types by name, filled by Scene with Wood, Glass, Steel and Explosive.
            /// </summary>
            public Dictionary<string, BlockMaterialType> materials = new Dictionary<string, BlockMaterialType>();

            /// A tower of sx*sy*sz cells 0.5 apart; mat picks each cell's material (wood by default).
            public DestructibleTower Tower(Vector3 pos, int sx, int sy, int sz, Func<int, int, int, string> mat = null)
            {
                var go = new GameObject("Tower");
                go.transform.position = pos;
                // The tower object stays inactive while its Rigidbody, playback and cells are
                // added, and it is activated before SetConfig and Init.
                go.SetActive(false);
                go.AddComponent<Rigidbody>();
                go.AddComponent<PhysicsPlayback>();
                var tower = go.AddComponent<DestructibleTower>();
                for (int x = 0; x < sx; x++)
                for (int y = 0; y < sy; y++)
                for (int z = 0; z < sz; z++)
                {
                    var cell = new GameObject("Block " + x + "," + y + "," + z) { layer = LayerMask.NameToLayer("TowerBlock") };
                    cell.transform.SetParent(go.transform, false);
                    // Cells sit 0.5 apart: cell (2,3,0) is at (1, 1.5, 0) from the tower's
                    // position.
                    cell.transform.localPosition = new Vector3(x, y, z) * 0.5f;
                    // mat is asked twice per cell, here and for the glass check, so it must return
                    // the same name both times. A null mat or a null result means Wood, and a name
                    // not in materials throws KeyNotFoundException.
                    cell.AddComponent<BlockMaterial>().SetMat(materials[mat?.Invoke(x, y, z) ?? Wood], 0, 0, false);
                    cell.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
                    cell.AddComponent<DestructibleTowerBlock>().gridPos = new DestructibleTowerBlock.GridPos(x, y, z);
                    // Glass cells also get Shatterable, which the tests use for glass breaking
                    // apart rather than coming loose.
                    if (materials[mat?.Invoke(x, y, z) ?? Wood].name == Glass) cell.AddComponent<Shatterable>();
                }
                go.SetActive(true);
                // The grid size goes in as a Vector3 of cell counts before Init builds the tower.
                tower.SetConfig(new Vector3(sx, sy, sz), 1, 1, false);
                tower.Init(false);
                return tower;
            }
        }

        /// <summary>
        /// Set by each Scene call and read by Ball and by the explosive ball's callback. xUnit runs
        /// the tests of one class one after another, so each test sees the level from its own
        /// Scene.
        /// </summary>
        static Level s_level;

        static Level Scene()
        {
            // Resets the engine before anything is built, so that the objects found and the
            // listeners belong to this level.
            Engine.Reset();
            var level = s_level = new Level();
            // The camera is tagged MainCamera and has a shaker.
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            cam.AddComponent<CamShaker>();
            new GameObject("FPS").AddComponent<FPSTracker>();

            var go = new GameObject("Manager");
            var m = level.manager = go.AddComponent<Manager>();
            // The Manager is kept disabled with warm-up off.
            m.enabled = false;
            m.IsWarmingUp = false;
            m.levelStats = go.AddComponent<LevelStats>();
            m.physEffectMan = go.AddComponent<PhysicsEffectManager>();
            var zone = new GameObject("Score Area");
            // The score area sits 20 below the origin; the tests reach it through trigger
            // dispatch.
            zone.transform.position = new Vector3(0f, -20f, 0f);
            zone.AddComponent<BoxCollider>().isTrigger = true;
            m.scoreArea = zone.AddComponent<ScoreArea>();
            m.explosionSpawn = new GameObject("Explosions").AddComponent<ExplosionSpawner>();
            // Both blast fall-off curves run linearly from 1 at distance 0 down to 0 at distance
            // 1.
            m.explosionSpawn.fallOffCurve = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            m.explosionSpawn.fallOffCurveBall = AnimationCurve.Linear(0f, 1f, 1f, 0f);

            var lookupGo = new GameObject("Material Lookup");
            // The lookup stays inactive while its prefabs, tiers and materials are filled, and is
            // activated at the end.
            lookupGo.SetActive(false);
            var lookup = lookupGo.AddComponent<GameMaterialTypesLookup>();
            // The prefab that blocks coming loose are spawned from: a material, body, 0.5 collider
            // and playback.
            var loose = Engine.NewPrefab("Loose Block");
            loose.AddComponent<BlockMaterial>();
            loose.AddComponent<Rigidbody>();
            loose.AddComponent<BoxCollider>().size = Vector3.one * 0.5f;
            loose.AddComponent<PhysicsPlayback>();
            lookup.looseBlockPrefab = loose.AddComponent<LooseBlock>();
            lookup.globalTierConfig = ScriptableObject.CreateInstance<BlockTierConfig>();
            // One threshold entry for each ball type, each requiring power 0 at all six tiers.
            foreach (var _ in Enum.GetValues(typeof(PlayerThrowable.BallType)))
                lookup.globalTierConfig.materialBreakThresholds.Add(new BlockTierConfig.ballSetting { minPowerRequired = new List<int>(new int[6]) });
            // The single-mesh material is built with a null shader.
            lookup.SingleMeshMatForRelease = new Material((Shader)null);
            lookup.blockTexture = new Texture2D(16, 16);
            // Steel's density and adherence of 50 against 1 for the rest make it the block that
            // stops the drill.
            foreach (var (name, id, density, adherence) in new[]
            {
                (Wood, BlockMaterial.BlockMaterialId.Wood, 1f, 1f), (Glass, BlockMaterial.BlockMaterialId.Glass, 1f, 1f),
                (Steel, BlockMaterial.BlockMaterialId.Steel, 50f, 50f), (Explosive, BlockMaterial.BlockMaterialId.Explosive, 1f, 1f),
            })
            {
                var type = Engine.NewPrefab(name).AddComponent<BlockMaterialType>();
                type.matId = id;
                type.density = density;
                type.adherence = adherence;
                // Each material has a single tier with an empty look.
                type.tierSettings = new[] { new BlockMatTierSettings { materialLook = new BlockLook() } };
                lookup.Materials.Add(type);
                level.materials[name] = type;
            }
            lookupGo.SetActive(true);
            return level;
        }

        /// A fired crew member of this type at pos (no upgrades), as Manager.Fire leaves it.
        static T Ball<T>(PlayerThrowable.BallType type, Vector3 pos, Action<T> prefab = null) where T : PlayerBall
        {
            // A crew prefab of this type, with no upgrades spent and a maximum of 10.
            var crew = Engine.NewPrefab(type + " Crew").AddComponent<PlayerThrowable>();
            crew.type = type;
            crew.upgradesData = crew.gameObject.AddComponent<UpgradesData>();
            crew.upgradesData.upgradeMax = 10;
            var go = new GameObject(type + " Ball");
            go.transform.position = pos;
            go.AddComponent<Rigidbody>();
            go.AddComponent<SphereCollider>().radius = 0.25f;
            go.AddComponent<PhysicsPlaybackBall>();
            var ball = go.AddComponent<T>();
            // The crew member is set before the callback because callbacks add stats through
            // b.throwable.
            ball.throwable = crew;
            prefab?.Invoke(ball);
            // Init runs after the callback, so the ball starts with whatever the callback added.
            ball.Init(crew, false);
            // The shot is logged on s_level's stats, so Scene must already have run.
            s_level.manager.levelStats.startShot(type, 0);
            ball.setBallFired(true);
            return ball;
        }

        /// Level 1-6 as first played: its two block unlocks show one after the other, each dismissed by a tap around it,
        /// and the level places the gold block and the crew capsule they granted.
        static Manager PlayTheBlockUnlocks()
        {
            var m = Game.Play(6);
            foreach (var name in new[] { "GOLD BLOCK", "CREW CAPSULE" })
            {
                UnlockDescription unlock = null;
                Assert.True(Game.RunUntil(() => m.hud.popupObj != null && (unlock = m.hud.popupObj.GetComponentInChildren<UnlockDescription>()) != null
                    && UIInput.Reachable(m.hud.popupObj), 300), "the " + name + " unlock never showed");
                Assert.EndsWith(name, unlock.label.text);
                var popup = m.hud.popupObj;
                // Thirty frames pass before the tap, which has to land on the popup.
                Engine.Run(30);
                Assert.True(UIInput.Click(popup));
                // Any change of popup, to the next one or to none, counts as closed;
                // ReferenceEquals compares the object itself.
                Assert.True(Game.RunUntil(() => !ReferenceEquals(m.hud.popupObj, popup), 300), "the " + name + " unlock never closed");
            }
            // Both unlocks leave the gold block in the player's inventory.
            Assert.True(PlayerInventory.Instance.HasItem(DataManager.Instance.LoadObjectSYNC<PlayerBlock>(Game.Id("block-gold")).gameObject));
            return m;
        }

        /// Pulls the sling on the started level's HUD and lets go: the crew member up next is thrown.
        static PlayerBall Throw(Manager m)
        {
            Assert.True(Game.RunUntil(m.isShootingAllowed, 120));
            // Balls are listed before the drag so that the one new ball can be picked out.
            var thrown = Object.FindObjectsOfType<PlayerBall>();
            Assert.True(UnityEngine.EventSystems.UIInput.Drag(Object.FindObjectOfType<SlingDragArea>().gameObject, new Vector2(540f, 600f), new Vector2(540f, 300f)));
            // Single fails if the drag threw no ball or more than one.
            return Object.FindObjectsOfType<PlayerBall>().Except(thrown).Single();
        }

        /// <summary>
        /// Searches only the first blockListCount entries of blockList and only the front layer (z
        /// 0). Single throws once the cell at that spot is gone.
        /// </summary>
        static DestructibleTowerBlock Cell(DestructibleTower tower, int x, int y) =>
            tower.blockList.Take(tower.blockListCount).Single(b => b.gridPos.x == x && b.gridPos.y == y && b.gridPos.z == 0);

        /// The ball runs into the block: relVel is the block's velocity relative to the ball.
        static void Hit(PlayerBall ball, DestructibleTowerBlock block, Vector3 relVel) =>
            Physics.DispatchCollision(ball.GetComponent<Collider>(), block.boxColl, block.transform.position + relVel.normalized * 0.25f, relVel);

        /// Listens to the blocks destroyed and scored while a test runs.
        sealed class Heard : IBlockDestroyed, IBlockScored, IDisposable
        {
            /// <summary>
            /// Destroyed and ZoneDestroyed grow together, so the same index gives a block and
            /// whether the score zone destroyed it.
            /// </summary>
            public readonly List<Block> Destroyed = new List<Block>(), Scored = new List<Block>();
            public readonly List<bool> ZoneDestroyed = new List<bool>();
            /// <summary>
            /// Registers with Block's static listener calls on construction.
            /// </summary>
            public Heard() { Block.AddBlockDestroyListener(this); Block.AddBlockScoredListener(this); }
            public void OnBlockDestroyed(Block block, bool zoneDestroyed) { Destroyed.Add(block); ZoneDestroyed.Add(zoneDestroyed); }
            public void OnBlockHitScoreZone(Block block) => Scored.Add(block);
            /// <summary>
            /// Removes both registrations; the tests create Heard with using so this runs even when
            /// an assertion fails.
            /// </summary>
            public void Dispose() { Block.RemoveBlockDestroyListener(this); Block.RemoveBlockScoredListener(this); }
        }
    }
}
