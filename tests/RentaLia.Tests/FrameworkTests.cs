/*
 * Drives the framework through a booted game, touching it only by UI input and frame stepping
 * (Game.RunUntil, Engine.Run) before asserting on DataManager, SceneLoader, MenuManager and Popup
 * state. Each test sits in a using block, so disposal resets the engine and stops the loopback
 * server before the next test starts. Within a test, each wait comes before the asserts that
 * depend on it.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using Xunit;

namespace RentaLia.Tests
{
    /// The game's own framework as the started game uses it: DataManager, SceneLoader, Popup, LeftTabs.
    public class FrameworkTests
    {
        [Fact]
        public void BootLoadsTheBundlesAndResolvesRefsByTypeAndByList()
        {
            using (Game.Boot())
            {
                var data = DataManager.Instance;
                Assert.True(data.IsReady);
                // By type, subclasses included: the first-boot grants found every currency.
                Assert.Equal(200, Coins.GetCoins());
                Assert.Equal(20, Diamonds.GetDiamonds());
                // By list: one result per ref, in order, null where a ref resolves to nothing.
                var list = data.LoadObjectSYNC<ChapterList>(data.GetIDsByType<ChapterList>()[0]);
                // Appends one ref whose ID matches no loaded object, so a two-ref chapter list
                // gives three results, the last one null.
                var refs = list.chapterRefs.Concat(new[] { new UniqueIDRef { ID = "no-such-chapter" } }).ToList();
                var chapters = data.LoadObjectsSYNC<Chapter>(refs);
                // The expected names assume the chapter list holds exactly two refs, in this
                // order.
                Assert.Equal(new[] { "Chapter 1", "Chapter 2", null }, chapters.Select(c => c == null ? null : c.DisplayName));
                // An unloaded bundle's objects no longer resolve.
                data.UnloadBundle("inventory");
                // The first chapter lives in the "inventory" bundle, so it drops out of both the
                // ID listing and the load below.
                Assert.DoesNotContain(list.chapterRefs[0], data.GetIDsByType<Chapter>());
                Assert.Null(data.LoadObjectSYNC(list.chapterRefs[0], false));
            }
        }

        [Fact]
        public void MenusLoadCompletesOnlyOnceTheLastHoldIsReleased()
        {
            using (Game.Boot())
            {
                // Setting this before the tap sends the play label straight to the menus rather
                // than the intro story.
                PlayerInventory.Instance.FindItemDataByType<GameOptions>().IntroStoryWatched = true;
                UIInput.Click(Host.GameContent.Title.playLabel);
                MenuManager menus = null;
                // The assignment inside the condition captures the MenuManager once its scene has
                // loaded, allowing up to 3000 frames.
                Assert.True(Game.RunUntil(() => (menus = Object.FindObjectOfType<MenuManager>()) != null, 3000));
                // An extra hold is taken before the menus finish, so releasing MenuManager's own
                // hold cannot complete the load.
                SceneLoader.Instance.HoldLoad(true, "Other");
                // The first menu comes in and releases MenuManager's "Menu In": the menus stay frozen.
                Assert.True(Game.RunUntil(() => menus.menuStateMachine.currentMenu != null));
                // Stepping 30 frames shows that the freeze lasts rather than being a single-frame
                // state.
                Engine.Run(30);
                var animator = menus.menuStateMachine.GetComponent<Animator>();
                Assert.True(SceneLoader.Instance.IsLoadingScenesCurrently);
                Assert.Equal(0f, animator.speed);
                // Releasing the last hold completes loading within this call, since the asserts
                // below run without stepping a frame.
                SceneLoader.Instance.HoldLoad(false, "Other");
                Assert.False(SceneLoader.Instance.IsLoadingScenesCurrently);
                Assert.Equal(1f, animator.speed);
            }
        }

        [Fact]
        public void NotEnoughEnergyPopupSwitchesToBuyDiamondsAndPopsBack()
        {
            using (Game.Boot())
            {
                var menus = Game.ToMenus();
                // Adjusting by the negative count empties the balance (20 becomes 0), so the
                // refill cannot be afforded.
                Diamonds.AdjustDiamonds(-Diamonds.GetDiamonds());
                menus.NotEnoughEnergy();
                var popup = menus.GetComponentInChildren<Popup>();
                Assert.True(Game.RunUntil(() => popup.Active));
                var refill = popup.GetComponentInChildren<RefillEnergy>();
                // Kept so the image can be checked both after the switch and after the return.
                Sprite energyArt = popup.popupImage.Image.sprite;

                // Too few diamonds: the refill content gives way to Buy Diamonds.
                Assert.True(UIInput.Click(refill.transform.Find("Buy").gameObject));
                BuyDiamonds buy = null;
                // BuyDiamonds is captured here because Unity's overloaded == reports a destroyed
                // component as null, which lets the later wait detect its removal.
                Assert.True(Game.RunUntil(() => (buy = popup.GetComponentInChildren<BuyDiamonds>()) != null && popup.Active));
                Assert.False(refill.gameObject.activeSelf);
                Assert.NotEqual(energyArt, popup.popupImage.Image.sprite);

                // A touch beside the panel dismisses it, which brings the refill content back with its image.
                Assert.True(UIInput.Click(popup.gameObject));
                Assert.True(Game.RunUntil(() => buy == null && popup.Active));
                Assert.True(refill.gameObject.activeSelf);
                Assert.Equal(energyArt, popup.popupImage.Image.sprite);
            }
        }

        [Fact]
        public void PressingATabChangesTheMenuAndTheCurrentTabIsRefused()
        {
            using (Game.Boot())
            {
                var menus = Game.ToMenus();
                var machine = menus.menuStateMachine;
                var tabs = menus.leftTabs;
                Assert.Equal("Chapter Select", tabs.selectedTab.name); // synced to the first menu
                var crewTab = tabs.transform.Find("Crew Upgrades").gameObject;
                // Down and up are sent separately at the origin, so the press runs through the
                // tab's pointer handlers.
                Assert.True(UIInput.PointerDown(crewTab, Vector2.zero));
                UIInput.PointerUp(crewTab, Vector2.zero);
                Assert.True(Game.RunUntil(() => machine.currentMenu is CrewUpgrade));
                Assert.Equal(crewTab, tabs.selectedTab.gameObject);
                Assert.Equal("CREW UPGRADES", machine.menuTitle.text);

                var menu = machine.currentMenu;
                // A second press on the already selected tab must not start a transition: after 30
                // frames the same menu instance is still current.
                UIInput.PointerDown(crewTab, Vector2.zero);
                UIInput.PointerUp(crewTab, Vector2.zero);
                Engine.Run(30);
                Assert.Same(menu, machine.currentMenu);
            }
        }
    }
}
