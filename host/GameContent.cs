// The content the game's scenes and asset bundles would hold, built into the engine stand-in (placeholder art).
using System;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Object = UnityEngine.Object;

namespace Host
{
    /// <summary>
    /// Builds in code every prefab, scene and bundle the game's loaders ask for. Build fills the
    /// static registries (s_bundles, Levels, LevelCommonScenes, s_crew, s_storeBundles, s_menus,
    /// and the s_ fields for currencies, materials and rewards). It also hands the engine scene
    /// builders as delegates that run later and read those registries then. So a scene builder sees
    /// everything Build made, including store bundles added after BuildInventory. Boot then loads
    /// the boot scene, and TitleReady reports when the title can be used.
    /// </summary>
    public static class GameContent
    {
        /// <summary>
        /// Each scene's name doubles as its UniqueIDRef ID (Ref(GlobalScene), Ref(MenusScene),
        /// Ref(IntroScene)), the same form SceneLoader uses when it builds a reference from
        /// testLevelScene. Renaming one of these renames both the scene and every reference to it.
        /// </summary>
        public const string BootScene = "bootup", GlobalScene = "Global", MenusScene = "Menus", IntroScene = "Intro";
        /// <summary>
        /// Every level scene is registered in this bundle: both story chapters and both break-box
        /// chapters. Each chapter's levelsAssetBundle names it, so SceneLoader.LoadLevel loads this
        /// bundle before a level's scenes whenever Chapter.CurrentChapter is set.
        /// </summary>
        public const string ChapterBundle = "chapter1";

        /// Bootup's bundles, in the order it loads them, plus the boot manifest and the chapter's level bundle.
        static readonly string[] Bundles =
        {
            "menucommon", "fonts2", "title", "localization", "music", "sfx", "effects", "character", "structures",
            "unassigned", "levelcommon", "global", "menus", "menus_scene", "levelcommonscenes", "inventory", "intro", ChapterBundle,
        };

        /// The crew (PlayerThrowable data prefabs); the first is granted on first boot.
        public static IReadOnlyList<PlayerThrowable> Crew => s_crew;
        /// The levels of the chapter built by Build (data prefabs, in chapter order).
        public static readonly List<LevelDataObject> Levels = new List<LevelDataObject>();
        /// Common level scenes (manager, HUD...) the SceneLoader loads with every level; the level builder fills it.
        public static readonly List<UniqueIDRef> LevelCommonScenes = new List<UniqueIDRef>();

        /// <summary>
        /// Maps a bundle name to the prefabs Prefab put in it. Build creates a key only for the
        /// names in Bundles, so a Prefab call with any other bundle name throws
        /// KeyNotFoundException.
        /// </summary>
        static readonly Dictionary<string, List<Object>> s_bundles = new Dictionary<string, List<Object>>();
        /// <summary>
        /// Kept from Build for BuildGlobalScene, which runs only when the Global scene is built and
        /// uses it as both the server URL and the auth URL.
        /// </summary>
        static string s_serverUrl;

        /// Resets the engine and the game's static state, then registers the boot scene, the bundles and their scenes.
        public static void Build(string serverUrl)
        {
            // Resetting comes first. The engine and the game's statics return to start-up state
            // before any object is made, so a second Build in the same process starts from the
            // state a fresh app start has.
            Engine.Reset();
            ResetStatics();
            s_serverUrl = serverUrl;
            // The registries are cleared for the same reason. Levels matters most: BuildLevelScene
            // numbers a level by its position in it, and the crew unlocks read Levels[5] to
            // Levels[8], so levels left over from an earlier run would sit in front and shift
            // both.
            s_bundles.Clear();
            Levels.Clear();
            foreach (var b in Bundles) s_bundles[b] = new List<Object>();
            // The JSON holds the two keys Metrics.Configure reads. With batch_size 20, LogEvent
            // sends once 20 events are queued. With flush_seconds 60, it also sends on the first
            // event logged 60 seconds or more after the last send. A high-priority event still
            // sends at once.
            Engine.AddResource("MetricsConfig", new TextAsset("{\"batch_size\":20,\"flush_seconds\":60}"));
            // Metrics.ArtemisEndpoint trims any trailing '/' from this base and appends '/' and
            // the escaped game id, so a game id g gives serverUrl + "/metrics/g". The base here is
            // never empty, so after Build ArtemisEndpoint never returns the empty string.
            RentaLia.BI.Metrics.EndpointBaseUrl = serverUrl + "/metrics";
            // The keys are term names, not the text shown. Components are given the term name
            // (title.privacyPolicyURL, supportURLTerm, moreGamesURLTerm, shareURLTerm,
            // shareDescriptionTerm) and look the value up, so a key renamed here must also be
            // renamed where it is assigned.
            I2.Loc.LocalizationManager.AddTranslation("PrivacyPolicyURL", "https://privacy.example/");
            I2.Loc.LocalizationManager.AddTranslation("SupportURL", "https://support.example/");
            I2.Loc.LocalizationManager.AddTranslation("MoreGamesURL", "https://games.example/[PLATFORM]?source=[SOURCE]&id=[AD_ID]");
            I2.Loc.LocalizationManager.AddTranslation("ShareURL", "https://share.example/game");
            I2.Loc.LocalizationManager.AddTranslation("ShareDescription", "Chapter {0} level {1}: {2} points, {3} stars");

            // The order is required. BuildMaterials sets s_wood, s_glass and s_explosive, which
            // the crew balls and towers use. BuildInventory sets the currencies, s_crew, Levels,
            // s_storeBundles and s_boxRewards, which BuildLevelContent, BuildBreakBoxLevels and
            // BuildMenus read. BuildPopups, inside BuildMenus, finds the diamonds_small bundle
            // with First, which throws if BuildInventory has not added it.
            BuildMaterials();
            BuildInventory();
            BuildLevelContent();
            BuildBreakBoxLevels();
            BuildTitle();
            BuildMenus();
            // The boot scene is given no bundle, so it can load before any bundle has. Global,
            // Menus, Intro and the level scenes each name the bundle they belong to.
            Engine.AddScene(null, BootScene, BuildBootScene);
            Engine.AddScene("global", GlobalScene, BuildGlobalScene);
            Engine.AddScene("menus_scene", MenusScene, BuildMenusScene);
            Engine.AddScene("intro", IntroScene, BuildIntroScene);

            // Each bundle is registered with the prefabs collected for it, in the order Prefab
            // added them. Names in Bundles that got no prefabs (fonts2, localization, music...)
            // are registered with an empty array.
            foreach (var pair in s_bundles) Engine.AddBundle(pair.Key, pair.Value.ToArray());
            // The manifest is a JSON array with one entry per name in Bundles, eighteen in all,
            // every one with hash "1". The first is {"name":"menucommon","hash":"1"}. Names are
            // pasted in without escaping, so they must stay plain. The manifest goes in its own
            // bundle "boot", which is not in Bundles and so does not list itself.
            var manifest = string.Join(",", Bundles.Select(b => "{\"name\":\"" + b + "\",\"hash\":\"1\"}"));
            Engine.AddBundle("boot", new TextAsset("[" + manifest + "]"));
        }

        /// Loads the boot scene, as the player starting the app.
        public static void Boot() => SceneManager.LoadScene(BootScene);

        /// <summary>
        /// Searches the loaded scenes for a TitleScreen, so it is null while none exists.
        /// </summary>
        public static TitleScreen Title => Object.FindObjectOfType<TitleScreen>();

        /// True once Bootup has finished and the title screen shows its play label.
        public static bool TitleReady()
        {
            var t = Title;
            // ResetStatics leaves IsBooting false, so the title's presence and its active play
            // label are what keep this false before the title shows. playLabel is the Play button
            // BuildTitle wires to GoToMenu.
            return t != null && !Bootup.IsBooting && t.playLabel.activeSelf;
        }

        /// Static fields a fresh app start would have at their initial values.
        static void ResetStatics()
        {
            MenuStateMachine.menuPrefabs = null;
            MenuStateMachine.RememberCurrentMenu = true;
            // These four are private static fields reached by reflection. GetField returns null
            // for a name that no longer exists, and SetValue then throws NullReferenceException,
            // so the names must track MenuStateMachine.
            foreach (var field in new[] { "previousMenuName", "previousParameters", "currentMenuName", "currentParameters" })
                typeof(MenuStateMachine).GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).SetValue(null, null);
            MenuManager.startingMenu = "Chapter Select";
            MenuManager.menuParameters = null;
            MenuManager.loadLastMenuOnStart = false;
            ChapterSelect.lastSelectedChapter = default;
            Chapter.CurrentChapter = null;
            // TitleReady reads IsBooting, so a value left true by an earlier run would keep
            // TitleReady false if it were not reset here.
            Bootup.IsBooting = false;
            WCGameServer.AutoBeginServer = true;
            GlobalTimer.DebugTimeOffset = 0;
            AuthClientManager_visible(false);
            // The level's static events and listener lists, which a level's objects leave on OnDestroy, and the box rewards' caches.
            foreach (var (type, field) in new[] { (typeof(Manager), "onLevelStart"), (typeof(GameLevelEvictionTarget), "onEvicted"),
                (typeof(DestructibleStructure.DestructibleTower), "onBlockLoosened"), (typeof(DestructibleStructure.Block), "blockDestroyListeners"),
                (typeof(DestructibleStructure.Block), "blockScoredListeners"), (typeof(BreakBoxRewardAdditionalBall), "ballList"),
                (typeof(BreakBoxRewardsConfig), "sortedRarities") })
            {
                // Each name must exist on its type, in any access: a missing one leaves f null and
                // the next line throws.
                var f = type.GetField(field, System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic);
                // A non-array list is emptied in place, so anything holding that same list still
                // sees it, now with Count 0. Anything else is set to null: an array, a cache
                // object, or an event or delegate field, which loses every handler.
                if (f.GetValue(null) is System.Collections.IList list && !(list is Array)) list.Clear(); else f.SetValue(null, null);
            }
        }

        /// <summary>
        /// AuthClientManager is found by name in the RentaLia assembly, as in BuildBootScene.
        /// GetField without binding flags sees only public fields, and passing null as the target
        /// works only for a static one.
        /// </summary>
        static void AuthClientManager_visible(bool v) =>
            Type.GetType("AuthClientManager, RentaLia").GetField("visible").SetValue(null, v);

        // ---- helpers ----

        static UniqueIDRef Ref(string id) => new UniqueIDRef { ID = id };
        /// <summary>
        /// Converts through UniqueIDRef's implicit operator from UniqueID. An object with no
        /// UniqueID gives a reference with a null ID, which tests false as a bool, instead of
        /// failing here.
        /// </summary>
        static UniqueIDRef Ref(Component c) => c.GetComponent<UniqueID>();

        /// <summary>
        /// Makes a prefab with a RectTransform. A null id leaves it without a UniqueID, so Ref
        /// cannot name it and only a field set directly reaches it. A null bundle keeps it out of
        /// every bundle, as for the templates held only by other prefabs' fields.
        /// </summary>
        static GameObject Prefab(string bundle, string name, string id)
        {
            var go = Engine.NewPrefab(name);
            go.AddComponent<RectTransform>();
            if (id != null) go.AddComponent<UniqueID>().ID = id;
            if (bundle != null) s_bundles[bundle].Add(go);
            return go;
        }

        /// <summary>
        /// SetParent with worldPositionStays false keeps the child's local position, rotation and
        /// scale as they are, so any localPosition set after a Child call is relative to the
        /// parent.
        /// </summary>
        static GameObject Child(GameObject parent, string name)
        {
            var go = new GameObject(name);
            go.AddComponent<RectTransform>();
            if (parent != null) go.transform.SetParent(parent.transform, false);
            return go;
        }

        /// <summary>
        /// Shorthand for a named child carrying one component, returned so the caller can set its
        /// fields.
        /// </summary>
        static T Add<T>(GameObject parent, string name) where T : Component => Child(parent, name).AddComponent<T>();

        /// <summary>
        /// Every sprite is a 64 by 64 texture with its pivot in the middle. The name is only on the
        /// texture, so two sprites made with the same name are still separate objects.
        /// </summary>
        static Sprite Art(string name) => Sprite.Create(new Texture2D(64, 64) { name = name }, new Rect(0, 0, 64, 64), new Vector2(0.5f, 0.5f));
        /// <summary>
        /// A one-second clip: 44100 samples, one channel, 44100 samples a second, not streamed.
        /// </summary>
        static AudioClip Sound(string name) => AudioClip.Create(name, 44100, 1, 44100, false);
        /// <summary>
        /// Creates the asset and lets the caller fill it before anything else sees it, as with the
        /// FontColour presets, the wind template and the tier config.
        /// </summary>
        static T Scriptable<T>(Action<T> fill) where T : ScriptableObject { var s = ScriptableObject.CreateInstance<T>(); fill(s); return s; }

        /// <summary>
        /// Gives the object an Animator whose controller lists one clip per name, each 0.25 seconds
        /// long unless the caller changes it (the title's clip becomes 2 seconds, the coin
        /// doubler's 1.25). That 0.25 equals the default time of an AnimationEvents event.
        /// </summary>
        static Animator Anim(GameObject go, params string[] clips)
        {
            var a = go.AddComponent<Animator>();
            a.runtimeAnimatorController = new RuntimeAnimatorController
            {
                animationClips = clips.Select(c => new AnimationClip { name = c, length = 0.25f }).ToArray(),
            };
            return a;
        }

        static TextMeshProUGUI Label(GameObject parent, string name, string text = "")
        {
            var l = Add<TextMeshProUGUI>(parent, name);
            l.text = text;
            return l;
        }

        /// A squish button as the menus use them; onClick is wired as the editor would (kept by Instantiate).
        static SquishButton Button(GameObject parent, string name, UnityAction onClick)
        {
            var go = Child(parent, name);
            go.AddComponent<Image>();
            Anim(go, "Normal");
            var b = go.AddComponent<SquishButton>();
            b.clickSound = Sound("click");
            // A null onClick leaves the button with no listener, as with View Back, whose
            // listeners are added later. Persistent listeners run in the order they are added.
            if (onClick != null) b.onClick.AddPersistentListener(onClick);
            return b;
        }

        /// <summary>
        /// Three Images named Star 1 to Star 3 under the given parent, returned in that order.
        /// LevelPanel's unlockedObjects finds their shared parent from the first one.
        /// </summary>
        static Image[] Stars(GameObject parent) =>
            Enumerable.Range(1, 3).Select(i => Add<Image>(parent, "Star " + i)).ToArray();

        /// An inventory item granted on first boot (acquisition: the player does not have it yet).
        static InventoryItemRequirements Grant(GameObject item, int amount)
        {
            // Item adds the PlayerInventoryItemType (or subclass) before calling this, so the
            // GetComponent below finds it. The requirement points the item at itself. An amount of
            // 0, as for the break boxes, still adds the requirement.
            var r = item.AddComponent<InventoryItemRequirements>();
            r.amountGained = amount;
            r.acquisitionRequirements.Add(new InventoryRequirement
            {
                requiredItem = item.GetComponent<PlayerInventoryItemType>(),
                condition = InventoryRequirement.Condition.NotFound,
            });
            return r;
        }

        /// <summary>
        /// The price's currency is named in one of two ways: by a component, whose object's
        /// UniqueID is used, or by an ID string, for items such as "starter-pack" or "coin-doubler"
        /// that are made elsewhere in Build.
        /// </summary>
        static Price Cost(int amount, Component currency) => new Price { amount = amount, currencyRef = Ref(currency) };
        static Price Cost(int amount, string currencyId) => new Price { amount = amount, currencyRef = Ref(currencyId) };

        /// Stands in for the animation events of an Animator's clips: when a parameter turns on (or, with none, once
        /// the object has started) and the clip's time has passed at non-zero speed (in the animator's update mode's
        /// time), the method is sent to the object.
        public class AnimationEvents : MonoBehaviour
        {
            /// <summary>
            /// With parameter null, the event fires once, time seconds after the object starts, and
            /// never again. With trigger true, the parameter is a trigger reset after firing, so
            /// the event fires again each time it is set. time defaults to the 0.25 seconds Anim
            /// gives each clip.
            /// </summary>
            [Serializable]
            public class Event { public string parameter; public bool trigger; public string method; public float time = 0.25f; }
            public List<Event> events = new List<Event>();
            /// <summary>
            /// Seconds each pending event has waited. An entry exists only while that event is
            /// counting.
            /// </summary>
            readonly Dictionary<Event, float> m_running = new Dictionary<Event, float>();
            /// <summary>
            /// Non-trigger events that have fired. An entry is removed when the event's parameter
            /// turns off, so a bool that goes off and on again fires its event once more.
            /// </summary>
            readonly HashSet<Event> m_done = new HashSet<Event>();

            /// <summary>
            /// Runs after every Update of the frame, so a parameter set during Update is seen in
            /// the same frame.
            /// </summary>
            void LateUpdate()
            {
                // Every Events call in this class is made on an object that already has an
                // Animator from Anim or HudPrefab.
                var anim = GetComponent<Animator>();
                // Iterates over a copy, so a message handler that changes events does not break
                // the loop.
                foreach (var e in events.ToArray())
                {
                    // A parameter that is off drops any count and any done mark. For example, the
                    // fire tutorial's bool Out turning off re-arms its event, so Out turning on
                    // again sends CloseAnimDone again.
                    if (e.parameter != null && !anim.GetBool(e.parameter)) { m_done.Remove(e); m_running.Remove(e); continue; }
                    // Done events and a stopped animator (speed 0) add no time. m_running keeps
                    // its value, so counting resumes where it stopped.
                    if (m_done.Contains(e) || anim.speed == 0f) continue;
                    // With unscaled time, the pause screen and the energy-use effect, both set to
                    // UnscaledTime, still count and fire their events while the game's time is
                    // paused.
                    float dt = anim.updateMode == AnimatorUpdateMode.UnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime;
                    // The first frame an event is seen stores 0, not dt, so counting starts from
                    // that frame. At 60 frames a second (dt about 0.0167), the default 0.25 is
                    // reached about fifteen frames later.
                    float t = m_running.TryGetValue(e, out var v) ? v + dt : 0f;
                    if (t < e.time) { m_running[e] = t; continue; }
                    m_running.Remove(e);
                    // A trigger is reset, so its event waits for the next set. A bool or
                    // parameterless event is marked done instead. Example: the crew unlock's two
                    // events on Trigger reach 0.25 in the same frame. MidAnim fires and is marked
                    // done, then Done fires and resets Trigger, which clears MidAnim's mark on the
                    // next frame.
                    if (e.trigger) anim.ResetTrigger(e.parameter); else m_done.Add(e);
                    // SendMessage calls the named method on every component of this object that
                    // has one, for example CloseAnimDone on FireTutorial or RestoreRotation on the
                    // camera's scripts.
                    SendMessage(e.method);
                }
            }
        }

        /// <summary>
        /// Turns each tuple into an event with the default 0.25 seconds. Events that become due
        /// together fire in the order listed here, in the same frame.
        /// </summary>
        static void Events(GameObject go, params (string parameter, bool trigger, string method)[] events)
        {
            var a = go.AddComponent<AnimationEvents>();
            foreach (var e in events) a.events.Add(new AnimationEvents.Event { parameter = e.parameter, trigger = e.trigger, method = e.method });
        }

        // ---- boot scene ----

        static void BuildBootScene()
        {
            // The boot canvas with its LOADING label, which Bootup receives as LoadingText.
            var canvas = Child(null, "Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<GraphicRaycaster>();
            var loading = Label(canvas, "Loading Text", "LOADING");

            var bootup = new GameObject("Bootup").AddComponent<Bootup>();
            // Bootup's references: the Global scene by its name, and the title prefab by the
            // "title-screen" ID that BuildTitle gives it.
            bootup.globalScene = Ref(GlobalScene);
            bootup.titleScreenRef = Ref("title-screen");
            bootup.canvas = canvas.transform;
            bootup.LoadingText = loading.gameObject;

            var auth = new GameObject("AuthClient");
            auth.AddComponent<AuthClientPlugin>();
            // The manager is added by its Type, found by name in the RentaLia assembly, which is
            // the same lookup AuthClientManager_visible uses.
            auth.AddComponent(Type.GetType("AuthClientManager, RentaLia"));
        }

        // ---- title (bundle "title") and intro ----

        static void BuildTitle()
        {
            // The title prefab sits in the "title" bundle, and its ID "title-screen" is what
            // Bootup.titleScreenRef points at.
            var go = Prefab("title", "Title", "title-screen");
            var anim = Anim(go, "Title");
            // The title's one clip is lengthened from Anim's 0.25 to 2 seconds.
            anim.runtimeAnimatorController.animationClips[0].length = 2f;
            var title = go.AddComponent<TitleScreen>();
            title.loading = Child(go, "Loading");
            var play = Child(go, "Play");
            play.AddComponent<Image>();
            // A plain UI button, without the squish animation and click sound that the Button
            // helper gives the menus' buttons.
            play.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(title.GoToMenu);
            title.playLabel = play;
            var privacy = Child(go, "Privacy Policy");
            privacy.AddComponent<Image>();
            privacy.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(title.PrivacyPolicy);
            // A term name, looked up in the localization data. Build adds the PrivacyPolicyURL
            // term.
            title.privacyPolicyURL = "PrivacyPolicyURL";
            title.music = Sound("title music");
            title.IntroStoryScene = Ref(IntroScene);
        }

        static void BuildIntroScene()
        {
            // Tagged MainCamera so that Camera.main finds it in the intro scene.
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            cam.AddComponent<IntroStory>().musicToPlayAfter = Sound("menu music");
        }

        // ---- global scene ----

        static void BuildGlobalScene()
        {
            // The Global scene holds the game-wide services. SceneLoader unloads only the scenes
            // it loaded itself, so everything here outlives menu and level swaps.
            var inv = new GameObject("PlayerInventory");
            inv.AddComponent<PlayerInventory>();
            var types = inv.AddComponent<InventoryTypes>();
            // s_coins, s_energy and s_diamonds are set by BuildInventory during Build, which runs
            // before this builder does.
            types.gold = s_coins.gameObject;
            types.energy = s_energy.gameObject;
            types.diamonds = s_diamonds.gameObject;

            var loader = new GameObject("SceneLoader").AddComponent<SceneLoader>();
            loader.menusScene = Ref(MenusScene);
            // ToArray copies the list as it is when the Global scene is built; BuildLevelContent
            // filled it with the one Level Common scene. SceneLoader.LoadLevel loads these after
            // the level's own scene, and then makes the first scene name it resolved active,
            // normally the level's.
            loader.levelCommonScenes = LevelCommonScenes.ToArray();

            new GameObject("GlobalTimer").AddComponent<GlobalTimer>();
            new GameObject("AudioManager").AddComponent<AudioManager>();

            var server = new GameObject("GameServer");
            var wc = server.AddComponent<WCGameServer>();
            wc.AllowConnect = true;
            wc.PopupRef = Ref("popup");
            wc.DLCUpdatePopupRef = Ref("popup-dlc-update");
            // A single production entry, with serverURL and authURL both set to the URL given to
            // Build.
            server.AddComponent<BriraTorServer>().ServerInfos.Add(new BriraTorServer.ServerConnectionInfo
            {
                serverType = BriraTorServer.ServerType.Production, serverURL = s_serverUrl, authURL = s_serverUrl,
            });

            // The handler gets a copy of every store bundle made during Build: the two from
            // BuildInventory and the six from BuildStoreMenu.
            new GameObject("IAP").AddComponent<UnityIAP.UnityIAPHandler>().bundles = s_storeBundles.ToList();
            var ads = new GameObject("Ads");
            ads.AddComponent<AdSupport>();
            ads.AddComponent<ads.UnityAdManager>();
            ads.AddComponent<AdDataRequester>();
            BuildMaterialTypes();
            var facebook = new GameObject("Facebook").AddComponent<FacebookManager>();
            facebook.shareURLTerm = "ShareURL";
            facebook.shareTitleTerm = "ShareTitle";
            facebook.shareDescriptionTerm = "ShareDescription";
            // One notification type whose ID, "energy", equals WCNotifications.EnergyCategory, the
            // category under which it schedules and cancels the energy-full notification.
            var notifications = new GameObject("Notifications").AddComponent<QuadaLor.SOLVEDEXNotificationManager>();
            notifications.notificationsConfig = new[] { new QuadaLor.SOLVEDEXNotificationManager.NotificationType
            {
                ID = "energy", mode = QuadaLor.SOLVEDEXNotificationManager.NotificationType.MODE.ALWAYS_OVERWRITE,
            } };
        }

        // ---- inventory items (bundle "inventory") ----

        static Coins s_coins;
        static Diamonds s_diamonds;
        static Energy s_energy;
        static readonly List<PlayerThrowable> s_crew = new List<PlayerThrowable>();
        static readonly List<Bundle> s_storeBundles = new List<Bundle>();

        /// <summary>
        /// Every inventory item goes in the "inventory" bundle, with its name as DisplayName.
        /// granted -1 (the default) makes no grant, and 0 or more adds a first-boot grant of that
        /// amount. The break boxes, for example, pass 0.
        /// </summary>
        static T Item<T>(string name, string id, int granted = -1) where T : PlayerInventoryItemType
        {
            var go = Prefab("inventory", name, id);
            var item = go.AddComponent<T>();
            item.DisplayName = name;
            if (granted >= 0) Grant(go, granted);
            return item;
        }

        /// <summary>
        /// A currency is an item with a small and a large icon. The granted amount is its
        /// first-boot balance: 200 coins, 20 diamonds, 20 energy, 0 of each break box.
        /// </summary>
        static T Currency<T>(string name, string id, int granted) where T : CurrencyBase
        {
            var c = Item<T>(name, id, granted);
            c.icon = Art(name + " icon");
            c.iconLarge = Art(name + " icon large");
            return c;
        }

        /// <summary>
        /// Each call adds a separate UpgradesData with the same values to its object. The crew,
        /// wind resistance and the environment blocks all use it.
        /// </summary>
        static UpgradesData Upgrades(GameObject go)
        {
            var u = go.AddComponent<UpgradesData>();
            u.upgradeThresholds = new[] { 2, 5, 8 };
            u.upgradeMax = 10;
            u.upgradeScoreIncrease = 100;
            u.upgradeEnergyIncrease = 5;
            u.scoreForNotShooting = 500;
            u.ballWindResistanceMax = 0.9f;
            // Ten coin prices at 50 times the level: 50, 100, ... 500, so level 3 costs 150.
            // Prices is called once per field, so each field gets its own array and changing one
            // leaves the others.
            Price[] Prices() => Enumerable.Range(1, 10).Select(i => Cost(50 * i, s_coins)).ToArray();
            u.windUpgradePrices = Prices(); u.luckUpgradePrices = Prices(); u.powerUpgradePrices = Prices();
            u.specialUpgradePrices = Prices(); u.frequencyUpgradePrices = Prices();
            return u;
        }

        static void BuildInventory()
        {
            // Two state items, each granted once at first boot.
            Item<PlayerInventoryItemType>("Game Options", "game-options", 1).gameObject.AddComponent<GameOptions>();
            Item<PlayerInventoryItemType>("Saved Level States", "saved-level-states", 1).gameObject.AddComponent<LevelSerializer.SavedLevelStates>();

            // The currencies are made here, before anything priced or rewarded in them. Upgrades
            // below reads s_coins, and later builders read all three.
            s_coins = Currency<Coins>("Coins", "coins", 200);
            s_diamonds = Currency<Diamonds>("Diamonds", "diamonds", 20);
            // Wind resistance is an item with its own upgrades. Its ID is the one
            // s_energy.windResistanceRef and the environment menu's windResistanceRef name, and
            // its powerUpRef names the Wind Boost that BuildBreakBoxItems makes.
            var wind = Item<PlayerInventoryItemType>("Wind Resistance", "wind-resistance", 1).gameObject;
            var resistance = wind.AddComponent<WindResistance>();
            resistance.upgradesData = Upgrades(wind);
            resistance.powerUpRef = Ref("power-up-wind");
            s_energy = Currency<Energy>("Energy", "energy", 20);
            s_energy.baseMaxAmount = 20;
            s_energy.minutesPerEnergy = 3;
            s_energy.windResistanceRef = Ref("wind-resistance");
            // One break-box currency per Rarity value, each starting at 0, which AllowZero
            // permits. Its ID is "break-box-" plus the value's name in lower case. The store's
            // Rare Break Box reward, "break-box-rare", relies on that form.
            foreach (var rarity in (BreakBoxCurrency.RarityTier.Rarity[])Enum.GetValues(typeof(BreakBoxCurrency.RarityTier.Rarity)))
            {
                var box = Currency<BreakBoxCurrency>(rarity + " Break Box", "break-box-" + rarity.ToString().ToLower(), 0);
                box.AllowZero = true;
                // percentageToSpawn falls with the enum value n as 40 / (n + 1): n 0 gives 40, n 1
                // gives 20, n 2 about 13.3, n 3 gives 10.
                box.rarity = new BreakBoxCurrency.RarityTier { rarityId = rarity, percentageToSpawn = 40f / (1 + (int)rarity), hudIcon = Art("box"), hudIconLg = Art("box"), sizeScale = 1f, modelPrefab = BoxModel() };
            }

            // Cleared before the loop because CrewBall's CLUSTER case reads s_crew[0], which
            // exists only once the first member has been added. So BallType's value 0 must not be
            // CLUSTER.
            s_crew.Clear();
            string[] crewNames = { "Bruiser", "Driller", "Boomer", "Pusher", "Gunk" };
            for (int i = 0; i < crewNames.Length; i++)
            {
                // IDs are "crew-" plus the lower-case name, such as "crew-bruiser". Only the first
                // member is granted at first boot.
                var crew = Item<PlayerThrowable>(crewNames[i], "crew-" + crewNames[i].ToLower(), i == 0 ? 1 : -1);
                // The member's ball type is the BallType whose value is i, so the order of
                // crewNames and the enum's order decide which ball CrewBall builds for each
                // member.
                crew.type = (PlayerThrowable.BallType)i;
                crew.upgradesData = Upgrades(crew.gameObject);
                crew.icon = Art(crewNames[i]);
                crew.iconLarge = Art(crewNames[i]);
                crew.crewNameTerm = "Crew/" + crewNames[i];
                crew.selectSound = Sound("select");
                var model = crew.gameObject.AddComponent<CharacterModel>();
                // The model prefab has no bundle and no ID; only characterModelPrefab reaches it.
                model.characterModelPrefab = Prefab(null, crewNames[i] + " Model", null);
                Anim(model.characterModelPrefab, "Menu Idle");
                Child(model.characterModelPrefab, "CollisionPoint");
                model.characterModelPrefab.AddComponent<SkinnedMeshRenderer>();
                model.characterController = new AnimatorOverrideController();
                // CrewBall returns the ball component, and the member's type is then copied onto
                // it on the next line.
                crew.playerballPrefab = CrewBall(crew, crewNames[i]);
                crew.playerballPrefab.type = crew.type;
                s_crew.Add(crew);
            }

            // Chapter 1 (no stars required, 20 levels) is built before the loop below, which needs
            // its levels in Levels. Chapter 2 needs 6 stars and has 3 levels, which stay out of
            // Levels.
            var chapters = new[] { BuildChapter(1, 0, 20), BuildChapter(2, 6, 3) };
            // Each later crew member joins once the player owns a level from 1-6 on (the game checks as it starts).
            for (int i = 1; i < s_crew.Count; i++)
            {
                // Member i (1 to 4) requires owning at least one of Levels[4 + i]: the Driller
                // needs 1-6, the Boomer 1-7, the Pusher 1-8 and Gunk 1-9. These members have no
                // grant, so this is their only InventoryItemRequirements.
                s_crew[i].gameObject.AddComponent<InventoryItemRequirements>().acquisitionRequirements.Add(new InventoryRequirement
                {
                    requiredItem = Levels[4 + i], condition = InventoryRequirement.Condition.GreaterThanOrEqual, amount = 1,
                });
            }
            // The chapter list refers to both chapters, in order, by their IDs chapter-1 and
            // chapter-2.
            var list = Prefab("inventory", "Chapter List", "chapter-list").AddComponent<ChapterList>();
            list.chapterRefs = chapters.Select(c => Ref(c)).ToList();

            s_storeBundles.Clear();
            // Gives 100 coins for 10 diamonds. This bundle and the Diamonds Pack must be the first
            // two store bundles, because BuildStoreMenu takes them as its Coins and Diamonds
            // pages.
            StoreBundle("Coins Pack", "bundle-coins-small", Cost(10, s_diamonds), Cost(100, s_coins));
            // Carries an empty Price because it is sold for real money as product diamonds_small,
            // a consumable. The Buy Diamonds popup finds it by that product ID.
            RealMoney(StoreBundle("Diamonds Pack", "bundle-diamonds-small", new Price(), Cost(100, s_diamonds)), "diamonds_small", UnityEngine.Purchasing.ProductType.Consumable);
            // Comes last because it reads s_coins, s_diamonds and s_crew[1]. It sets s_boxRewards,
            // which BuildBreakBoxLevels reads afterwards.
            BuildBreakBoxItems();
        }

        /// A store bundle, bought with its price; the store's handler pays out the ones it sells.
        static Bundle StoreBundle(string name, string id, Price price, params Price[] rewards)
        {
            // Store bundles are prefabs in the "menus" bundle. Each one is appended to
            // s_storeBundles, and BuildStoreMenu and the IAP handler see them in that order.
            var bundle = Prefab("menus", name, id).AddComponent<Bundle>();
            bundle.background = Art("bundle background");
            bundle.bundleImage = Art(name);
            bundle.price = price;
            bundle.rewards = rewards;
            s_storeBundles.Add(bundle);
            return bundle;
        }

        /// A bundle sold for real money: its product in the store's catalog.
        static Bundle RealMoney(Bundle bundle, string productID, UnityEngine.Purchasing.ProductType type)
        {
            // The catalog entry takes the product ID, the bundle's object name as its title and
            // 0.99 as its price. The bundle itself keeps only the product ID.
            bundle.productID = productID;
            UnityEngine.Purchasing.PurchasingStandIn.Catalog.Add(new UnityEngine.Purchasing.ProductCatalogItem
            {
                id = productID, type = type, title = bundle.name, price = 0.99m,
            });
            return bundle;
        }

        /// A crew member's ball: the component its type names, with what that kind reads.
        static PlayerBall CrewBall(PlayerThrowable crew, string name)
        {
            // Every ball gets a Rigidbody, a sphere collider, physics playback and an unlock
            // sound. The switch then adds what its type needs and returns the component that
            // becomes the member's playerballPrefab.
            var ball = Engine.NewPrefab(name + " Ball");
            ball.AddComponent<Rigidbody>();
            ball.AddComponent<SphereCollider>();
            ball.AddComponent<PhysicsPlaybackBall>();
            ball.AddComponent<SoundVariantGroup>().clips = new[] { Sound(name + " unlock") };
            switch (crew.type)
            {
                case PlayerThrowable.BallType.DRILL:
                    // The drill passes through blocks as a weightless trigger, its wave trailing.
                    ball.GetComponent<SphereCollider>().isTrigger = true;
                    ball.GetComponent<Rigidbody>().useGravity = false;
                    Add<ParticleSystem>(ball, "Drill_wave");
                    return ball.AddComponent<DrillerBall>();
                case PlayerThrowable.BallType.EXPLOSIVE:
                    // The explosive ball carries the explosive block material and Explodable, like
                    // explosive blocks in Tower, and its crew member gets a BallExplosionStat.
                    ball.AddComponent<BlockMaterial>().materialObject = s_explosive;
                    ball.AddComponent<Explodable>();
                    crew.gameObject.AddComponent<BallExplosionStat>();
                    return ball.AddComponent<ExplosiveBall>();
                // For PUSH_THROUGH, the eleven values cover upgrade levels 0 to 10, falling by
                // 0.05 each: 0.5, 0.45, ... 0. Level 4, for example, gives 0.5 - 0.2 = 0.3.
                case PlayerThrowable.BallType.PUSH_THROUGH:
                    // The share of its speed the ball loses to a block, less with each power upgrade.
                    crew.gameObject.AddComponent<BallDampenStat>().upgradeValues = Enumerable.Range(0, 11).Select(i => 0.5f - 0.05f * i).ToArray();
                    return ball.AddComponent<PushThroughBall>();
                case PlayerThrowable.BallType.CLUSTER:
                    // It splits into plain balls.
                    var cluster = ball.AddComponent<PlayerBall>();
                    // The returned component is a plain PlayerBall, and ClusterBall is pointed at
                    // the first crew member's ball object as the piece it splits into.
                    ball.AddComponent<ClusterBall>().selfPrefab = s_crew[0].playerballPrefab.gameObject;
                    return cluster;
                default:
                    // Any other type gets only a plain PlayerBall.
                    return ball.AddComponent<PlayerBall>();
            }
        }

        /// A chapter with its levels; chapter 1 and its first level are granted on first boot, later ones unlock by stars.
        static Chapter BuildChapter(int number, int starsRequired, int levelCount)
        {
            // IDs are "chapter-" plus the number. Only chapter 1 is granted at first boot.
            var chapter = Item<Chapter>("Chapter " + number, "chapter-" + number, number == 1 ? 1 : -1);
            chapter.starsRequired = starsRequired;
            chapter.chapterIcon = Art("chapter icon");
            chapter.panelSprites = new[] { Art("chapter panel") };
            chapter.goldPerStar = new[] { 10, 20, 30 };
            chapter.goldEarnedPerBlock = 5;
            chapter.goldBlockReward = 50;
            chapter.suburbSize = 2;
            chapter.suburbEnergyCost = new[] { 5, 10 };
            chapter.backgroundMusic = Sound("chapter music");
            // Names ChapterBundle, which holds every one of this chapter's level scenes,
            // registered below.
            chapter.levelsAssetBundle = ChapterBundle;
            chapter.levelRefs = new List<UniqueIDRef>();
            for (int i = 1; i <= levelCount; i++)
            {
                // Scene names follow "Level N-I" and IDs "level-N-I". Level 5 of chapter 1 is
                // scene "Level 1-5" with ID "level-1-5", the ID the upgrade tutorial's
                // levelDataRef names.
                string scene = "Level " + number + "-" + i;
                var level = Item<LevelDataObject>(scene, "level-" + number + "-" + i, number == 1 && i == 1 ? 1 : -1);
                level.levelScene = Ref(scene);
                // Levels 1-1 to 1-5 throw the first three crew, the later ones the whole crew.
                level.ballRefs = s_crew.Take(number == 1 && i <= 5 ? 3 : s_crew.Count).Select(c => Ref(c)).ToList();
                level.twoStarBallsLeft = 1;
                level.threeStarBallsLeft = 2;
                chapter.levelRefs.Add(Ref(level));
                // Only chapter 1's levels go into Levels and get ConfigureLevel. A chapter-2
                // level's scene therefore finds no index in BuildLevelScene and gets the plain
                // layout.
                if (number == 1) { Levels.Add(level); ConfigureLevel(level, i); }
                // level and scene are declared inside the loop, so each lambda captures its own
                // level. The scene's content is built only when the scene loads.
                Engine.AddScene(ChapterBundle, scene, () => BuildLevelScene(level));
            }
            return chapter;
        }

        // ---- levels: the common level scene (bundle "levelcommonscenes") and chapter 1's level scenes ----

        public const string LevelCommonScene = "Level Common";
        /// <summary>
        /// Set during Build by BuildLevelContent and BuildMaterials, and read when level scenes are
        /// built.
        /// </summary>
        static WindTemplate s_wind;
        static BlockMaterialType s_wood, s_glass, s_explosive;

        /// The level data each chapter-1 level holds: 1-1 the fire tutorial, 1-2 the eviction mode (from its mode data),
        /// 1-3 wind with its tutorial, 1-6 the block unlocks; the others carry a clean-slate mode in their scene (half the blocks).
        static void ConfigureLevel(LevelDataObject level, int index)
        {
            // index is the level's number in chapter 1, counting from 1.
            if (index == 1) level.tutorialObjectsRef = new[] { Ref("tutorial-fire") };
            if (index == 2) level.GameMode = Ref("mode-eviction");
            if (index == 3) level.tutorialObjectsRef = new[] { Ref("tutorial-wind") };
            if (index == 6) level.tutorialObjectsRef = new[] { Ref("tutorial-unlock-gold"), Ref("tutorial-unlock-crew-capsule") };
            // From 1-6 on, a level places a gold block and a crew capsule once the player has them.
            if (index >= 6)
            {
                // Setting min and max both to 1 fixes the count at exactly one gold block and one
                // crew capsule for the level.
                level.goldBlockConfig.SpawnMinBlocks = level.goldBlockConfig.SpawnMaxBlocks = 1;
                level.crewCapsuleConfig.SpawnMinBlocks = level.crewCapsuleConfig.SpawnMaxBlocks = 1;
            }
        }

        /// A tower of width x height blocks at x, as a level scene holds it: wood, or what material picks by column and row.
        static DestructibleStructure.DestructibleTower Tower(string name, float x, int width, int height, Func<int, int, BlockMaterialType> material = null)
        {
            var go = new GameObject(name);
            // Towers sit at depth z 10, the same as the camera's orbit target and the eviction
            // robots.
            go.transform.position = new Vector3(x, 0f, 10f);
            go.AddComponent<Rigidbody>();
            go.AddComponent<PhysicsPlayback>();
            var tower = go.AddComponent<DestructibleStructure.DestructibleTower>();
            // width by height by 1, matching the blocks made below.
            tower.structuredimensions = new Vector3(width, height, 1);
            // Blocks are made row by row from the bottom, and block (i, y) sits at (i, y, 0) times
            // CellSize from the tower. In a 3 by 4 tower, for example, the top-right block, "Block
            // 2,3", is at (2, 3, 0) x CellSize.
            for (int y = 0; y < height; y++)
                for (int i = 0; i < width; i++)
                {
                    var b = new GameObject("Block " + i + "," + y);
                    b.transform.SetParent(go.transform, false);
                    b.transform.localPosition = new Vector3(i, y, 0) * DestructibleStructure.DestructibleTowerBlock.CellSize;
                    b.AddComponent<BoxCollider>().size = Vector3.one * DestructibleStructure.DestructibleTowerBlock.CellSize;
                    // The material function is given the column and the row. Without one, every
                    // block is wood.
                    var type = material?.Invoke(i, y) ?? s_wood;
                    b.AddComponent<BlockMaterial>().materialObject = type;
                    // Glass blocks also get Shatterable and explosive blocks get Explodable; wood
                    // gets neither.
                    if (type == s_glass) b.AddComponent<Shatterable>();
                    if (type == s_explosive) b.AddComponent<Explodable>();
                    // gridPos repeats the block's column and row, with depth 0.
                    b.AddComponent<DestructibleStructure.DestructibleTowerBlock>().gridPos = new DestructibleStructure.DestructibleTowerBlock.GridPos(i, y, 0);
                }
            return tower;
        }

        static void BuildLevelScene(LevelDataObject level)
        {
            // IndexOf gives -1 for a level outside Levels (chapter 2), so index is 0 and no
            // special case below applies: such a level gets Level Data, a 3 by 4 tower and a
            // clean-slate mode won at 50 percent. Level 1-5's data object takes its name from a
            // fresh GoToUpgradeTutorial's tutorialLevelName, so it matches that class's value.
            int index = Levels.IndexOf(level) + 1;
            // Level 1-5 is the upgrade tutorial's level, its Level Data named as the HUD looks for it.
            var data = new GameObject(index == 5 ? new GoToUpgradeTutorial().tutorialLevelName : "Level Data").AddComponent<LevelData>();
            // Points the scene's level data back at its LevelDataObject, through the implicit
            // conversion from UniqueID.
            data.levelDataObjectRef = level.GetComponent<UniqueID>();
            // Level 1-10 is scripted for gold: to a player with no stars on it, it shows twelve gold blocks on a wider tower.
            if (index == 10) data.gameObject.AddComponent<GoldTutorialHandling>();
            // Level 1-10's tower is 4 blocks wide and every other level's 3; all of them are 4
            // high.
            Tower("Tower", 0f, index == 10 ? 4 : 3, 4);
            // Level 1-7 holds a second tower: an explosive block at its foot, glass on top.
            if (index == 7) Tower("Tower B", 3f, 3, 2, (i, y) => y == 1 ? s_glass : i == 1 ? s_explosive : s_wood);
            // Level 1-2 has two robots at x -2 and 2 (-2 + 4i). Each Character child carries the
            // collider and the GameLevelEvictionCharacter that ScoreArea looks up on whatever
            // falls into it.
            if (index == 2)
            {
                for (int i = 0; i < 2; i++)
                {
                    var target = new GameObject("Eviction Robot " + i).AddComponent<GameLevelEvictionTarget>();
                    target.transform.position = new Vector3(-2f + 4f * i, 0f, 10f);
                    target.canBallDestroy = true;
                    target.bounceSound = Sound("bounce");
                    target.characterPivot = Child(target.gameObject, "Pivot").transform;
                    var character = new GameObject("Character");
                    character.transform.SetParent(target.transform, false);
                    character.AddComponent<Rigidbody>();
                    character.AddComponent<PhysicsPlayback>();
                    character.AddComponent<CapsuleCollider>();
                    Child(character, "CenterPoint");
                    target.characterColl = character.AddComponent<EvictionTargetCollider>();
                    character.AddComponent<GameLevelEvictionCharacter>();
                }
            }
            if (index == 3)
            {
                // Only level 1-3 has wind: the shared template, blowing along +x.
                data.windTemplate = s_wind;
                data.WindDataPerLevel = new WindTemplate.WindDefinitionPerLevel { mainDirection = Vector3.right };
            }
            // Level 1-2 gets no mode object; its mode comes from the eviction data ConfigureLevel
            // gave it. Every other level, chapter 2's included, gets a clean-slate mode won at 50
            // percent. The Unity bool test on the next line skips the null.
            var mode = index == 2 ? null : new GameObject("Game Mode").AddComponent<GameLevelModeCleanSlate>();
            if (mode) mode.percentageToWin = 50f;
            // Level 1-9 holds a break box on its tower, one its mode always keeps.
            if (index == 9)
            {
                // mode is not null here because index 9 is not 2. The box sits one cell along x,
                // on a 3-wide tower's middle column, and 3 up.
                mode.breakBoxSpawnChance = 1f;
                var box = new GameObject("Break Box");
                box.transform.position = new Vector3(DestructibleStructure.DestructibleTowerBlock.CellSize, 3f, 10f);
                box.AddComponent<Rigidbody>();
                box.AddComponent<BoxCollider>();
                box.AddComponent<DestructibleObject>().alwaysDestroyFromCharacterHit = true;
                box.AddComponent<GameLevelBreakBoxModel>().childAnchor = Child(box, "Model").transform;
                box.AddComponent<GameLevelBreakBoxObject>();
            }
        }

        /// <summary>
        /// HUD prefabs have In and Out clips. With the default arguments they are in no bundle and
        /// have no ID, so only fields reach them.
        /// </summary>
        static GameObject HudPrefab(string name, string bundle = null, string id = null)
        {
            var go = Prefab(bundle, name, id);
            Anim(go, "In", "Out");
            return go;
        }

        /// <summary>
        /// A goal bar prefab: a rolling value label, a shaker, and a burst effect with particles
        /// that starts hidden.
        /// </summary>
        static GameObject GoalPrefab<T>(string name) where T : GoalBar
        {
            var go = HudPrefab(name);
            go.AddComponent<ValueRoller>().valueLabel = Label(go, "Value");
            var goal = go.AddComponent<T>();
            goal.shaker = Add<Shake>(go, "Shaker");
            goal.burstEffect = Child(go, "Burst");
            Add<ParticleSystem>(goal.burstEffect, "Particles");
            goal.burstEffect.SetActive(false);
            goal.burstSound = Sound("burst");
            return go;
        }

        /// A block or blast sound (bundle "sfx"): one clip on destruction, one for any other sound.
        static UniqueIDRef PhysicsSound(string name)
        {
            // The sound's ID is "sfx-" plus the lower-case name; "sfx-explosion" is the one
            // ExplosionSpawner names. Each group has a single clip, so SfxEffectGroup's swap at
            // the start of a round never applies and the same clip plays each time.
            var sfx = Prefab("sfx", name, "sfx-" + name.ToLower()).AddComponent<PhysSfx>();
            sfx.SfxGroups = new[]
            {
                new SfxEffectGroup { sfxType = PhysSfx.SfxType.DESTROY, soundClips = new[] { Sound(name + " destroy") } },
                new SfxEffectGroup { sfxType = PhysSfx.SfxType.ANY, soundClips = new[] { Sound(name) } },
            };
            return Ref(sfx);
        }

        /// The block materials (bundle "structures") with their sounds (wood, glass that shatters, explosive that blows up),
        /// and the blasts' sound.
        static void BuildMaterials()
        {
            // Each material is a BlockMaterialType prefab in "structures", with ID "material-"
            // plus the lower-case name, one tier (0) with a default look, and its own PhysSfx.
            BlockMaterialType Material(string name, BlockMaterial.BlockMaterialId id)
            {
                var type = Prefab("structures", name, "material-" + name.ToLower()).AddComponent<BlockMaterialType>();
                type.matId = id;
                type.tierSettings = new[] { new BlockMatTierSettings { tier = 0, materialLook = new BlockLook() } };
                type.materialSound = PhysicsSound(name);
                return type;
            }
            s_wood = Material("Wood", BlockMaterial.BlockMaterialId.Wood);
            s_glass = Material("Glass", BlockMaterial.BlockMaterialId.Glass);
            s_explosive = Material("Explosive", BlockMaterial.BlockMaterialId.Explosive);
            // The explosion has no material. Its sound is made only so that the "sfx-explosion" ID
            // exists.
            PhysicsSound("Explosion");
        }

        static void BuildLevelContent()
        {
            // The single wind template, strength 5, labelled with the Wind/Breeze term; only level
            // 1-3 uses it.
            s_wind = Scriptable<WindTemplate>(w => w.windDefinition = new WindTemplate.WindDefinition { windStrenth = 5f, DisplayLabel = "Wind/Breeze" });

            // The eviction mode prefab has no bundle or ID. The data prefab "mode-eviction", which
            // level 1-2's GameMode names, holds it.
            var mode = Prefab(null, "Eviction Mode", null).AddComponent<GameLevelModeEviction>();
            Prefab("levelcommon", "Eviction", "mode-eviction").AddComponent<DataGameMode>().gameModePrefab = mode;
            // The level tutorials: their own canvas over the screened HUD, a tap dismisses, the close animation's event closes.
            var fire = HudPrefab("Fire Tutorial", "levelcommon", "tutorial-fire");
            Overlay(fire);
            // The fire tutorial's Out is a bool, so CloseAnimDone is sent once each time Out turns
            // on. The wind tutorial's Out is a trigger, which is reset after the call.
            Events(fire, ("Out", false, "CloseAnimDone"));
            // The FireTutorial component is added in the same call that wires its DismissPopup to
            // the button.
            Button(fire, "Dismiss", fire.AddComponent<FireTutorial>().DismissPopup);
            var wind = HudPrefab("Wind Tutorial", "levelcommon", "tutorial-wind");
            Overlay(wind);
            Events(wind, ("Out", true, "CloseAnimDone"));
            Button(wind, "Dismiss", wind.AddComponent<WindTutorial>().DismissPopup);
            // The get-more-shots popup is a RefillEnergy that costs 5 diamonds and refills shots.
            // Its store reference is the buy-diamonds popup made in BuildPopups.
            var moreShots = Content<RefillEnergy>("Get More Shots", "popup-get-more-shots");
            moreShots.popupImage = Art("more shots");
            moreShots.energyPrice = Cost(5, s_diamonds);
            moreShots.storePopupRef = Ref("popup-buy-diamonds");
            moreShots.icon = Add<AutoImage>(moreShots.gameObject, "Icon");
            moreShots.label = Label(moreShots.gameObject, "Price");
            moreShots.refillShots = true;
            // Adds the popup's free item, its buttons and ad panel, then the other end-of-level
            // popups and the energy-use effect.
            BuildLevelEndPopups(moreShots);

            // The list holds the one common scene, by name. BuildGlobalScene copies it into
            // SceneLoader.
            LevelCommonScenes.Clear();
            LevelCommonScenes.Add(Ref(LevelCommonScene));
            Engine.AddScene("levelcommonscenes", LevelCommonScene, BuildLevelCommonScene);
        }

        /// The material types every level's blocks look up as they wake (so in the Global scene, loaded before any level).
        static void BuildMaterialTypes()
        {
            var lookup = new GameObject("Material Types").AddComponent<GameMaterialTypesLookup>();
            // The lookup's prefabs have no bundle or ID; only the lookup's fields reach them.
            var loose = Engine.NewPrefab("Loose Block");
            loose.AddComponent<Rigidbody>();
            loose.AddComponent<BoxCollider>();
            loose.AddComponent<PhysicsPlayback>();
            loose.AddComponent<BlockMaterial>();
            lookup.looseBlockPrefab = loose.AddComponent<DestructibleStructure.LooseBlock>();
            // The tower and block a saved level state is rebuilt from.
            var towerGo = Engine.NewPrefab("Tower");
            towerGo.AddComponent<Rigidbody>();
            towerGo.AddComponent<PhysicsPlayback>();
            lookup.towerPrefab = towerGo.AddComponent<DestructibleStructure.DestructibleTower>();
            var blockGo = Engine.NewPrefab("Block");
            blockGo.AddComponent<BoxCollider>().size = Vector3.one * DestructibleStructure.DestructibleTowerBlock.CellSize;
            blockGo.AddComponent<BlockMaterial>();
            lookup.blockPrefab = blockGo.AddComponent<DestructibleStructure.DestructibleTowerBlock>();
            // Any ball breaks any material at any tier (one setting per ball type, per tier and material).
            lookup.globalTierConfig = Scriptable<BlockTierConfig>(t => t.materialBreakThresholds = Enumerable.Range(0, 5)
                .Select(i => new BlockTierConfig.ballSetting { minPowerRequired = new List<int>(new int[6]) }).ToList());
            lookup.SingleMeshMatForRelease = new Material((Shader)null);
            lookup.blockTexture = new Texture2D(256, 256) { name = "blocks" };
            // The same three material types Tower gives its blocks.
            lookup.Materials.AddRange(new[] { s_wood, s_glass, s_explosive });
            // Gold blocks reward the chapter's goldBlockReward in coins.
            var gold = lookup.GoldBlockMat = Engine.NewPrefab("Gold Block Mat").AddComponent<GoldBlockMat>();
            gold.adherence = 1;
            gold.blockLook = new BlockLook();
            gold.goldCurrencyItem = s_coins;
            // One prefab and one clip serve both the normal and the lucky destruction of a gold
            // block.
            gold.destroyEffectPrefeb = gold.destroyLuckyEffectPrefeb = Engine.NewPrefab("Gold Burst");
            gold.destroySfx = gold.luckyDestroySfx = Sound("gold block");
            // Crew capsules: a destroyed one adds a crew member to the level's queue.
            var capsule = lookup.crewCapsuleMat = Engine.NewPrefab("Crew Capsule Mat").AddComponent<CrewCapsuleMat>();
            capsule.adherence = 1f;
            capsule.blockLook = new BlockLook();
            capsule.guestBlockLook = new BlockLook();
            capsule.destroyEffectPrefab = Engine.NewPrefab("Capsule Burst");
            capsule.destroyGuestEffectPrefab = Engine.NewPrefab("Guest Capsule Burst");
            capsule.destroyLuckyEffectPrefab = Engine.NewPrefab("Lucky Capsule Burst");
            capsule.LuckyVortexEffectPrefab = Engine.NewPrefab("Lucky Vortex");
            // Normal and lucky capsule destruction share one sound, while each effect is its own
            // prefab.
            capsule.destroySfx = capsule.luckyDestroySfx = Sound("crew capsule");
        }

        static void BuildLevelCommonScene()
        {
            var cam = new GameObject("Main Camera") { tag = "MainCamera" };
            cam.AddComponent<Camera>();
            cam.AddComponent<CamShaker>();
            // The camera sits at (0, 2, 0), 10 units in front of the towers at z 10, and the orbit
            // target is at the towers' base, (0, 0, 10).
            cam.transform.position = new Vector3(0f, 2f, 0f);
            // The view mode's orbit around the towers; its animator's event turns the camera back.
            var orbiter = cam.AddComponent<CamOrbiter>();
            // The orbiter starts disabled, and the view-mode buttons below turn it on and off.
            orbiter.enabled = false;
            orbiter.target = new GameObject("Camera Target").transform;
            orbiter.target.position = new Vector3(0f, 0f, 10f);
            Anim(cam, "Restore");
            // Restore is a trigger: once the back button sets it, RestoreRotation is sent 0.25
            // seconds later and the trigger is reset.
            Events(cam, ("Restore", true, "RestoreRotation"));


            new GameObject("FPS Tracker").AddComponent<FPSTracker>();
            // A blast loosens blocks with its full force at its centre, none at its edge.
            var explosions = new GameObject("Explosions").AddComponent<ExplosionSpawner>();
            // The curve is 1 at 0 and 0 at 1, so halfway out a blast keeps half its force. Blasts
            // from balls use the same curve.
            explosions.fallOffCurve = explosions.fallOffCurveBall = AnimationCurve.Linear(0f, 1f, 1f, 0f);
            explosions.explosionSound = Ref("sfx-explosion");
            new GameObject("Physics Effects").AddComponent<PhysicsEffectManager>();
            var score = new GameObject("Score Area");
            // A flat trigger, 100 wide and deep and 1 high, 10 below the towers' base. ScoreArea
            // scores and destroys blocks that fall into it and counts the eviction robots.
            score.transform.position = new Vector3(0f, -10f, 10f);
            var zone = score.AddComponent<BoxCollider>();
            zone.isTrigger = true;
            zone.size = new Vector3(100f, 1f, 100f);
            score.AddComponent<ScoreArea>();

            // The HUD canvas: the HUD, its aim area and the sling it animates.
            var canvas = Child(null, "HUD Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<GraphicRaycaster>();
            canvas.AddComponent<TouchScreen>();
            var drag = Child(canvas, "Sling Drag Area");
            drag.AddComponent<Image>();
            // The drag area is the HUD's aiming surface. The view mode hides it, so drags orbit
            // the camera instead.
            drag.AddComponent<SlingDragArea>();
            var hudGo = Child(canvas, "HUD");
            Anim(hudGo, "HUD Show");
            var hud = hudGo.AddComponent<HUD>();
            // ShowRateGame is sent once HUD Show has been on for 0.25 seconds, and again after HUD
            // Show goes off and on.
            Events(hudGo, ("HUD Show", false, "ShowRateGame"));
            hud.crewSelect = Add<CrewSelect>(hudGo, "Crew");
            hud.crewSelect.currentCrewIcon = Add<AutoImage>(hud.crewSelect.gameObject, "Icon");
            hud.crewSelect.remainingLabel = Label(hud.crewSelect.gameObject, "Remaining");
            hud.cancelArea = Add<CancelArea>(hudGo, "Cancel Area");
            var cancelRect = (RectTransform)hud.cancelArea.transform;
            // With the default centred pivot, the cancel area covers the top 300 pixels across the
            // full width. On a 1920 by 1080 screen, for example, its centre is (960, 930) and it
            // spans y 780 to 1080.
            cancelRect.position = new Vector3(Screen.width / 2f, Screen.height - 150f, 0f);
            cancelRect.sizeDelta = new Vector2(Screen.width, 300f);
            hud.goal = Child(hudGo, "Goal");
            hud.scoreWidget = Add<ValueRoller>(hudGo, "Score");
            hud.scoreWidget.valueLabel = Label(hud.scoreWidget.gameObject, "Value");
            hud.BreakBoxIcon = Add<BreakBoxHudIcon>(hudGo, "Break Box Icon");
            hud.BreakBoxIcon.BreakBoxIcon = Child(hud.BreakBoxIcon.gameObject, "Icon");
            hud.BreakBoxIcon.BreakBoxIcon.AddComponent<Image>();
            // A crew member from a capsule: the popup, and the unlock animation the popup plays.
            hud.crewUnlockPrefab = HudPrefab("Crew Unlock");
            hud.crewUnlockPrefab.AddComponent<CrewUnlock>();
            var unlockGo = Child(canvas, "Crew Unlock Anim");
            Anim(unlockGo, "Unlock");
            hud.crewUnlockAnim = unlockGo.AddComponent<CrewUnlockAnim>();
            // MidAnim and Done both wait on Trigger and fire in the same frame, MidAnim first.
            Events(unlockGo, ("Trigger", false, "MidAnim"), ("Trigger", true, "Done"));
            hud.crewUnlockAnim.crewUnlockSpawn = Child(unlockGo, "Spawn").transform;
            // One speed of 1 for each BallType name, so the array's length follows the enum.
            hud.crewUnlockAnim.characterSpeed = Enumerable.Repeat(1f, Enum.GetNames(typeof(PlayerThrowable.BallType)).Length).ToArray();
            hud.windIndicator = Add<WindIndicator>(hudGo, "Wind");
            hud.windIndicator.arrow = Child(hud.windIndicator.gameObject, "Arrow").transform;
            hud.windIndicator.label = Label(hud.windIndicator.gameObject, "Label");
            hud.windIndicator.particles = Add<ParticleSystem>(hud.windIndicator.gameObject, "Particles");
            Button(hudGo, "Pause", hud.PauseScreen);
            // The sling button and the store buttons only need animators here. BuildLevelEnd fills
            // the store buttons object.
            hud.slingAnimator = Anim(Child(hudGo, "Sling Button"), "In", "Out");
            hud.storeButtonsAnimator = Anim(Child(hudGo, "Store Buttons"), "Show");
            hud.gotoUpgradeTutorialPrefab = HudPrefab("Go To Upgrade Tutorial").AddComponent<GoToUpgradeTutorial>();
            hud.popupRef = Ref("popup");
            hud.getMoreShotsRef = Ref("popup-get-more-shots");
            // These IDs name prefabs made elsewhere in Build: the base popup and two RefillEnergy
            // popups.
            hud.notEnoughRef = Ref("popup-not-enough-energy");

            // The HUD gets two goal prefabs, percent and evict, neither in a bundle.
            var percent = GoalPrefab<PercentGoal>("Percent Goal");
            var pg = percent.GetComponent<PercentGoal>();
            pg.fillBar = Add<FillBar>(percent, "Bar");
            pg.fillBar.barMask = (RectTransform)Child(pg.fillBar.gameObject, "Mask").transform;
            pg.goalPosition = (RectTransform)Child(percent, "Goal Marker").transform;
            pg.barParticles = Add<ParticleSystem>(percent, "Bar Particles");
            hud.percentGoalPrefab = percent;
            var evict = GoalPrefab<EvictGoal>("Evict Goal");
            var eg = evict.GetComponent<EvictGoal>();
            eg.amountLabel = Label(evict, "Amount");
            eg.evictIcon = Add<AutoImage>(evict, "Icon");
            eg.greenRobotSprite = Art("green robot");
            eg.blueRobotSprite = Art("blue robot");
            hud.evictGoalPrefab = evict;
            // Adds the store buttons' counters, the end-of-level screens and the upgrade tutorial
            // popup to this HUD.
            BuildLevelEnd(hud);

            var slingCanvas = Child(null, "Sling Canvas");
            // The sling has its own canvas. Its camera is a child of that canvas and is the
            // canvas's worldCamera.
            var uiCam = new GameObject("Sling Camera").AddComponent<Camera>();
            uiCam.transform.SetParent(slingCanvas.transform, false);
            slingCanvas.AddComponent<Canvas>().worldCamera = uiCam;
            var sling = Add<Sling>(slingCanvas, "Sling");
            sling.transform.position = new Vector3(0f, 1f, 2f);
            GameObject Post(string name, float x)
            {
                var post = Child(sling.gameObject, name);
                // Posts sit at x -0.5 and 0.5 from the sling, each with its top 0.5 and its bottom
                // 0.3 above the post.
                post.transform.localPosition = new Vector3(x, 0f, 0f);
                Anim(post, "Idle");
                Child(post, "top").transform.localPosition = new Vector3(0f, 0.5f, 0f);
                Child(post, "bottom").transform.localPosition = new Vector3(0f, 0.3f, 0f);
                return post;
            }
            sling.LeftSlingPost = Post("Left Post", -0.5f);
            sling.RightSlingPost = Post("Right Post", 0.5f);
            sling.SlingMesh = Add<MeshFilter>(sling.gameObject, "Band");
            sling.canvas = slingCanvas.GetComponent<Canvas>();
            sling.reloadSound = Sound("reload");

            var manager = new GameObject("Manager").AddComponent<Manager>();
            // LevelStats sits on the Manager, and the view button reports entering view mode to
            // it.
            manager.levelStats = manager.gameObject.AddComponent<LevelStats>();

            // The view mode: the camera button counts the entry, saves the camera and lets a drag orbit it instead of
            // aiming; the way back stops the orbit and turns the camera back.
            var viewButton = Button(hudGo, "Camera", orbiter.SaveCamState);
            // View Back starts with no listener and hidden; its listeners are added below.
            var back = Button(hudGo, "View Back", null);
            // The string type argument picks SetTrigger(string) out of Animator's overloads. The
            // button sets the camera's Restore trigger, which AnimationEvents turns into
            // RestoreRotation 0.25 seconds later.
            back.onClick.AddPersistentListener<string>(orbiter.GetComponent<Animator>().SetTrigger, "Restore");
            back.gameObject.SetActive(false);
            // enabled is a property, so its setter is turned into a UnityAction<bool> by the
            // method name set_enabled, which lets it be stored as a persistent listener.
            var setOrbiting = (UnityAction<bool>)Delegate.CreateDelegate(typeof(UnityAction<bool>), orbiter, "set_enabled");
            // Listeners run in the order added. The camera button saves the camera state, records
            // the view-mode entry, and then runs the four listeners the loop adds.
            viewButton.onClick.AddPersistentListener(manager.levelStats.enteredViewMode);
            // Both buttons get the same four listeners with opposite values. The camera button
            // (viewing true) enables the orbit, hides the drag area and itself, and shows View
            // Back. View Back (false) runs after setting Restore: it disables the orbit, shows the
            // drag area and the camera button, and hides itself.
            foreach (var (button, viewing) in new[] { (viewButton, true), (back, false) })
            {
                button.onClick.AddPersistentListener(setOrbiting, viewing);
                button.onClick.AddPersistentListener(drag.SetActive, !viewing);
                button.onClick.AddPersistentListener(viewButton.gameObject.SetActive, !viewing);
                button.onClick.AddPersistentListener(back.gameObject.SetActive, viewing);
            }
        }

        // ---- menus (bundle "menus") ----

        static readonly List<(string name, string id)> s_menus = new List<(string, string)>();

        /// <summary>
        /// A menu is a prefab in "menus" whose LocalizeTerm term is its name, with its name and ID
        /// recorded in s_menus.
        /// </summary>
        static GameObject Menu(string name, string id)
        {
            var go = Prefab("menus", name, id);
            go.AddComponent<LocalizeTerm>().term = name;
            // The order of s_menus becomes the state machine's menuNames and menuRefIDs, two lists
            // that must stay in step by index.
            s_menus.Add((name, id));
            return go;
        }

        static void BuildMenus()
        {
            // Cleared so that a second Build does not register each menu twice.
            s_menus.Clear();
            // Grey and white colour presets for the chapter panel's title. Its TextColour colours
            // the label from a FontColour preset, times a shade.
            var locked = Scriptable<FontColour>(f => f.colour = Color.grey);
            var unlocked = Scriptable<FontColour>(f => f.colour = Color.white);

            // Chapter Select: a swipe area of pooled chapter panels.
            var panelGo = Prefab(null, "Chapter Panel", null);
            panelGo.AddComponent<AutoImage>();
            // The chapter panel template has no bundle or ID; the swipe area gets it directly.
            var panel = panelGo.AddComponent<ChapterPanel>();
            panel.titleLabel = Label(panelGo, "Title");
            panel.titleLabel.gameObject.AddComponent<TextColour>();
            panel.titleLockedColour = locked;
            panel.titleUnlockedColour = unlocked;
            panel.chapterNumberTerm = "Chapter {0}";
            panel.levelImage = Add<AutoImage>(panelGo, "Icon");
            panel.stars = Stars(Child(panelGo, "Stars"));
            panel.starsRequired = Label(panelGo, "Stars Required");
            panel.levelsComplete = Label(panelGo, "Levels Complete");
            panel.playButton = Button(panelGo, "Play", panel.Play).gameObject;
            panel.panelSprite = Art("chapter panel");
            panel.panelGrey = Art("chapter panel grey");
            panel.lockedObjects = new[] { Child(panelGo, "Lock") };
            panel.unlockedObjects = new[] { panel.levelsComplete.gameObject };

            var chapterSelectGo = Menu("Chapter Select", "menu-chapter-select");
            var chapterSelect = chapterSelectGo.AddComponent<ChapterSelect>();
            chapterSelect.chapterSwipeArea = Add<ChapterSwipeArea>(chapterSelectGo, "Swipe Area");
            chapterSelect.chapterSwipeArea.chapterPanelPrefab = panelGo;

            // Level Select: one panel per level of the chapter.
            var levelPanelGo = Prefab(null, "Level Panel", null);
            var levelPanel = levelPanelGo.AddComponent<LevelPanel>();
            levelPanel.levelNumber = Label(levelPanelGo, "Number");
            levelPanel.energyCost = Label(levelPanelGo, "Energy");
            levelPanel.stars = Stars(Child(levelPanelGo, "Stars"));
            levelPanel.playButton = Button(levelPanelGo, "Play", levelPanel.Play);
            levelPanel.lockedObjects = new[] { Child(levelPanelGo, "Lock") };
            // The unlocked object is the Stars parent, found through the first star.
            levelPanel.unlockedObjects = new[] { levelPanel.stars[0].transform.parent.gameObject };

            var levelSelectGo = Menu("Level Select", "menu-level-select");
            var levelSelect = levelSelectGo.AddComponent<LevelSelect>();
            levelSelect.levelPanelPrefab = levelPanelGo;
            levelSelect.levelList = Child(levelSelectGo, "Levels").transform;

            // The builders below use the store bundles, crew and currencies made by
            // BuildInventory.
            BuildStoreMenu();
            BuildCrewMenu();
            BuildPopups();
            BuildOptions();
            BuildEnvironmentMenu();
        }

        static void BuildStoreMenu()
        {
            // The coins panel's template: background, reward icon and amount, bundle image, price
            // label and price currency, top description and Buy button.
            var storePanelGo = Prefab(null, "Store Panel", null);
            var sp = storePanelGo.AddComponent<StorePanel>();
            sp.background = storePanelGo.AddComponent<AutoImage>();
            sp.currencyIcon = Add<AutoImage>(Child(storePanelGo, "Reward"), "Icon");
            // The amount label goes under the Reward child, beside the icon added there.
            sp.currencyAmount = Label(sp.currencyIcon.transform.parent.gameObject, "Amount");
            sp.bundleImage = Add<AutoImage>(storePanelGo, "Bundle Image");
            sp.priceLabel = Label(storePanelGo, "Price");
            sp.priceCurrency = Child(storePanelGo, "Price Currency");
            Add<AutoImage>(sp.priceCurrency, "Icon");
            Label(sp.priceCurrency, "Amount");
            sp.topDescLabel = Label(Child(storePanelGo, "Top Desc"), "Label");
            Button(storePanelGo, "Buy", sp.Purchase);

            var storeGo = Menu("Store", "menu-store");
            // bundleLists, set at the end of this method, takes s_storeBundles' first entry as the
            // Coins list and its second as the Diamonds list. So BuildInventory must add the Coins
            // Pack and then the Diamonds Pack before any other StoreBundle call.
            var store = storeGo.AddComponent<StoreMenu>();
            store.rightPanel = true;
            store.storeList = Add<StoreList>(storeGo, "Store List");
            var listGo = store.storeList.gameObject;
            store.storeList.highlight = Child(listGo, "Highlight");
            store.storeList.buttons = Child(listGo, "Buttons");
            store.storeList.icons = Child(listGo, "Icons");
            store.storeList.saleIndicator = Child(listGo, "Sale");
            // Four page buttons, each with a Normal clip and a click sound.
            foreach (var page in new[] { "Special", "Diamonds", "Coins", "Break Boxes" })
            {
                var item = Add<MenuListItem>(store.storeList.buttons, page);
                Anim(item.gameObject, "Normal");
                item.clickSound = Sound("click");
            }
            store.coinsPanel = Add<CoinsPanel>(storeGo, "Coins Panel");
            store.coinsPanel.panelPrefab = storePanelGo;
            store.coinsPanel.content = Child(store.coinsPanel.gameObject, "Content").transform;

            // The Special page: the starter pack (shown while its timer runs) and the one-time upgrades for real money, the
            // free refills for diamonds. The Break Boxes page: a box for diamonds, bought through its pre-purchase popup.
            var oneTime = UnityEngine.Purchasing.ProductType.NonConsumable;
            // The starter pack sells for real money as a one-time product and pays 500 coins, 50
            // diamonds and the starter-pack item, which BuildBreakBoxItems made with MaxAmount 1.
            // Its panel is its own display prefab showing the coins, diamonds and timer.
            var starter = RealMoney(StoreBundle("Starter Pack", "bundle-starter-pack", new Price(), Cost(500, s_coins), Cost(50, s_diamonds), Cost(1, "starter-pack")), "starter_pack", oneTime);
            var display = Prefab(null, "Starter Pack Display", null).AddComponent<StarterPackDisplay>();
            display.coinsAmount = Label(display.gameObject, "Coins");
            display.diamondsAmount = Label(display.gameObject, "Diamonds");
            display.timerLabel = Label(display.gameObject, "Timer");
            starter.panelPrefab = display.gameObject;
            var special = new List<Bundle>
            {
                starter,
                RealMoney(StoreBundle("Coin Doubler", "bundle-coin-doubler", new Price(), Cost(1, "coin-doubler")), "coin_doubler", oneTime),
                RealMoney(StoreBundle("Daily Break Box Upgrade", "bundle-daily-break-box-upgrade", new Price(), Cost(1, "upgrade-daily-break-box")), "daily_break_box_upgrade", oneTime),
                RealMoney(StoreBundle("Better Break Boxes", "bundle-better-break-boxes", new Price(), Cost(1, "upgrade-better-break-boxes")), "better_break_boxes", oneTime),
                StoreBundle("Free Refills", "bundle-free-refills", Cost(15, s_diamonds), Cost(1, "free-shots"), Cost(1, "free-big-box-refill")),
            };
            // Costs 10 diamonds and gives one "break-box-rare", the break-box currency
            // BuildInventory makes for the Rare rarity.
            var box = StoreBundle("Rare Break Box", "bundle-break-box-rare", Cost(10, s_diamonds), Cost(1, "break-box-rare"));
            box.CardIcon = Art("rare break box card");
            box.ShortTopDescText = Add<I2.Loc.Localize>(box.gameObject, "Short Description");
            box.ShortTopDescText.Term = "RARE";
            // The pre-purchase popup has no bundle or ID; the bundle holds it directly. It reads
            // the reward chances from "break-box-rewards", the rewards config BuildBreakBoxItems
            // made.
            var popupGo = Prefab(null, "Break Box Pre-Purchase", null);
            var popup = popupGo.AddComponent<BreakBoxPrePurchasePopup>();
            popup.titleText = Label(popupGo, "Title");
            popup.priceText = Label(popupGo, "Price");
            popup.MainItemPurchasingImage = Add<Image>(popupGo, "Item Image");
            popup.MainItemCardName = Label(popupGo, "Card Name");
            popup.MainItemCardImage = Add<Image>(popupGo, "Card Image");
            popup.PercentageEpic = Label(popupGo, "Epic");
            popup.PercentageRare = Label(popupGo, "Rare");
            popup.PercentageUnCommon = Label(popupGo, "Uncommon");
            popup.PercentageCommon = Label(popupGo, "Common");
            popup.BreakBoxRewardDataRef = Ref("break-box-rewards");
            Button(popupGo, "Buy", popup.OnPurchaseButton);
            box.PrePurchasePopup = popupGo;
            // In BundleType order: Coins, Diamonds, Special, Break Boxes.
            store.bundleLists = new[] { s_storeBundles.Take(1).ToList(), s_storeBundles.Skip(1).Take(1).ToList(), special, new List<Bundle> { box } }
                .Select(list => new StoreMenu.BundleList { bundleList = list }).ToArray();
        }

        static StatWidget Stat(GameObject parent, string name)
        {
            // A stat widget with five tick fills, base and power-up tick sprites, an extra-ticks
            // template, and terms made from the name, such as "Stats/Wind" and "Stats/Wind
            // Description".
            var w = Add<StatWidget>(parent, name);
            w.icon = Add<Image>(w.gameObject, "Icon");
            w.ticks = Child(w.gameObject, "Ticks").transform;
            for (int i = 0; i < 5; i++) Add<Image>(Child(w.ticks.gameObject, "Tick " + i), "Fill");
            w.iconTickBase = Art("tick");
            w.iconTickPowerUp = Art("tick power-up");
            w.extraPowerUpTickPrefab = Prefab(null, "Extra Ticks", null);
            Label(w.extraPowerUpTickPrefab, "Label");
            w.titleTerm = "Stats/" + name;
            w.descriptionTerm = "Stats/" + name + " Description";
            w.clickSound = Sound("click");
            return w;
        }

        /// An upgrades menu's description of the chosen stat, with its Upgrade button and price.
        static StatDescription Description(GameObject parent, UnityAction purchase)
        {
            // The Upgrade button holds the price label and icon, and clicking it calls the given
            // purchase method.
            var desc = Add<StatDescription>(parent, "Description");
            desc.titleLabel = Label(desc.gameObject, "Title");
            desc.destriptionLabel = Label(desc.gameObject, "Description");
            desc.statIcon = Add<Image>(desc.gameObject, "Icon");
            var upgrade = Button(desc.gameObject, "Upgrade", purchase).gameObject;
            desc.priceLabel = Label(upgrade, "Price");
            desc.priceIcon = Add<AutoImage>(upgrade, "Price Icon");
            return desc;
        }

        static void BuildCrewMenu()
        {
            // crewRefs lists the crew in s_crew order, so the menu follows BuildInventory's order.
            var go = Menu("Crew Upgrades", "menu-crew-upgrades");
            var menu = go.AddComponent<CrewUpgrade>();
            menu.rightPanel = true;
            menu.crewRefs = s_crew.Select(c => Ref(c)).ToList();
            var list = menu.crewTabs = Add<CrewList>(go, "Crew List");
            list.buttonPrefab = Prefab(null, "Crew Button", null);
            // The crew button template has a MenuListItem with a click sound and a Normal clip.
            // The icon template has an AutoImage.
            list.buttonPrefab.AddComponent<MenuListItem>().clickSound = Sound("click");
            Anim(list.buttonPrefab, "Normal");
            list.iconPrefab = Prefab(null, "Crew Icon", null);
            Add<AutoImage>(list.iconPrefab, "Icon");
            list.highlight = Child(list.gameObject, "Highlight");
            list.buttons = Child(list.gameObject, "Buttons");
            list.icons = Child(list.gameObject, "Icons");

            var stats = menu.statsPanel = Add<StatsPanel>(go, "Crew Member Panel");
            var scene = stats.crewImageScene = Add<CrewImageScene>(stats.gameObject, "Crew Image");
            Anim(scene.gameObject, "Idle");
            scene.modelHolder = Child(scene.gameObject, "Model").transform;
            scene.oldModel = Child(scene.gameObject, "Old Model").transform;
            stats.nameLabel = Label(stats.gameObject, "Name");
            stats.statsHighlight = Add<Image>(stats.gameObject, "Highlight");
            // The stats sit two levels down, under Stats/Stats in the crew member panel.
            stats.statsBase = Child(Child(stats.gameObject, "Stats"), "Stats");
            stats.windStat = Stat(stats.statsBase, "Wind");
            stats.luckStat = Stat(stats.statsBase, "Luck");
            stats.powerStat = Stat(stats.statsBase, "Power");
            stats.specialStat = Stat(stats.statsBase, "Special");
            Child(stats.powerStat.gameObject, "Button");
            stats.statDescription = Description(stats.gameObject, stats.PurchaseUpgrade);
            stats.highlightMoveTime = 0.2f;
            stats.silhouetteMaterial = new Material((Shader)null);
            stats.upgradeSound = Sound("upgrade");
            stats.tooltipTitleTerm = "Tooltip/Title";
            stats.tooltipDescTerm = "Tooltip/Description";
            stats.questionMarksTerm = "???";
            stats.lockedTerm = "Locked";
            stats.lockedDescTerm = "Locked Description";
        }

        /// <summary>
        /// Popup contents are prefabs in "menucommon" under the given ID.
        /// </summary>
        static T Content<T>(string name, string id) where T : PopupContent => Prefab("menucommon", name, id).AddComponent<T>();

        static void BuildPopups()
        {
            // The base popup, ID "popup", gets its own canvas through Overlay. The contents below
            // are separate prefabs.
            var popupGo = Prefab("menucommon", "Popup", "popup");
            var popup = popupGo.AddComponent<Popup>();
            Overlay(popupGo);
            popup.popupImage = Add<AutoImage>(popupGo, "Popup Image");
            popup.popup = Child(popupGo, "Popup");
            var backing = Child(popup.popup, "Backing");
            Add<Image>(backing, "Left");
            Add<Image>(backing, "Right");
            popup.closeButton = Child(popup.popup, "Close");

            var offline = Content<OffLinePopup>("Offline", "popup-offline");
            offline.popupImage = Art("offline");
            Button(offline.gameObject, "Cancel", offline.Cancel);
            // The break-box intro reuses OffLinePopup as its content type, without a Cancel
            // button.
            var intro = Content<OffLinePopup>("Break Box Intro", "popup-break-box-intro");
            intro.popupImage = Art("break box intro");
            var dlc = Content<DLCUpdatePopup>("DLC Update", "popup-dlc-update");
            dlc.popupImage = Art("dlc update");
            Button(dlc.gameObject, "Yes", dlc.OnChoiceUpdateYes);
            Button(dlc.gameObject, "No", dlc.OnChoiceUpdateNo);
            var quit = Content<QuitGame>("Quit Game", "popup-quit");
            quit.popupImage = Art("quit");
            Button(quit.gameObject, "Quit", quit.Quit);
            Button(quit.gameObject, "Cancel", quit.OnDismissPopup);
            // Two RefillEnergy popups at 10 diamonds each. Only popup-refill-energy gets an ad
            // panel, on the energy-refill placement.
            foreach (var (name, id) in new[] { ("Refill Energy", "popup-refill-energy"), ("Not Enough Energy", "popup-not-enough-energy") })
            {
                var refill = Content<RefillEnergy>(name, id);
                refill.popupImage = Art("energy");
                refill.energyPrice = Cost(10, s_diamonds);
                refill.storePopupRef = Ref("popup-buy-diamonds");
                refill.icon = Add<AutoImage>(refill.gameObject, "Icon");
                refill.label = Label(refill.gameObject, "Price");
                if (id == "popup-refill-energy") refill.adPanelPrefab = AdPanel("Energy Ad", AdSupport.ENERGY_REFILL_PLACEMENT);
                Button(refill.gameObject, "Buy", refill.BuyButton);
            }
            var buy = Content<BuyDiamonds>("Buy Diamonds", "popup-buy-diamonds");
            buy.popupImage = Art("diamonds");
            // First throws InvalidOperationException if no bundle has product diamonds_small, so
            // BuildInventory's Diamonds Pack must already exist.
            buy.bundle = s_storeBundles.First(b => b.productID == "diamonds_small");
            buy.priceLabel = Label(buy.gameObject, "Price");
            buy.storeLabel = Label(buy.gameObject, "Store", "Store");
            // The Store label starts hidden.
            buy.storeLabel.gameObject.SetActive(false);
            buy.purchaseFailedRef = Ref("popup-purchase-failed");
            Button(buy.gameObject, "Buy", buy.Purchase);
            var go = Content<GoToDiamonds>("Go To Diamonds", "popup-go-to-diamonds");
            Button(go.gameObject, "Go", go.Go);
            Content<PurchaseFailed>("Purchase Failed", "popup-purchase-failed");
            var showAd = Content<ShowAdPopup>("Show Ad", "popup-show-ad");
            showAd.popupImage = Art("show ad");
            Button(showAd.gameObject, "Yes", showAd.OnChoiceYes);
            Button(showAd.gameObject, "No", showAd.OnChoiceNo);
        }

        /// A refill popup's ad offer: a Watch button that shows the placement.
        static GameObject AdPanel(string name, string placement)
        {
            // An ad panel template with no bundle or ID: an In clip, the placement to show, a
            // failure popup and a Watch button.
            var go = Prefab(null, name, null);
            Anim(go, "In");
            var ad = go.AddComponent<WatchAdPanel>();
            ad.adPlacementString = placement;
            ad.watchAdFailPopupPrefab = Prefab(null, "Ad Failed", null);
            Button(go, "Watch", ad.WatchAd);
            return go;
        }

        static void BuildOptions()
        {
            // The credits live in "menus" without an ID, and the options menu holds the prefab
            // directly. AnimDone is sent 0.25 seconds after the credits' Out bool turns on.
            var creditsGo = Prefab("menus", "Credits", null);
            Anim(creditsGo, "In");
            Events(creditsGo, ("Out", false, "AnimDone"));
            var credits = creditsGo.AddComponent<Credits>();
            credits.headingPrefab = Prefab(null, "Heading", null);
            credits.headingPrefab.AddComponent<TextMeshProUGUI>();
            credits.namePrefab = Prefab(null, "Name", null);
            credits.namePrefab.AddComponent<TextMeshProUGUI>();
            credits.fillerImagePrefab = Prefab(null, "Filler Image", null);
            credits.fillerImagePrefab.AddComponent<AutoImage>();
            credits.creditList = Child(creditsGo, "Credit List").transform;
            credits.image = Add<AutoImage>(creditsGo, "Image");
            credits.BGImage = Add<Image>(creditsGo, "Background");
            credits.sectionSpacing = 40;
            credits.speed = 100;
            credits.imageTime = 2;
            credits.fadeTime = 1;
            credits.images = new[] { Art("credits 1"), Art("credits 2") };
            // Headings and names are terms, and only the design section has an image.
            credits.credits = new[]
            {
                new Credits.CreditsSection { heading = "Credits/Design", names = new[] { "Credits/Designer" }, image = Art("team") },
                new Credits.CreditsSection { heading = "Credits/Programming", names = new[] { "Credits/Programmer" } },
            };

            // Made with Prefab rather than Menu, so it is not in the state machine's lists.
            // MenuManager reaches it through optionsMenuRef, "menu-options".
            var optionsGo = Prefab("menus", "Options", "menu-options");
            Anim(optionsGo, "In", "Out");
            // MenuIn is sent once, 0.25 seconds after the menu starts. MenuOut is sent each time
            // the Out trigger is set.
            Events(optionsGo, (null, false, "MenuIn"), ("Out", true, "MenuOut"));
            var menu = optionsGo.AddComponent<OptionsMenu>();
            menu.menuIn = Sound("menu in");
            menu.menuOut = Sound("menu out");
            menu.creditsPrefab = creditsGo;
            menu.supportURLTerm = "SupportURL";
            menu.moreGamesURLTerm = "MoreGamesURL";
            var options = optionsGo.AddComponent<Options>();
            // Each toggle's On child sits under its button.
            options.musicOn = Child(Button(optionsGo, "Music", options.ToggleMusic).gameObject, "On");
            options.soundOn = Child(Button(optionsGo, "Sound", options.ToggleSound).gameObject, "On");
            Button(optionsGo, "Credits", menu.Credits);
            Button(optionsGo, "Support", menu.Support);
            Button(optionsGo, "More Games", menu.MoreGames);
            Button(optionsGo, "Restore Purchases", menu.RestorePurchases);
            Button(optionsGo, "Account", menu.UIAccountManagement);
            Button(optionsGo, "Close", menu.Close);
        }

        // ---- break boxes, power-ups and the environment upgrades (bundles "inventory", "levelcommon", "menus") ----

        static GameObject s_starterPack, s_dailyBoxUpgrade;

        /// The break-box state items (granted), the starter pack and the daily-box upgrade (not granted), a timed power-up,
        /// an extra ball, the rewards config of a box level, and the environment blocks with their images and power-ups.
        static void BuildBreakBoxItems()
        {
            // Two break-box state items, each granted at first boot. The big box's data names the
            // big break-box chapter and the free refill item by ID.
            Item<PlayerInventoryItemType>("Break Box Data", "break-box-data", 1).gameObject.AddComponent<BreakBoxData>();
            var big = Item<PlayerInventoryItemType>("Big Break Box Data", "big-break-box-data", 1).gameObject.AddComponent<BigBreakBoxData>();
            big.BigBreakBoxChapterRef = Ref("chapter-big-break-box");
            big.freeBigBoxReloadPowerup = Ref(Item<CurrencyBase>("Free Big Box Refill", "free-big-box-refill"));
            // The store's one-time goods (held at most once).
            GameObject OneTime(string name, string id) { var item = Item<CurrencyBase>(name, id); item.MaxAmount = 1; return item.gameObject; }
            // Three items held at most once and not granted. The starter pack and the daily
            // upgrade are kept in statics for the break-box corner and the big box timer.
            s_starterPack = OneTime("Starter Pack", "starter-pack");
            s_dailyBoxUpgrade = OneTime("Daily Break Box Upgrade", "upgrade-daily-break-box");
            var better = OneTime("Better Break Boxes", "upgrade-better-break-boxes");

            var boost = Item<PlayerInventoryTimedItem>("Power Boost", "power-up-power");
            // 0.1 minutes is six seconds.
            boost.durationInMinutes = 0.1f;
            var stat = boost.gameObject.AddComponent<BreakBoxRewardBallStat>();
            stat.effectsStatType = PlayerThrowable.StatType.POWER;
            stat.CardIcon = Art("power boost");
            var ball = Item<PlayerInventoryItemType>("Extra Driller", "extra-ball-driller").gameObject.AddComponent<BreakBoxRewardAdditionalBall>();
            // The extra ball is the second crew member, the Driller.
            ball.throwableRef = Ref(s_crew[1]);

            // s_boxRewards is set here, inside BuildInventory, before BuildBreakBoxLevels reads
            // it.
            var config = s_boxRewards = Prefab("levelcommon", "Break Box Rewards", "break-box-rewards").AddComponent<BreakBoxRewardsConfig>();
            config.BetterBreakBoxesUpgrade = better;
            BreakBoxRewardsConfig.RewardRarity Tier(float chance, params BreakBoxRewardsConfig.Reward[] rewards) => new BreakBoxRewardsConfig.RewardRarity
            {
                rewardChance = chance, CurrencyRewards = rewards.ToList(), PowerUpRewards = new List<BreakBoxRewardsConfig.Reward>(),
            };
            // The four tier chances sum to 1: 0.6 + 0.25 + 0.1 + 0.05. Common pays 50 coins,
            // uncommon one random pick from its one reward, rare a unique extra Driller, epic 10
            // diamonds.
            config.CommonRewards = Tier(0.6f, new BreakBoxRewardsConfig.Reward { text = "Coins", inventoryItemRef = Ref(s_coins), numberToReward = 50 });
            config.UncommonRewards = Tier(0.25f, new BreakBoxRewardsConfig.Reward { text = "Power Boost", inventoryItemRef = Ref(boost) });
            config.UncommonRewards.numberOfRandomRewards = 1;
            config.RareRewards = Tier(0.1f, new BreakBoxRewardsConfig.Reward { text = "Extra Driller", inventoryItemRef = Ref(ball), unique = true });
            config.EpicRewards = Tier(0.05f, new BreakBoxRewardsConfig.Reward { text = "Diamonds", inventoryItemRef = Ref(s_diamonds), numberToReward = 10 });

            // The break block is granted at first boot and gets the IDs "block-break",
            // "block-images-break" and "power-up-break". "power-up-wind" is the ID wind
            // resistance's powerUpRef names.
            EnvironmentBlock("Break Block", "break", 1, PlayerBlock.BlockType.BREAK_BLOCK, BreakBoxRewardEnviromentStat.EnviromentFeature.BREAK_BOX);
            EnvironmentPowerUp("Wind Boost", "power-up-wind", BreakBoxRewardEnviromentStat.EnviromentFeature.WIND_RESISTANCE);
            // The gold block and the crew capsule, each granted by its unlock tutorial (level 1-6 holds both).
            var unlock = Content<UnlockDescription>("Block Unlock", "popup-block-unlock");
            unlock.label = Label(unlock.gameObject, "Label");
            // The gold block and the crew capsule are not granted. Their tutorial IDs,
            // "tutorial-unlock-gold" and "tutorial-unlock-crew-capsule", are the ones
            // ConfigureLevel gives level 1-6. Their block IDs, "block-gold" and
            // "block-crew-capsule", are in the environment menu's list.
            foreach (var (name, id, type, feature) in new[]
            {
                ("Gold Block", "gold", PlayerBlock.BlockType.GOLD, BreakBoxRewardEnviromentStat.EnviromentFeature.GOLD_BLOCK),
                ("Crew Capsule", "crew-capsule", PlayerBlock.BlockType.CREW_CAPSULE, BreakBoxRewardEnviromentStat.EnviromentFeature.CREW_CAPSULE),
            })
            {
                var tutorial = Prefab("levelcommon", name + " Unlock", "tutorial-unlock-" + id).AddComponent<BlockUnlockTutorial>();
                tutorial.blockRef = Ref(EnvironmentBlock(name, id, -1, type, feature));
                tutorial.unlockBlockPrefabRef = Ref(unlock);
            }
        }

        /// A block type of the environment upgrades, with its images and its environment power-up.
        static PlayerBlock EnvironmentBlock(string name, string id, int granted, PlayerBlock.BlockType type, BreakBoxRewardEnviromentStat.EnviromentFeature feature)
        {
            var images = Prefab("inventory", name + " Images", "block-images-" + id).AddComponent<BlockImages>();
            images.icon = Art(name + " icon");
            images.image = Art(name);
            // id gives three IDs: "block-" + id for the item, "block-images-" + id for its images
            // and "power-up-" + id for its power-up.
            var block = Item<PlayerInventoryItemType>(name, "block-" + id, granted).gameObject.AddComponent<PlayerBlock>();
            block.blockType = type;
            block.upgradesData = Upgrades(block.gameObject);
            block.blockImagesRef = Ref(images);
            block.powerUpRef = Ref(EnvironmentPowerUp(name + " Boost", "power-up-" + id, feature));
            block.blockNameTerm = "Blocks/" + name;
            block.blockUpgradeDesc = "Blocks/" + name + " Upgrade";
            return block;
        }

        /// A timed environment power-up (a box reward): while held, one more level of its feature's upgrade.
        static BreakBoxRewardEnviromentStat EnvironmentPowerUp(string name, string id, BreakBoxRewardEnviromentStat.EnviromentFeature feature)
        {
            var item = Item<PlayerInventoryTimedItem>(name, id);
            // Environment power-ups last 30 minutes.
            item.durationInMinutes = 30f;
            var stat = item.gameObject.AddComponent<BreakBoxRewardEnviromentStat>();
            stat.featureType = feature;
            stat.CardIcon = Art(name);
            return stat;
        }

        /// The environment upgrades menu: the blocks and wind resistance on the left, the selected one's stat on the right.
        static void BuildEnvironmentMenu()
        {
            var go = Menu("Environment Upgrades", "menu-environment-upgrades");
            var menu = go.AddComponent<EnvironmentMenu>();
            menu.rightPanel = true;
            // The menu's blocks, in order, named by the IDs EnvironmentBlock gives them.
            menu.playerBlocksRefs = new List<UniqueIDRef> { Ref("block-break"), Ref("block-gold"), Ref("block-crew-capsule") };
            var list = menu.blocksTabs = Add<BlockList>(go, "Block List");
            list.buttonPrefab = Prefab(null, "Block Button", null);
            list.buttonPrefab.AddComponent<Image>();
            list.buttonPrefab.AddComponent<MenuListItem>().clickSound = Sound("click");
            Anim(list.buttonPrefab, "Normal");
            list.iconPrefab = Prefab(null, "Block Icon", null);
            Add<AutoImage>(list.iconPrefab, "Icon");
            list.windSprite = Art("wind");
            // Wind resistance is listed beside the blocks with its own sprite and found by the
            // same "wind-resistance" ID that energy uses.
            list.windResistanceRef = Ref("wind-resistance");
            list.highlight = Child(list.gameObject, "Highlight");
            list.buttons = Child(list.gameObject, "Buttons");
            list.icons = Child(list.gameObject, "Icons");

            var stats = menu.statsPanel = Add<BlockStatsPanel>(go, "Block Panel");
            var display = stats.blockDisplay = Add<BlockDisplay>(stats.gameObject, "Block Image");
            Anim(display.gameObject, "Transition");
            display.outImage = Add<AutoImage>(display.gameObject, "Out");
            display.inImage = Add<AutoImage>(display.gameObject, "In");
            stats.nameLabel = Label(stats.gameObject, "Name");
            stats.statsHighlight = Add<Image>(stats.gameObject, "Highlight");
            // Two stats, wind and frequency, for the selected block.
            stats.windStat = Stat(stats.gameObject, "Wind");
            stats.frequencyStat = Stat(stats.gameObject, "Frequency");
            stats.statDescription = Description(stats.gameObject, stats.PurchaseUpgrade);
            stats.upgradeSound = Sound("upgrade");
            stats.windImage = Art("wind");
            stats.questionMarksTerm = "???";
            stats.lockedTerm = "Locked";
            stats.lockedDescTerm = "Locked Description";
        }

        /// The menus' break-box corner: the daily free box, the feature's unlock reveal, and the power-up tray with the
        /// timed power-ups (buff bar) and the extra balls (extra squad).
        static void BuildBreakBoxCorner(GameObject canvas)
        {
            // Built on the menus canvas when that scene loads. Its item fields come from the
            // statics BuildBreakBoxItems set, and its data from the "break-box-data" item.
            var free = Add<FreeBreakBoxTimer>(canvas, "Free Break Box");
            // Part is Child under another name.
            GameObject Part(GameObject parent, string name) => Child(parent, name);
            free.LabelFreeBreakBox = Part(free.gameObject, "Free Label");
            free.LabelTimer = Label(free.gameObject, "Timer");
            free.LabelCollectNow = Label(free.gameObject, "Collect Now");
            free.ImageBreakBoxIcon = Part(free.gameObject, "Icon");
            free.ImageBreakBoxIconUncommon = Part(free.gameObject, "Icon Uncommon");
            free.CollectingFreeBreakBoxObj = Part(free.gameObject, "Collecting");
            Part(free.CollectingFreeBreakBoxObj, "bg");
            // The collecting object starts hidden.
            free.CollectingFreeBreakBoxObj.SetActive(false);
            free.LockOutGO = Part(free.gameObject, "Locked");
            free.UnLockOutGO = Part(free.gameObject, "Unlocked");
            free.ImagePlayBreakBox = Add<Image>(free.gameObject, "Collect");
            free.ButtonPlayBreakBox = free.ImagePlayBreakBox.gameObject.AddComponent<UnityEngine.UI.Button>();
            // The collect image carries the button that runs UIOnCollect.
            free.ButtonPlayBreakBox.onClick.AddPersistentListener(free.UIOnCollect);
            free.TreasureAnimImageCommon = Part(free.gameObject, "Treasure Common");
            free.TreasureAnimImageUncommon = Part(free.gameObject, "Treasure Uncommon");
            free.GreyScaleMat = new Material((Shader)null);
            free.NumberCounterGO = Part(free.gameObject, "Counter");
            free.RefillBar = Add<Image>(free.gameObject, "Refill Bar");
            free.BreakBoxDataRef = Ref("break-box-data");
            free.StarterPackInventoryItem = s_starterPack;
            free.DailyBreakBoxUpgrade = s_dailyBoxUpgrade;

            var revealGo = Child(canvas, "Break Box Revealer");
            revealGo.AddComponent<CanvasGroup>();
            revealGo.AddComponent<Image>();
            // The revealer covers the canvas with an Image and a button that calls OnPress. Its
            // robot has a Reveal clip, and its explosion prefab despawns once its particles are
            // done.
            var reveal = revealGo.AddComponent<BreakBoxRevealer>();
            revealGo.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(reveal.OnPress);
            reveal.bigBreakBoxDataRef = Ref("big-break-box-data");
            reveal.StarterPack = s_starterPack;
            reveal.Camera3DCharacterDisplay = Child(revealGo, "Character Display");
            Anim(Child(reveal.Camera3DCharacterDisplay, "Robot"), "Reveal");
            reveal.ExplosionPrefab = Prefab(null, "Reveal Explosion", null);
            reveal.ExplosionPrefab.AddComponent<PSDespawnOnDone>();
            reveal.CharacterRenderImage = Child(revealGo, "Character Render");
            reveal.CharacterRenderImage.AddComponent<RawImage>();

            var trayGo = Child(canvas, "Power Up Tray");
            Anim(trayGo, "In", "Out");
            var tray = trayGo.AddComponent<PowerUpTray>();
            tray.fadeAnim = Anim(Child(trayGo, "Fade"), "In", "Out");
            // The tray's screenCaster is the menus canvas's own raycaster.
            tray.screenCaster = canvas.GetComponent<GraphicRaycaster>();
            tray.buffScroll = Add<BuffScrollList>(trayGo, "Buff Scroll");
            tray.starterPackInventoryItem = s_starterPack;

            var buffGo = Child(trayGo, "Buff Bar");
            Anim(buffGo, "In", "Out");
            // The buff bar lists entries in a vertical layout under List, has a No Buffs object,
            // and has a collapsible group template for one power-up's entries.
            var buff = buffGo.AddComponent<BuffBarMenu>();
            buff.pTray = tray;
            buff.listSpawnPoint = Child(buffGo, "List").transform;
            buff.layoutGroup = buff.listSpawnPoint.gameObject.AddComponent<VerticalLayoutGroup>();
            buff.noBuffsLabel = Child(buffGo, "No Buffs");
            var entryGo = Prefab(null, "Power Up Entry", null);
            var entry = entryGo.AddComponent<TimedPowerupEntry>();
            entry.EffectedObjectIcon = Add<Image>(entryGo, "Crew Icon");
            entry.EffectedStatIcon = Add<Image>(entryGo, "Stat Icon");
            // Entry labels hold format strings: x{0} for the amount and {0} min for the time.
            entry.amountText = Label(entryGo, "Amount", "x{0}");
            entry.timeText = Label(entryGo, "Time", "{0} min");
            // One sprite for each StatType name and each EnviromentFeature name, so both arrays
            // follow their enums. Each environment icon size is 64 by 64.
            entry.ballStatIcons = Enum.GetNames(typeof(PlayerThrowable.StatType)).Select(Art).ToArray();
            entry.enviromentIcon = Enum.GetNames(typeof(BreakBoxRewardEnviromentStat.EnviromentFeature)).Select(Art).ToArray();
            entry.enviromentIconSizes = entry.enviromentIcon.Select(i => new Vector2(64f, 64f)).ToArray();
            entry.envFreqStatIcon = Art("frequency");
            entryGo.AddComponent<LayoutElement>();
            buff.powerUpPrefab = entry;
            // A group of one power-up's entries, collapsed behind a tap.
            var groupGo = Prefab(null, "Power Up Group", null);
            groupGo.AddComponent<Image>();
            groupGo.AddComponent<LayoutElement>();
            var group = buff.aggregatePrefab = groupGo.AddComponent<TimedPowerupAggregateEntry>();
            groupGo.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(group.ToggleCollapse);
            group.animationDuration = 0.2f;
            tray.NonCollapseList.Add(Button(buffGo, "Buffs", buff.ToggleCollapseList).gameObject);

            var squadGo = Child(trayGo, "Extra Squad");
            Anim(squadGo, "In", "Out");
            var squad = squadGo.AddComponent<ExtraSquadMenu>();
            squad.powerUpTray = tray;
            var squadEntryGo = Prefab(null, "Extra Ball Entry", null);
            var squadEntry = squadEntryGo.AddComponent<ExtraSquadUIEntry>();
            squadEntry.icon = Add<Image>(squadEntryGo, "Icon");
            squadEntry.text = Label(squadEntryGo, "Amount", "x{0}");
            // The entry template and the next-squad entry have the same parts: an icon and an x{0}
            // amount.
            squad.extraSquadMenuPrefab = squadEntry;
            var next = Button(squadGo, "Next Squad", squad.ToggleCollapseList).gameObject;
            squad.nextSquad = Add<ExtraSquadUIEntry>(next, "Next");
            squad.nextSquad.icon = Add<Image>(squad.nextSquad.gameObject, "Icon");
            squad.nextSquad.text = Label(squad.nextSquad.gameObject, "Amount", "x{0}");
            squad.squadList = Child(squadGo, "List").transform;
        }

        // ---- menus scene ----

        static void BuildMenusScene()
        {
            // The menus canvas holds MenuManager, with TouchScreen on the same object.
            var canvas = Child(null, "Menu Canvas");
            canvas.AddComponent<Canvas>();
            canvas.AddComponent<GraphicRaycaster>();
            canvas.AddComponent<TouchScreen>();
            var manager = canvas.AddComponent<MenuManager>();

            var machineGo = Child(canvas, "Menus");
            Anim(machineGo, "Idle", "Transition");
            var machine = machineGo.AddComponent<MenuStateMachine>();
            // MenuTransitionDone is sent 0.25 seconds after each Transition trigger.
            Events(machineGo, ("Transition", true, "MenuTransitionDone"));
            machine.menuTitle = Label(canvas, "Menu Title");
            machine.rightSideAnimator = Anim(Child(canvas, "Right Side"), "Out", "In");
            // Names and IDs come from s_menus, which BuildMenus filled during Build; the same
            // index means the same menu in both lists.
            machine.menuNames = s_menus.Select(m => m.name).ToList();
            machine.menuRefIDs = s_menus.Select(m => Ref(m.id)).ToList();
            machine.openSound = Sound("open");
            machine.closeSound = Sound("close");

            var tabs = Add<LeftTabs>(canvas, "Left Tabs");
            tabs.menuStateMachine = machine;
            // The four left tabs, each naming its menu through MenuRef.
            foreach (var name in new[] { "Chapter Select", "Crew Upgrades", "Environment Upgrades", "Store" })
            {
                var tab = Add<Tab>(tabs.gameObject, name);
                Anim(tab.gameObject, "Normal");
                tab.gameObject.AddComponent<MenuRef>().menuName = name;
                tab.pressSound = Sound("tab");
            }
            // GetChild(0) is the first tab added, Chapter Select.
            tabs.levelSelectTab = tabs.transform.GetChild(0).gameObject;

            var storeButtons = Child(canvas, "Store Buttons");
            manager.purchaseCoinsHudButton = Button(storeButtons, "Coins", manager.CoinsBarClick);
            manager.purchaseDiamondsHudButton = Button(storeButtons, "Diamonds", manager.DiamondBarClick);
            Button(storeButtons, "Energy", manager.EnergyBarClick);
            var energyTimer = Add<EnergyTimer>(storeButtons, "Energy Timer");
            Anim(energyTimer.gameObject, "Show");
            energyTimer.timerLabel = Label(energyTimer.gameObject, "Time");
            Button(canvas, "Options Button", manager.ShowOptions);
            // SetAsFirstSibling moves the shade to the front of the canvas's children, so it is
            // drawn behind the rest and only gets clicks that land outside them.
            Button(canvas, "Shade", machine.ShadeClicked).transform.SetAsFirstSibling();
            Button(canvas, "Connection Error", manager.OnConnectionErrorIconTouch);
            Button(canvas, "Back Button", machine.BackButton);
            var tooltipGo = Prefab(null, "Tooltip", null);
            Anim(tooltipGo, "In");
            var tooltip = tooltipGo.AddComponent<Tooltip>();
            tooltip.labelTitle = Label(tooltipGo, "Title");
            tooltip.labelDesc = Label(tooltipGo, "Description");
            Add<TooltipHandler>(canvas, "Tooltips").tooltipPrefab = tooltipGo;

            manager.menuStateMachine = machine;
            manager.leftTabs = tabs;
            manager.menuMusic = Sound("menu music");
            manager.optionsMenuRef = Ref("menu-options");
            manager.popupRef = Ref("popup");
            manager.refillEnergyRef = Ref("popup-refill-energy");
            manager.notEnoughRef = Ref("popup-not-enough-energy");
            manager.OfflinePopupRef = Ref("popup-offline");
            manager.BreakBoxIntroPopupRef = Ref("popup-break-box-intro");
            manager.BreakBoxShowAdPopupRef = Ref("popup-show-ad");
            manager.DLCUpdatePopupRef = Ref("popup-dlc-update");
            manager.goToDiamondsRef = Ref("popup-go-to-diamonds");
            manager.purchaseFailedRef = Ref("popup-purchase-failed");
            manager.quitGameRef = Ref("popup-quit");
            manager.tutorialPlayerThrowable = Ref(s_crew[0]);
            // The break-box chapter IDs are the ones BoxChapter gives in BuildBreakBoxLevels.
            BuildBreakBoxCorner(canvas);
            manager.breakBoxChapterRef = Ref("chapter-break-box");
            manager.bigBreakBoxChapterRef = Ref("chapter-big-break-box");
            manager.BigBreakBoxGetMoreShotsPopupRef = Ref("popup-big-break-box-more-shots");
            Button(canvas, "Break Boxes", manager.AttemptToGoToBreakBoxLevel);
            BuildBigBreakBoxTimer(canvas);
        }

        // ---- end of a level: pause, victory, game over, more shots, the rate prompt, the energy-use effect ----

        /// A screen's own canvas: it takes touches while the canvas under it is screened (TouchScreen turns its raycaster off).
        static void Overlay(GameObject go)
        {
            go.AddComponent<Canvas>();
            go.AddComponent<GraphicRaycaster>();
        }

        /// The HUD's end-of-level parts: coin, energy and star counters among its store buttons (the energy one with the
        /// bolt the energy-use effect starts from), the pause, victory and game-over screens, the upgrade-tutorial popup.
        static void BuildLevelEnd(HUD hud)
        {
            // The HUD canvas, the HUD's parent, gets a camera.
            hud.transform.parent.gameObject.AddComponent<Camera>();
            var store = hud.storeButtonsAnimator.gameObject;
            // Each counter is a rolling value synced with a currency item's amount.
            ValueRoller Counter(string name, Component currency)
            {
                var roller = Add<ValueRoller>(store, name);
                roller.valueLabel = Label(roller.gameObject, "Value");
                var sync = roller.gameObject.AddComponent<SyncInventoryAmount>();
                sync.valueRoller = roller;
                sync.inventoryItemRef = Ref(currency);
                return roller;
            }
            hud.coinsValueRoller = Counter("Coins", s_coins);
            hud.energyValueRoller = Counter("Energy", s_energy);
            // The bolt sits at Energy/Backing/Icon/Bolt.
            Child(Child(Child(hud.energyValueRoller.gameObject, "Backing"), "Icon"), "Bolt");
            var stars = Add<ValueRoller>(store, "Stars");
            stars.valueLabel = Label(stars.gameObject, "Value");
            stars.gameObject.AddComponent<SyncStars>();
            hud.energyUseEffectRef = Ref("effect-energy-use");
            hud.rateGamePopupRef = Ref("popup-love-game");
            // popup-love-game is the first of the three rate-prompt popups; it leads to
            // popup-rate-game or popup-whatwhat.
            hud.rateGameLevelNumber = 2;

            var tutorial = hud.gotoUpgradeTutorialPrefab;
            // Points the upgrade tutorial popup at the first crew member and at the Upgrade
            // Tutorial prefab made in BuildLevelEndPopups.
            tutorial.throwableToUpgrade = Ref(s_crew[0]);
            tutorial.upgradeTutorialRef = Ref("upgrade-tutorial");
            Overlay(tutorial.gameObject);
            Button(tutorial.gameObject, "Go", tutorial.GoToMenus);

            // The energy label and its icon, the path the screens' PlayLevel calls start the effect from.
            TextMeshProUGUI EnergyButton(GameObject parent, string name, UnityAction onClick)
            {
                // Builds Button/Energy/Icon and Button/Energy/Label and returns the label; callers
                // walk back up from it through parent links.
                var energy = Child(Button(parent, name, onClick).gameObject, "Energy");
                Child(energy, "Icon");
                return Label(energy, "Label");
            }

            var pauseGo = HudPrefab("Pause");
            Overlay(pauseGo);
            var pause = pauseGo.AddComponent<Pause>();
            // Its animations play while time is paused.
            pauseGo.GetComponent<Animator>().updateMode = AnimatorUpdateMode.UnscaledTime;
            // The animator runs in unscaled time, so AnimationEvents counts with unscaledDeltaTime
            // and OnClose still arrives 0.25 seconds after Out is set while time is paused.
            Events(pauseGo, ("Out", true, "OnClose"));
            var pauseButtons = Child(pauseGo, "Buttons");
            Button(pauseButtons, "Resume", pause.Close);
            pause.retryEnergyLabel = EnergyButton(Child(pauseButtons, "ReplayLayout"), "Replay", pause.Restart);
            // The label's parent is Energy and Energy's parent is the Replay button, so
            // replayButton is the button object.
            pause.replayButton = pause.retryEnergyLabel.transform.parent.parent.gameObject;
            pause.collectRewardButton = Child(pauseButtons, "Collect Reward");
            Button(pauseButtons, "Quit", pause.Quit);
            pause.menuIn = Sound("menu in");
            pause.menuOut = Sound("menu out");
            hud.pausePrefab = pauseGo;

            var overGo = HudPrefab("Game Over");
            Overlay(overGo);
            var over = overGo.AddComponent<GameOver>();
            over.image = Add<AutoImage>(overGo, "Image");
            over.cleanSlateImage = Art("clean slate lost");
            over.evictionImage = Art("eviction lost");
            over.loseMusic = Sound("lose");
            over.loseMusicLoop = Sound("lose loop");
            var overButtons = Child(overGo, "Buttons");
            over.retryEnergyLabel = EnergyButton(overButtons, "Replay", over.Retry);
            Button(overButtons, "Quit", over.Quit);
            hud.gameOverPrefab = overGo;

            var vicGo = HudPrefab("Victory");
            Overlay(vicGo);
            var vic = vicGo.AddComponent<Victory>();
            // ScoreIn and InAnimDone both have no parameter and the default time, so both are sent
            // in the same frame, ScoreIn first, 0.25 seconds after the screen starts. Each stream
            // event fires when its own trigger is set.
            Events(vicGo, (null, false, "ScoreIn"), (null, false, "InAnimDone"), ("Energy Stream", true, "EnergyStreamDone"), ("Coins Stream", true, "CoinsStreamDone"));
            vic.scoreRoller = Add<ValueRoller>(vicGo, "Score");
            vic.scoreRoller.valueLabel = Label(vic.scoreRoller.gameObject, "Value");
            vic.stars = Stars(Child(vicGo, "Stars"));
            vic.winMusic = Sound("win");
            vic.winMusicLoop = Sound("win loop");
            // One clip serves all three star sounds, and another serves all four reward sounds.
            vic.bronzeStar = vic.silverStar = vic.goldStar = Sound("star");
            vic.rewardSound = vic.coinStreamSound = vic.buttonsUpSound = vic.doublerInSound = Sound("reward");
            var rewards = vic.rewards = Add<Rewards>(vicGo, "Rewards");
            var rewardGo = Prefab(null, "Reward", null);
            Anim(rewardGo, "In");
            var reward = rewardGo.AddComponent<Reward>();
            reward.backing = Add<AutoImage>(rewardGo, "Backing");
            reward.icon = Add<AutoImage>(rewardGo, "Icon");
            reward.currencyIcon = Add<AutoImage>(rewardGo, "Currency Icon");
            reward.amount = Add<ValueRoller>(rewardGo, "Amount");
            reward.amount.valueLabel = Label(reward.amount.gameObject, "Value");
            reward.AmountObj = reward.amount.gameObject;
            reward.breakBoxAnchor = (RectTransform)Child(rewardGo, "Break Box Anchor").transform;
            reward.energyBacking = Art("energy backing");
            reward.breakBoxBacking = Art("break box backing");
            // Rewards and Victory share the reward and plus prefabs.
            rewards.rewardPrefab = vic.rewardPrefab = rewardGo;
            rewards.plusPrefab = vic.plusPrefab = Prefab(null, "Plus", null);
            Anim(rewards.plusPrefab, "In");
            rewards.coinDoubler = Prefab(null, "Coin Doubler", null);
            // The doubler's In clip is lengthened to 1.25 seconds.
            Anim(rewards.coinDoubler, "In").runtimeAnimatorController.animationClips[0].length = 1.25f;
            rewards.mergeEffect = Prefab(null, "Merge Effect", null);
            rewards.starSprites = new[] { Art("bronze"), Art("silver"), Art("gold") };
            rewards.blockSprite = vic.blockSprite = Art("block");
            rewards.destructionSprite = vic.destructionSprite = Art("destruction");
            rewards.coinSprite = Art("coin");
            rewards.rewardSound = rewards.mergeSound = Sound("reward");
            rewards.spacing = 10f;
            rewards.divide = 20f;
            rewards.collapseTime = rewards.splitTime = 0.25f;
            var streams = vic.crewStreamSpawner = Add<CrewStreamSpawner>(vicGo, "Crew Streams");
            streams.path = Add<Spline>(vicGo, "Crew Path");
            // Three path nodes, at (0, 0), (100, 50) and (200, 100).
            for (int i = 0; i < 3; i++) Child(streams.path.gameObject, "Node " + i).transform.localPosition = new Vector3(100f * i, 50f * i, 0f);
            var streamGo = Prefab(null, "Crew Stream", null);
            Anim(streamGo, "Stream");
            var stream = streamGo.AddComponent<CrewStream>();
            // CrewStreamMid and CrewStreamDone are sent together, 0.25 seconds after each stream
            // starts.
            Events(streamGo, (null, false, "CrewStreamMid"), (null, false, "CrewStreamDone"));
            stream.splineDrawer = Add<SplineDrawer>(streamGo, "Trail");
            stream.splineFollower = Add<SplineFollow>(streamGo, "Head");
            stream.icon = Add<AutoImage>(stream.splineFollower.gameObject, "Icon");
            streams.streamPrefabs = streamGo;
            streams.timeBetween = 0.2f;
            streams.streamSound = Sound("stream");
            vic.coinsPathEnd = Child(vicGo, "Coins Path End");
            vic.watchAdFailPopupPrefab = Prefab(null, "Ad Failed", null);
            vic.energyStreamStartNodes = new[] { Child(vicGo, "Energy Stream Start").transform };
            vic.coinStreamStartNodes = new[] { Child(vicGo, "Coins Stream Start").transform };
            vic.coinDoublerRef = Ref("coin-doubler");
            var vicButtons = Child(vicGo, "Buttons");
            vic.replayEnergyLabel = EnergyButton(vicButtons, "Replay", vic.Replay);
            vic.nextEnergyLabel = EnergyButton(vicButtons, "Next", vic.Next);
            // The label's parent, Energy, is the Next banner, and the next image goes on the Next
            // button above it.
            vic.nextEnergyBanner = vic.nextEnergyLabel.transform.parent.gameObject;
            vic.nextImage = Add<AutoImage>(vic.nextEnergyBanner.transform.parent.gameObject, "Image");
            vic.chapterSprite = Art("chapter select");
            Button(vicButtons, "Quit", vic.Quit);
            Button(vicButtons, "Facebook", vic.FacebookShare);
            Button(Child(vicGo, "Watch Ad"), "Button", vic.WatchAd);
            hud.victoryPrefab = vicGo;
        }

        /// The get-more-shots popup's free item, buttons and ad panel; the coin doubler; the energy-use effect; the rate
        /// prompt's three popups.
        static void BuildLevelEndPopups(RefillEnergy moreShots)
        {
            // Free Shots is an item that is not granted. The popup names it as its free refill
            // reward.
            moreShots.freeRefillRewardItemRef = Ref(Item<CurrencyBase>("Free Shots", "free-shots"));
            Button(moreShots.gameObject, "Buy", moreShots.BuyButton);
            Button(moreShots.gameObject, "No", moreShots.Cancel);
            moreShots.adPanelPrefab = AdPanel("More Shots Ad", AdSupport.SQUAD_REFILL_PLACEMENT);

            // The coin doubler, ID "coin-doubler", is held at most once. The store's Coin Doubler
            // bundle and Victory refer to it by that ID.
            Currency<CoinDoubler>("Coin Doubler", "coin-doubler", -1).MaxAmount = 1;

            // The upgrade tutorial the tutorial level's loss leads to (a Crew Upgrades menu parameter).
            var upGo = Prefab("menus", "Upgrade Tutorial", "upgrade-tutorial");
            var up = upGo.AddComponent<UpgradeTutorial>();
            up.loonyToons = Add<LoonyToons>(upGo, "Loony Toons");
            up.loonyToons.iris = (RectTransform)Child(up.loonyToons.gameObject, "Iris").transform;
            // The iris and both popups start hidden.
            up.loonyToons.iris.gameObject.SetActive(false);
            up.upgradeBrakerPopup = Child(upGo, "Upgrade Popup");
            Anim(up.upgradeBrakerPopup, "In", "Out");
            up.upgradeBrakerPopup.SetActive(false);
            up.returnToLevelPopup = Child(upGo, "Return To Level");
            Button(up.returnToLevelPopup, "Play", up.ReturnPopupDismiss);
            up.returnToLevelPopup.SetActive(false);
            // level-1-5 is chapter 1's fifth level, the one whose scene BuildLevelScene names for
            // this tutorial. bundle-starter-pack is the store's starter pack.
            up.levelDataRef = Ref("level-1-5");
            up.bundleStartTimerRef = Ref("bundle-starter-pack");

            var effectGo = Prefab("levelcommon", "Energy Use Effect", "effect-energy-use");
            effectGo.AddComponent<Camera>();
            var effect = effectGo.AddComponent<EnergyUseEffect>();
            // It plays while a paused level restarts.
            Anim(effectGo, "Effect").updateMode = AnimatorUpdateMode.UnscaledTime;
            // UseEnergy, Burst and EffectDone are sent together, in that order, 0.25 unscaled
            // seconds after the effect starts.
            Events(effectGo, (null, false, "UseEnergy"), (null, false, "Burst"), (null, false, "EffectDone"));
            var textGo = Prefab(null, "Energy Text", null);
            textGo.AddComponent<Text>();
            effect.text = textGo.AddComponent<AnimatedText>();
            effect.lineRenderer = Add<LineRenderer>(effectGo, "Lightning");
            effect.orbObj = Child(effectGo, "Orb");
            effect.explosionObj = Child(effectGo, "Explosion");
            effect.lightningSound = Sound("lightning");
            effect.burstSound = Sound("burst");

            var love = Content<LoveGame>("Love Game", "popup-love-game");
            love.popupImage = Art("love game");
            // Love Game leads by these IDs to the rate popup or the whatwhat popup.
            love.rateGameRef = Ref("popup-rate-game");
            love.whatWhatRef = Ref("popup-whatwhat");
            Button(love.gameObject, "Yes", love.HeckYes);
            Button(love.gameObject, "No", love.HeckNo);
            var rate = Content<RateGame>("Rate Game", "popup-rate-game");
            rate.popupImage = Art("rate game");
            Button(rate.gameObject, "Rate", rate.RateTheGame);
            Button(rate.gameObject, "No Thanks", rate.NoThanks);
            var what = Content<Whatwhat>("Whatwhat", "popup-whatwhat");
            what.popupImage = Art("whatwhat");
            what.backingSprite = Art("whatwhat backing");
            what.supportURLTerm = "SupportURL";
            Button(what.gameObject, "Contact Support", what.ContactSupport);
            Button(what.gameObject, "No Thanks", what.NoThanks);
        }

        // ---- break-box levels: the box-opening chapter and the weekly big break box (bundles "levelcommon", "menucommon") ----

        static BreakBoxRewardsConfig s_boxRewards;

        /// The model a break box shows (a unit cube's mesh).
        static GameObject BoxModel()
        {
            var model = Engine.NewPrefab("Break Box Model");
            // The mesh holds only bounds one unit wide in each direction, centred on the origin.
            model.AddComponent<MeshFilter>().sharedMesh = new Mesh { bounds = new Bounds(Vector3.zero, Vector3.one) };
            return model;
        }

        /// A level of a break-box chapter: its data (a mode, the first crew member) and its scene.
        static LevelDataObject BoxLevel(string name, string mode, Action<GameObject> fill)
        {
            // The level's ID is "level-" plus the lower-case name with dashes: "Break Box 1" gives
            // "level-break-box-1". Its scene, named like the level, goes in ChapterBundle, and
            // fill builds that scene around a Level Data object.
            var level = Prefab("levelcommon", name, "level-" + name.ToLower().Replace(' ', '-')).AddComponent<LevelDataObject>();
            level.DisplayName = name;
            level.levelScene = Ref(name);
            level.GameMode = Ref(mode);
            // Box levels throw only the first crew member.
            level.ballRefs = new List<UniqueIDRef> { Ref(s_crew[0]) };
            Engine.AddScene(ChapterBundle, name, () => fill(new GameObject("Level Data")));
            return level;
        }

        static BreakBoxChapter BoxChapter(string id, params LevelDataObject[] levels)
        {
            // The chapter's name and ID are both id. It uses ChapterBundle, pays no gold per star,
            // and its one suburb costs no energy.
            var chapter = Prefab("inventory", id, id).AddComponent<BreakBoxChapter>();
            chapter.isSpecialChapter = true;
            chapter.levelsAssetBundle = ChapterBundle;
            chapter.goldPerStar = new[] { 0, 0, 0 };
            chapter.suburbSize = 1;
            chapter.suburbEnergyCost = new[] { 0 };
            chapter.levelRefs = levels.Select(l => Ref(l)).ToList();
            return chapter;
        }

        /// The box-opening chapter (the level for n boxes is its n-th, the last for more): a level with one box placeholder
        /// and one with four. The weekly chapter: two levels with a tower, half of it to break. Their mode data, the reward
        /// cards and the big box's popups.
        static void BuildBreakBoxLevels()
        {
            // Boxes(count) places count boxes 2 apart from x -3, half a unit up at z 10, so 4
            // boxes sit at -3, -1, 1 and 3. Any character hit destroys a box, and each pays out
            // from s_boxRewards.
            Action<GameObject> Boxes(int count) => data =>
            {
                for (int i = 0; i < count; i++)
                {
                    var box = new GameObject("Break Box " + i);
                    box.transform.position = new Vector3(-3f + 2f * i, 0.5f, 10f);
                    box.AddComponent<Rigidbody>();
                    box.AddComponent<BoxCollider>();
                    box.AddComponent<DestructibleObject>().alwaysDestroyFromCharacterHit = true;
                    var anchor = new GameObject("Model");
                    anchor.transform.SetParent(box.transform, false);
                    box.AddComponent<GameLevelBreakBoxModel>().childAnchor = anchor.transform;
                    box.AddComponent<GameLevelBreakBoxReward>().rewardsConfig = s_boxRewards;
                }
            };
            LevelDataObject Level(string name, string mode, Action<GameObject> fill)
            {
                // level starts null so the lambda can capture it. The lambda runs only when the
                // scene is built, after level has been assigned, and links that scene's LevelData
                // to it.
                LevelDataObject level = null;
                level = BoxLevel(name, mode, data => { data.AddComponent<LevelData>().levelDataObjectRef = level.GetComponent<UniqueID>(); fill(data); });
                return level;
            }
            // The box-opening chapter: level 1 with one box, level 2 with four.
            BoxChapter("chapter-break-box", Level("Break Box 1", "mode-break-box", Boxes(1)), Level("Break Box 2", "mode-break-box", Boxes(4)));
            // Both weekly levels share this 3 by 4 wood tower.
            Action<GameObject> tower = data => Tower("Tower", 0f, 3, 4);
            BoxChapter("chapter-big-break-box", Level("Big Break Box 1", "mode-big-break-box", tower), Level("Big Break Box 2", "mode-big-break-box", tower));

            var boxMode = Prefab("levelcommon", "Break Box Mode", "mode-break-box").AddComponent<DataGameModeBreakBox>();
            // The mode prefabs have no bundle or ID; their data prefabs in "levelcommon" hold
            // them.
            boxMode.gameModePrefab = Prefab(null, "Break Box Mode", null).AddComponent<GameLevelModeBreakBox>();
            var goal = GoalPrefab<BreakBoxChestGoal>("Break Box Goal");
            goal.GetComponent<BreakBoxChestGoal>().amountLabel = Label(goal, "Amount");
            goal.GetComponent<BreakBoxChestGoal>().boxIcon = Add<AutoImage>(goal, "Icon");
            Label(Child(goal, "ImageCards"), "TextNum");
            boxMode.goalMenuPrefab = goal;
            // Ref on the rewards screen's transform finds its UniqueID, "ui-break-box-rewards".
            boxMode.VictoryHUDMenu = Ref(RewardCards().transform);

            var bigMode = Prefab("levelcommon", "Big Break Box Mode", "mode-big-break-box").AddComponent<DataGameModeBigBreakBox>();
            var big = Prefab(null, "Big Break Box Mode", null).AddComponent<GameLevelModeBigBreakBox>();
            // The big box is won by breaking half the tower.
            big.percentageToWin = 50f;
            bigMode.gameModePrefab = big;
            bigMode.BigBreakBoxDataref = Ref("big-break-box-data");
            bigMode.rewardData = s_boxRewards;
            bigMode.loseUiPrefabRef = Ref("popup-big-break-box-fail");

            var fail = Content<BigBreakBoxFailPopup>("Big Break Box Fail", "popup-big-break-box-fail");
            // The fail popup has its own percent goal bar, built like the HUD's.
            var failGoal = GoalPrefab<PercentGoal>("Big Break Box Goal");
            fail.goalPrefab = failGoal.GetComponent<PercentGoal>();
            fail.goalPrefab.fillBar = Add<FillBar>(failGoal, "Bar");
            fail.goalPrefab.fillBar.barMask = (RectTransform)Child(fail.goalPrefab.fillBar.gameObject, "Mask").transform;
            fail.goalPrefab.goalPosition = (RectTransform)Child(failGoal, "Goal Marker").transform;
            fail.goalPrefab.barParticles = Add<ParticleSystem>(failGoal, "Bar Particles");
            fail.breakBoxIcon = Art("big break box");
            fail.BigBreakBoxDataRef = Ref("big-break-box-data");
            fail.storePopupRef = Ref("popup-buy-diamonds");
            var yes = Button(fail.gameObject, "Yes", fail.PurchaseSquadRefill).gameObject;
            fail.TextObjForPrice = Label(yes, "Price");
            // The price text and the Free child both sit on the Yes button.
            fail.priceTextObj = fail.TextObjForPrice.gameObject;
            fail.freeTextObj = Child(yes, "Free");
            Button(fail.gameObject, "No", fail.NoRefillChosen);
            // A format string with one slot for the days.
            fail.TextDaysLeft = Label(fail.gameObject, "Days Left", "{0} days left");
            fail.ballIcon1 = Add<Image>(fail.gameObject, "Crew 1");
            fail.ballIcon2 = Add<Image>(fail.gameObject, "Crew 2");
            fail.goalPos = Child(fail.gameObject, "Goal").transform;
            fail.boxImagePos = Child(fail.gameObject, "Box").transform;

            // The more-shots popup has the same price and Free parts, on its Get button.
            var more = Content<BigBreakBoxGetMoreShotsPopup>("Big Break Box More Shots", "popup-big-break-box-more-shots");
            more.popupImage = Art("more crew");
            more.storePopupRef = Ref("popup-buy-diamonds");
            more.BigBreakBoxDataRef = Ref("big-break-box-data");
            var get = Button(more.gameObject, "Get", more.OnGetMoreShots).gameObject;
            more.TextObjForPrice = Label(get, "Price");
            more.priceTextObj = more.TextObjForPrice.gameObject;
            more.freeTextObj = Child(get, "Free");
        }

        /// The reward cards shown over the HUD: a face-down card template (a button that flips the pressed card) and Collect.
        static GameObject RewardCards()
        {
            var go = Prefab("levelcommon", "Break Box Rewards Screen", "ui-break-box-rewards");
            go.AddComponent<CanvasGroup>();
            var ui = go.AddComponent<UIBreakBoxRewards>();
            ui.titleText = Label(go, "Title");
            ui.ScrollContent = (RectTransform)Child(go, "Content").transform;
            // One face-down card under Content is the card template and also ScrollContentRow1.
            // Its button calls UIPressCard.
            var card = Child(ui.ScrollContent.gameObject, "Card");
            card.AddComponent<Image>();
            card.AddComponent<UnityEngine.UI.Button>().onClick.AddPersistentListener(ui.UIPressCard);
            card.AddComponent<UIBreakBoxRewardCard>();
            var face = Child(card, "CardImage");
            face.AddComponent<Image>();
            Label(Child(face, "CounterImage"), "CounterText");
            Add<Image>(face, "TopImage");
            var bottom = Child(face, "BottomImage");
            Add<Image>(bottom, "icon");
            Label(bottom, "textNum");
            Label(face, "MidLowerText");
            Add<Image>(face, "CenterImage");
            Label(face, "LowerText");
            Child(card, "CardHidden");
            ui.ScrollContentRow1 = (RectTransform)card.transform;
            // Four flip sound variants, each with one clip, and four empty particle slots.
            ui.flipSfx = Enumerable.Range(0, 4).Select(i => new UIBreakBoxRewards.AudioClipVariants { clips = new List<AudioClip> { Sound("flip") } }).ToList();
            ui.flipParticles = new GameObject[4];
            ui.SpriteCoin = Art("coin");
            ui.SpriteDiamonds = Art("diamond");
            ui.SpriteEnergy = Art("energy");
            ui.SpriteCardBGRarityCommon = Art("common frame");
            ui.SpriteCardBGRarityUncommon = Art("uncommon frame");
            ui.SpriteCardBGRarityRare = Art("rare frame");
            ui.SpriteCardBGRarityEpic = Art("epic frame");
            ui.SpriteCardBGRarityUnique = Art("unique frame");
            ui.SpriteEffectStatPower = Art("power stat");
            ui.SpriteEffectStatLuck = Art("luck stat");
            ui.SpriteEffectStatPoints = Art("points stat");
            ui.SpriteEnviroBreakBox = Art("break box feature");
            ui.SpriteEnviroCrewCapsule = Art("crew capsule feature");
            ui.SpriteEnviroGoldBlock = Art("gold block feature");
            ui.SpriteEnviroGuestCapsule = Art("guest capsule feature");
            ui.SpriteEnviroWindResistance = Art("wind resistance feature");
            ui.SpriteEnviroWindPowerup = Art("wind power-up");
            ui.SpriteEnviroBlocksPowerUp = Art("blocks power-up");
            ui.ButtonCollect = Button(go, "Collect", ui.UIButtonCollect).gameObject;
            return go;
        }

        /// The menus' weekly big break box: its play button, the daily crew timer and refill bar, the box's health bar.
        static void BuildBigBreakBoxTimer(GameObject canvas)
        {
            // The big box widget on the menus canvas, with its refill bar under Refill/Back/Mask
            // and its health bar under Health/Back.
            var go = Child(canvas, "Big Break Box");
            go.AddComponent<Image>();
            var t = go.AddComponent<BigBreakBoxTimer>();
            t.LabelFreeBreakBox = Child(go, "Free Label");
            t.LabelNewBreakBox = Child(go, "New Label");
            t.LabelTimer = Label(go, "Timer");
            t.LabelAltdaysLeft = Label(go, "Alt Days Left");
            t.LabelCollectNow = Label(go, "Collect Now");
            t.ImageBreakBoxIcon = Child(go, "Icon");
            t.LockOutGO = Child(go, "Locked");
            t.UnLockOutGO = Child(go, "Unlocked");
            t.ImagePlayBreakBox = Add<Image>(go, "Play");
            t.ButtonPlayBreakBox = t.ImagePlayBreakBox.gameObject.AddComponent<UnityEngine.UI.Button>();
            // The play image carries the button that runs UIOnPlayBigBreakBox.
            t.ButtonPlayBreakBox.onClick.AddPersistentListener(t.UIOnPlayBigBreakBox);
            t.GreyScaleMat = new Material((Shader)null);
            t.NumberCounterGO = Child(go, "Counter");
            var frame = Child(go, "Refill");
            frame.AddComponent<Image>();
            t.RefillBar = Add<Image>(Child(Child(frame, "Back"), "Mask"), "Refill Bar");
            t.ImageBigBreakBoxHealth = Add<Image>(Child(Child(go, "Health"), "Back"), "Health Bar");
            t.LabelDaysLeft = Label(Child(go, "Days"), "Days Left");
            t.BigBreakBoxDataRef = Ref("big-break-box-data");
            // The starter pack item is the static that BuildBreakBoxItems set.
            t.StarterPackInventoryItem = s_starterPack;
        }
    }
}
