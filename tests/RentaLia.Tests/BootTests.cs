using System.Linq;
using UnityEngine;
using Xunit;

namespace RentaLia.Tests
{
    public class BootTests
    {
        [Fact]
        public void BootReachesTheReadyTitleScreenSignedInAndConnected()
        {
            using (var game = Game.Boot())
            {
                var title = Host.GameContent.Title;
                Assert.False(title.loading.activeSelf);
                Assert.False(Object.FindObjectOfType<Bootup>().LoadingText.activeSelf);
                var loaded = AssetBundle.GetAllLoadedAssetBundles().Select(b => b.name).ToList();
                Assert.All(new[] { "menucommon", "title", "localization", "levelcommon", "global", "menus", "menus_scene", "inventory", "intro" },
                    b => Assert.Contains(b, loaded));
                Assert.True(PlayerInventory.Instance.IsReadyToUse);
                Assert.True(PlayerInventory.Instance.HasItem(Host.GameContent.Levels[0].gameObject));
                Assert.True(Game.RunUntil(() => game.Server.PlayerIds.Count == 1 && WCGameServer.Instance.IsConnected), "never connected");
                Assert.True(Game.RunUntil(() => StorePrice("bundle-diamonds-small") == "$0.99"), "purchasing never started");
                Assert.True(Game.RunUntil(() =>
                {
                    var logos = title.GetComponent<Animator>().GetCurrentAnimatorStateInfo(0);
                    return logos.IsName("Title") && logos.normalizedTime >= 1f;
                }, 300), "the logos never played to their end");
            }
        }

        /// A returning player whose save skips a level (1-3 owned, 1-2 not): boot fills the gap below the furthest level.
        [Fact]
        public void BootUnlocksALevelSkippedBelowTheFurthestOwnedOne()
        {
            using (var game = Game.Content())
            {
                BootWith("{\"version\":2,\"items\":[{\"amount\":1,\"ID\":\"level-1-3\"}]}");
                var owned = Host.GameContent.Levels.Select(l => PlayerInventory.Instance.HasItem(l.gameObject));
                Assert.Equal(new[] { true, true, true }, owned.Take(3));
                Assert.DoesNotContain(true, owned.Skip(3));
            }
        }

        /// A save from the first version loses its levels and keeps the rest; a save that can't be read is not written over at quit.
        [Fact]
        public void BootDropsTheLevelsOfAFirstVersionSaveAndQuitKeepsASaveItCouldNotRead()
        {
            using (var game = Game.Content())
            {
                BootWith("{\"version\":1,\"items\":[{\"amount\":1,\"ID\":\"level-1-3\"},{\"amount\":300,\"ID\":\"coins\"}]}");
                Assert.Equal(300, Coins.GetCoins());
                Assert.DoesNotContain(PlayerInventory.Instance.Items, i => i.ItemType.GetComponent<UniqueID>().ID == "level-1-3");

                // The next start finds the coins saved twice: the load fails, and quitting leaves the save as it was.
                const string twice = "{\"version\":2,\"items\":[{\"amount\":300,\"ID\":\"coins\"},{\"amount\":5,\"ID\":\"coins\"}]}";
                Host.GameContent.Build(game.Server.Url);
                BootWith(twice);
                Engine.Quit();
                Assert.Equal(twice, SecPlayerPrefs.SecurePlayerPrefs.GetString("PlayerInventory", ""));
            }
        }

        /// Boots the built content with this inventory save on the device, to the ready title screen.
        static void BootWith(string save)
        {
            SecPlayerPrefs.SecurePlayerPrefs.SetString("PlayerInventory", save);
            Host.GameContent.Boot();
            Assert.True(Game.RunUntil(Host.GameContent.TitleReady, 6000), "the title screen never got ready");
        }

        static string StorePrice(string bundleId) =>
            DataManager.Instance.LoadObjectSYNC<Bundle>(new UniqueIDRef { ID = bundleId }).GetLocalizedPrice();
    }
}
