using System;
using System.IO;
using System.Linq;
using System.Threading;
using UnityEngine;
using UnityEngine.EventSystems;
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

        public static GameOptions Options() => PlayerInventory.Instance.FindItemDataByType<GameOptions>();

        public static UniqueIDRef Id(string id) => new UniqueIDRef { ID = id };

        public static GameObject Find(GameObject root, string name) =>
            root.GetComponentsInChildren<Transform>().First(t => t.name == name).gameObject;

        /// A tap once touch is open (menu transitions, popups and ads block it), then the frames a squish button takes.
        public static void Click(GameObject go)
        {
            Assert.True(RunUntil(() => UIInput.Reachable(go)), go.name + " never became reachable");
            Assert.True(UIInput.Click(go));
            RunUntil(() => false, 15);
        }

        /// Taps the open level tutorial's Dismiss and waits for its close animation to close it.
        public static void DismissTutorial(Manager m)
        {
            Click(Find(m.hud.popupObj, "Dismiss"));
            Assert.True(RunUntil(() => m.hud.popupObj == null || !m.hud.popupObj.GetComponent<InGameTutorial>()), "the tutorial never closed");
        }

        /// From the ready title to the menus, the intro already watched.
        public static MenuManager ToMenus()
        {
            Options().IntroStoryWatched = true;
            Assert.True(UIInput.Click(Host.GameContent.Title.playLabel));
            return InMenus();
        }

        /// Until the menus are in, loaded and open to touch.
        public static MenuManager InMenus()
        {
            MenuManager menus = null;
            Assert.True(RunUntil(() => (menus = UnityEngine.Object.FindObjectOfType<MenuManager>()) != null && menus.menuStateMachine.currentMenu != null
                && !SceneLoader.Instance.IsLoadingScenesCurrently && UIInput.Reachable(menus.gameObject), 1200), "the menus never opened");
            return menus;
        }

        /// The centred chapter panel of Chapter Select's swipe area (drawn last).
        public static ChapterPanel Middle(GameObject area) => area.transform.GetChild(area.transform.childCount - 1).GetComponent<ChapterPanel>();

        /// From the ready title (or the open menus) to chapter 1's Level Select, through Chapter Select's Play.
        public static MenuManager ToLevelSelect(MenuManager menus = null)
        {
            menus = menus ?? ToMenus();
            if (!(menus.menuStateMachine.currentMenu is LevelSelect))
                Click(Middle(((ChapterSelect)menus.menuStateMachine.currentMenu).chapterSwipeArea.gameObject).playButton);
            Assert.True(RunUntil(() => menus.menuStateMachine.currentMenu is LevelSelect && UIInput.Reachable(menus.gameObject)), "Level Select never opened");
            return menus;
        }

        /// Plays level n of chapter 1 as the player does, from the ready title through its Level Select panel (the game spends
        /// its energy); the levels up to it are owned first, as a player who has come that far. Returns the started level's Manager.
        public static Manager Play(int levelNumber)
        {
            foreach (var level in Host.GameContent.Levels.Take(levelNumber)) if (!PlayerInventory.Instance.HasItem(level.gameObject)) PlayerInventory.Instance.AddItem(level.gameObject, 1);
            var panel = ToLevelSelect(Host.GameContent.Title != null ? null : InMenus()).menuStateMachine.currentMenu.GetComponentsInChildren<LevelPanel>()[levelNumber - 1];
            bool started = false;
            Action onStart = () => started = true;
            Manager.onLevelStart += onStart;
            try
            {
                Click(panel.playButton.gameObject);
                Assert.True(RunUntil(() => started, 3000), "level " + levelNumber + " never started");
            }
            finally { Manager.onLevelStart -= onStart; }
            return Manager.Instance;
        }

        /// Collects what the game logs while in use.
        public sealed class Logs : IDisposable
        {
            readonly Action<LogType, string> previous = Engine.LogHandler;
            readonly System.Collections.Generic.List<string> lines = new System.Collections.Generic.List<string>();

            public Logs() => Engine.LogHandler = (t, m) => { lock (lines) lines.Add(m); previous?.Invoke(t, m); };
            public bool Has(string text) { lock (lines) return lines.Any(l => l.Contains(text)); }
            public string[] Lines { get { lock (lines) return lines.ToArray(); } }
            public void Dispose() => Engine.LogHandler = previous;
        }

        public void Dispose()
        {
            Engine.Reset();
            Server.Dispose();
        }
    }
}
