/*
 * Drives the booted game through its title, intro and menus only with simulated clicks, drags and
 * key presses, then checks scene loads, menu state, saved options and energy. Each test boots its
 * own game in a using block, so it is disposed at the end of that test. Each step is awaited with
 * Game.RunUntil, whose false result fails the surrounding assert with the given message. ToMenus
 * and ToLevelSelect, from the statically imported Game, bring a test to the menus. The helpers at
 * the end add an Escape press, a horizontal swipe and a scene-loaded check.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.SceneManagement;
using Xunit;
using static RentaLia.Tests.Game;

namespace RentaLia.Tests
{
    /// The title screen, the intro and the menus scene, started as the host starts them.
    public class MenuTests
    {
        [Fact]
        public void FirstLaunchPlaysTheIntroThenLoadsTheFirstLevel()
        {
            using (var game = Game.Boot())
            {
                // Clicking Play on the title is the only input here. The intro's VideoPlayer
                // appearing is the sign that the intro ran, and level 1-1 then follows without the
                // menus scene loading in between.
                Assert.True(UIInput.Click(Host.GameContent.Title.playLabel));
                Assert.True(Game.RunUntil(() => Object.FindObjectOfType<UnityEngine.Video.VideoPlayer>() != null), "the intro never played");
                // Waiting for IsLoadingScenesCurrently to clear as well makes sure the whole load
                // sequence has finished, not just that the scene has appeared.
                Assert.True(Game.RunUntil(() => Loaded("Level 1-1") && !SceneLoader.Instance.IsLoadingScenesCurrently), "level 1-1 never loaded");
                Assert.False(Loaded(Host.GameContent.MenusScene));
                Assert.True(Options().IntroStoryWatched);
            }
        }

        [Fact]
        public void LaterLaunchOpensChapterSelectInTheMenusAndTheShadeClosesIt()
        {
            using (var game = Game.Boot())
            {
                var menus = ToMenus();
                // ToMenus arrives with Chapter Select as the current menu, and with no load still
                // running or intro scene present.
                Assert.Equal("Chapter Select", menus.menuStateMachine.currentMenu.name);
                Assert.False(SceneLoader.Instance.IsLoadingScenesCurrently);
                Assert.False(Loaded(Host.GameContent.IntroScene));

                Click(Find(menus.gameObject, "Shade"));
                // A null currentMenu means the menu state machine has no open menu after the shade
                // is tapped.
                Assert.True(Game.RunUntil(() => menus.menuStateMachine.currentMenu == null), "the shade left the menu open");
            }
        }

        [Fact]
        public void SwipingMovesBetweenChaptersAndOnlyAnUnlockedOneOpensLevelSelect()
        {
            using (var game = Game.Boot())
            {
                var menus = ToMenus();
                var select = (ChapterSelect)menus.menuStateMachine.currentMenu;
                var area = select.chapterSwipeArea.gameObject;
                // The middle panel of the swipe area is the chapter in focus, so its title shows
                // which chapter a swipe landed on.
                Assert.Equal("Chapter 1", Middle(area).titleLabel.text);

                // A drag of -300 (leftward) moves from chapter 1 to chapter 2.
                Swipe(area, -300);
                Assert.Equal("Chapter 2", Middle(area).titleLabel.text);
                Click(Middle(area).playButton);
                // The condition never holds, so RunUntil spends its full limit of 30. This gives a
                // locked chapter's play button time to open a menu wrongly before the check.
                Game.RunUntil(() => false, 30);
                Assert.Equal("Chapter Select", menus.menuStateMachine.currentMenu.name);

                Swipe(area, 300);
                Assert.Equal("Chapter 1", Middle(area).titleLabel.text);
                Click(Middle(area).playButton);
                // Only the unlocked chapter 1 leads on from Chapter Select.
                Assert.True(Game.RunUntil(() => menus.menuStateMachine.currentMenu is LevelSelect), "Level Select never opened");
                var levels = menus.menuStateMachine.currentMenu.GetComponentsInChildren<LevelPanel>();
                // Level Select lists 20 panels, numbered "1" to "20" in order.
                Assert.Equal(Enumerable.Range(1, 20).Select(i => i.ToString()), levels.Select(l => l.levelNumber.text));
                Assert.Equal("Chapter 1", Chapter.CurrentChapter.DisplayName);
            }
        }

        [Fact]
        public void PlayingALevelSpendsItsEnergyOrOpensTheRefillPopup()
        {
            using (var game = Game.Boot())
            {
                var menus = ToLevelSelect();
                var first = menus.menuStateMachine.currentMenu.GetComponentsInChildren<LevelPanel>()[0];
                int energy = Energy.GetEnergy(), cost = int.Parse(first.energyCost.text);

                // Moves energy to one below the first level's cost. For example, with energy 20
                // and cost 5 the adjustment is 5-1-20 = -16, leaving 4.
                Energy.AdjustEnergy(cost - 1 - energy);
                Click(first.playButton.gameObject);
                Assert.True(Game.RunUntil(() => menus.GetComponentInChildren<RefillEnergy>() != null), "the refill popup never opened");
                // Opening the refill popup costs nothing: the balance is still cost - 1.
                Assert.Equal(cost - 1, Energy.GetEnergy());

                // Restores the starting energy. In the example, 20 - 4 = 16 brings it back to 20.
                Energy.AdjustEnergy(energy - Energy.GetEnergy());
                Click(first.playButton.gameObject);
                Assert.True(Game.RunUntil(() => Loaded("Level 1-1") && !SceneLoader.Instance.IsLoadingScenesCurrently), "level 1-1 never loaded");
                // A successful play spends exactly the level's cost, so 20 - 5 = 15 in the
                // example.
                Assert.Equal(energy - cost, Energy.GetEnergy());
            }
        }

        [Fact]
        public void TheMenusEnergyRefillOffersTheAdWhichGrantsTheChaptersEnergy()
        {
            using (var game = Game.Boot())
            {
                var menus = ToMenus();
                // The refill offers the ad only with trusted server time; the offline-popup test
                // below shows the other branch.
                Assert.True(Game.RunUntil(() => WCGameServer.Instance.IsTimeStateOk), "no trusted server time");
                Energy.AdjustEnergy(-12);
                Click(Find(menus.gameObject, "Energy"));
                RefillEnergy refill = null;
                Assert.True(Game.RunUntil(() => (refill = menus.GetComponentInChildren<RefillEnergy>()) != null), "the refill popup never opened");
                WatchAdPanel ad = null;
                // The ad panel is found through the Popup that holds the refill. Its Animator's
                // "In" flag being set means it has animated in and can be clicked.
                Assert.True(Game.RunUntil(() => (ad = refill.GetComponentInParent<Popup>().GetComponentInChildren<WatchAdPanel>()) != null
                    && ad.GetComponent<Animator>().GetBool("In")), "no ad offered");
                Click(Find(ad.gameObject, "Watch"));
                // 8 is the balance left after the -12 adjustment, and 10 is chapter 1's grant from
                // the ad.
                Assert.True(Game.RunUntil(() => Energy.GetEnergy() == 8 + 10), "the ad gave not chapter 1's energy: " + Energy.GetEnergy());
            }
        }

        [Fact]
        public void BackKeyClosesOptionsThenLeavesLevelSelectThenAsksToQuit()
        {
            using (var game = Game.Boot())
            {
                var menus = ToLevelSelect();
                Click(Find(menus.gameObject, "Options Button"));
                Assert.True(Game.RunUntil(() => Object.FindObjectOfType<OptionsMenu>() != null));

                // Each Escape backs out one layer: first Options, then Level Select, and only from
                // Chapter Select does it open the quit popup.
                Escape();
                Assert.True(Game.RunUntil(() => Object.FindObjectOfType<OptionsMenu>() == null), "Options never closed");
                Assert.Equal("Level Select", menus.menuStateMachine.currentMenu.name);

                Escape();
                Assert.True(Game.RunUntil(() => menus.menuStateMachine.currentMenu.name == "Chapter Select"), "never went back to Chapter Select");
                Assert.Null(Object.FindObjectOfType<QuitGame>());

                Escape();
                QuitGame quit = null;
                Assert.True(Game.RunUntil(() => (quit = Object.FindObjectOfType<QuitGame>()) != null), "the quit popup never opened");
                Click(Find(quit.gameObject, "Quit"));
                // Engine.QuitRequested records that the game asked to quit.
                Assert.True(Game.RunUntil(() => Engine.QuitRequested), "Quit did not quit");
            }
        }

        [Fact]
        public void OptionsTogglesMusicAndSoundAndOpensCredits()
        {
            using (var game = Game.Boot())
            {
                var menus = ToMenus();
                Click(Find(menus.gameObject, "Options Button"));
                OptionsMenu options = null;
                // Reachable waits until the options can actually take clicks, not just until they
                // exist.
                Assert.True(Game.RunUntil(() => (options = Object.FindObjectOfType<OptionsMenu>()) != null && UIInput.Reachable(options.gameObject)));
                // Single requires exactly one AudioSource on the AudioManager playing the "menu
                // music" clip.
                var music = AudioManager.Instance.GetComponents<AudioSource>().Single(s => s.clip != null && s.clip.name == "menu music");

                Click(Find(options.gameObject, "Music"));
                Click(Find(options.gameObject, "Sound"));
                // Music off mutes that source, sound off sets the global AudioListener volume to
                // 0, and the musicOn indicator is hidden.
                Assert.True(Game.RunUntil(() => !Options().Music && !Options().Sound), "the toggles were not saved");
                Assert.True(music.mute);
                Assert.Equal(0f, AudioListener.volume);
                // global:: is needed because the statically imported Options() method hides the
                // Options type name.
                Assert.False(options.GetComponent<global::Options>().musicOn.activeSelf);

                Click(Find(options.gameObject, "Credits"));
                // The credits count as shown once any text in a Credits component reads
                // "CREDITS/DESIGN".
                Assert.True(Game.RunUntil(() => options.GetComponentsInChildren<Credits>().SelectMany(c => c.GetComponentsInChildren<TMPro.TextMeshProUGUI>())
                    .Any(t => t.text == "CREDITS/DESIGN")), "the credits never showed");
            }
        }

        [Fact]
        public void TappingTheEnergyBarWithUntrustedServerTimeOpensTheOfflinePopupCancelClosesItTheErrorIconReopensIt()
        {
            using (var game = Game.Boot())
            {
                var menus = ToMenus();
                Energy.AdjustEnergy(-5);
                // The player goes offline and moves the device clock on: nothing can confirm the time.
                game.Server.Dispose();
                GlobalTimer.DebugTimeOffset = 10;
                Click(Find(menus.gameObject, "Energy"));
                OffLinePopup offline = null;
                Assert.True(Game.RunUntil(() => (offline = menus.GetComponentInChildren<OffLinePopup>()) != null), "the offline popup never opened");
                // With untrusted time, the energy tap opens the offline popup in place of the
                // refill popup.
                Assert.Null(menus.GetComponentInChildren<RefillEnergy>());

                Click(Find(offline.gameObject, "Cancel"));
                Assert.True(Game.RunUntil(() => menus.GetComponentInChildren<OffLinePopup>() == null), "Cancel left the offline popup open");
                Click(Find(menus.gameObject, "Connection Error"));
                // After Cancel, the "Connection Error" icon in the menus is a second way to open
                // the same popup.
                Assert.True(Game.RunUntil(() => menus.GetComponentInChildren<OffLinePopup>() != null), "the connection-error icon opened nothing");
            }
        }

        [Fact]
        public void AContentUpdateOpensTheUpdatePopupAndYesAppliesIt()
        {
            using (var game = Game.Boot())
            {
                var menus = ToMenus();
                // Adds a "boot" bundle whose manifest lists "menus" with hash "2", so the check
                // sees newer content.
                Engine.AddBundle("boot", new TextAsset("[{\"name\":\"menus\",\"hash\":\"2\"}]"));
                // What WCGameServer's daily check does while the menus are open.
                menus.StartCoroutine(DLCChecker.DoCheckForDLC(menus));
                Assert.True(Game.RunUntil(DLCChecker.LastResultHasUpdate, 30), "the update was not seen");
                // DLCUpdateShow opens the popup once the check has found an update.
                menus.DLCUpdateShow();
                DLCUpdatePopup popup = null;
                Assert.True(Game.RunUntil(() => (popup = menus.GetComponentInChildren<DLCUpdatePopup>()) != null));

                Click(Find(popup.gameObject, "Yes"));
                // Applying the update unloads the menus scene, replaces the cached manifest with
                // the single new entry, and boots back to the title. The long 6000 limit allows
                // for that reboot.
                Assert.True(Game.RunUntil(() => !Loaded(Host.GameContent.MenusScene)), "the update was not applied");
                Assert.Equal("2", DataManager.CachedManifest.Single().hash);
                Assert.True(Game.RunUntil(Host.GameContent.TitleReady, 6000), "the game did not boot again after the update");
            }
        }

        // ---- helpers ----

        static bool Loaded(string scene) => SceneManager.GetSceneByName(scene).isLoaded;

        static void Escape()
        {
            // Press and release happen in separate steps so the key-down falls in exactly one
            // frame. The release lets the next Escape register as a new press.
            Engine.SetKey(KeyCode.Escape, true);
            Engine.Step();
            Engine.SetKey(KeyCode.Escape, false);
            Engine.Step();
        }

        static void Swipe(GameObject area, float dx)
        {
            // Dragging before the area can take input would not register, so the swipe first waits
            // until it is reachable.
            Assert.True(Game.RunUntil(() => UIInput.Reachable(area)));
            // Drags horizontally from (500, 300). For dx = -300 the drag ends at (200, 300), and
            // Drag's result must be true.
            Assert.True(UIInput.Drag(area, new Vector2(500, 300), new Vector2(500 + dx, 300)));
            // Waits out the full limit of 45 so the chapter panels settle before the caller reads
            // the middle one.
            Game.RunUntil(() => false, 45);
        }
    }
}
