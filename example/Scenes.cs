// The host's part of Unity: the scenes and prefabs the scripts expect, as a scene file and the
// inspector would hold them (objects, components, serialized fields, Button listeners), and the
// stand-ins pointed at example/data. Deterministic and reusable: the tests build the same layout.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using TMPro;
using Michsky.UI.Zone;
using RenderHeads.Media.AVProVideo;
using EvdaVo;
using EvdaVo.Areas;
using EvdaVo.Auth;
using EvdaVo.Buttons;
using EvdaVo.Components;
using EvdaVo.Database;
using EvdaVo.Lists;
using EvdaVo.Menu;
using EvdaVo.Modals;
using EvdaVo.Stages;
using EvdaVo.Users;
using EvdaVo.Widgets;

namespace Example
{
    /// <summary>
    /// Scenes builds each scene the scripts load, and each addressable prefab, as plain objects
    /// with components and serialized fields. The builders are registered with HeadlessHost, which
    /// calls them when a scene or prefab is needed. The shared `seed` field holds the raw
    /// firestore.json. RegisterAll must set it before any area or stage prefab is built, because
    /// those read their doors, zones, tracks and actions from it. Find and PathName define the
    /// "name#N" path form that Program's commands and `show` share.
    /// </summary>
    public static class Scenes
    {
        /// <summary>The version the data's config accepts on every platform.</summary>
        public const string Version = "1.0.0";
        /// <summary>The loopback port of the web services stand-in, as named by the config's URLs.</summary>
        public const int Port = 47615;
        /// <summary>Written in the seed's image URLs in place of the data folder's absolute path.</summary>
        public const string DataToken = "{DATA}";

        /// <summary>Paths (as `show` prints them) of the objects the jobs use.</summary>
        public static class Paths
        {
            /// <summary>
            /// These paths follow the object names and nesting in the Build* methods, so renaming
            /// or moving an object there means changing its path here. Continue and OldLogIn exist
            /// only in the Login scene, where the LogIn form sits directly under the Splash Screen.
            /// </summary>
            public const string InitStatus = "InitGame/Status", InitLoading = "InitGame/Loading";
            public const string Splash = "Splash Screen", Spanish = "Splash Screen/Language/Spanish", English = "Splash Screen/Language/English";
            public const string LogIn = "Splash Screen/Login/LogIn", LoginEmail = LogIn + "/Email", LoginPassword = LogIn + "/Password", SignIn = LogIn + "/Sign In";
            public const string Register = "Splash Screen/Login/Register", RegisterEmail = Register + "/Email", RegisterPassword = Register + "/Password", SignUp = Register + "/Sign Up";
            public const string MainPanels = "Main Panels", Home = "Main Panels/Home", Background = "Background";
            public const string Festivals = Home + "/Festivals/Content", Complexes = Home + "/Complexes/Content", Recommendations = Home + "/Recommendations/Content";
            public const string Places = Home + "/Places/List", MusicEvents = Home + "/Places/Music Events", Stats = Home + "/Stats";
            public const string Logout = Home + "/Logout", Exit = Home + "/Exit", HelpHint = Home + "/Help Hint", Help = Home + "/Help";
            public const string ModalWindows = "Modal Windows", FestivalEvents = "Modal Windows/Festival Events";
            public const string Areas = "Areas", Loader = "Loader", ContentManager = "ContentManager", VideoClips = "ContentManager/VideoClips";
            /// <summary>
            /// The player prefab's root is named "Player". These paths expect the placed copy's
            /// name with the "(Clone)" suffix.
            /// </summary>
            public const string Player = "Player(Clone)", CloseScreen = "Player(Clone)/Screen Group/Close";
            public const string Continue = "Splash Screen/Continue", OldLogIn = "Splash Screen/LogIn";

            /// <summary>A zone trigger: Areas/{areaId}/Stages/{triggerPrefabCode}/Stage Set/{triggerCode}.</summary>
            public static string Trigger(string areaId, string prefab, string trigger) => $"Areas/{areaId}/Stages/{prefab}/Stage Set/{trigger}";
        }

        /// <summary>
        /// Set by RegisterAll from the file as it is on disk: without the data token replaced and
        /// without LoadData's edit. Docs reads through it, so calling Docs before RegisterAll
        /// dereferences null.
        /// </summary>
        static JObject seed;

        #region Data and services
        /// <summary>
        /// The Firestore seed (with the data folder put in its image URLs) and the accounts into the Firebase
        /// stand-ins. edit may change the seed first (e.g. config.remote.maintenance = true).
        /// </summary>
        public static void LoadData(string dataDir, System.Action<JObject> edit = null)
        {
            // The absolute path goes into the image URLs. Backslashes become forward slashes, so
            // "C:\app\data" is written as "C:/app/data".
            dataDir = Path.GetFullPath(dataDir);
            string seedText = File.ReadAllText(Path.Combine(dataDir, "firestore.json")).Replace(DataToken, dataDir.Replace('\\', '/'));
            // With date parsing off, date strings stay strings, so ToString writes them back
            // unchanged instead of reformatted.
            var json = JObject.Load(new Newtonsoft.Json.JsonTextReader(new StringReader(seedText)) { DateParseHandling = Newtonsoft.Json.DateParseHandling.None });
            edit?.Invoke(json);
            string text = json.ToString();
            // FirebaseFirestore.Load takes a file, so the edited seed goes to a temp file. The
            // process id in the name keeps parallel runs apart, and finally deletes the file even
            // when Load throws.
            string resolved = Path.Combine(Path.GetTempPath(), "evdavo-example-firestore-" + System.Environment.ProcessId + ".json");
            File.WriteAllText(resolved, text);
            try { Firebase.Firestore.FirebaseFirestore.Load(resolved); }
            finally { File.Delete(resolved); }
            Firebase.Auth.FirebaseAuth.LoadAccounts(Path.Combine(dataDir, "accounts.json"));
        }

        /// <summary>The loopback web services (IP check, country, video host) and the video host's API prefix pointed at them.</summary>
        public static void StartServices(string dataDir, int port = Port)
        {
            // The config is read straight from the file, so an edit passed to LoadData does not
            // reach the key given to the services.
            var config = (JObject)Seed(dataDir)["config"]["remote"];
            WebServices.LocalWebServices.Start(port, Path.Combine(dataDir, "countries.json"), Path.Combine(dataDir, "playback_links.json"), (string)config["vimeo_key"]);
            // Requests to the video host's API prefix are mapped to the local services. BaseUrl is
            // read after Start, once the port is bound.
            System.Environment.SetEnvironmentVariable("UNITY_URL_MAP", "https://api.vimeo.com=" + WebServices.LocalWebServices.BaseUrl);
        }

        /// <summary>The Windows desktop player, or Android (the mobile paths); the version the config accepts.</summary>
        public static void SetPlatform(bool android)
        {
            // Each call resets the version, so any other version must be set after this call.
            Application.version = Version;
            Application.platform = android ? RuntimePlatform.Android : RuntimePlatform.WindowsPlayer;
            Application.isMobilePlatform = android;
        }

        /// <summary>
        /// Parses the file anew on every call, with no token replacement.
        /// </summary>
        static JObject Seed(string dataDir) => JObject.Parse(File.ReadAllText(Path.Combine(dataDir, "firestore.json")));
        /// <summary>
        /// Each collection is a JSON object keyed by document id. The documents are its property
        /// values, in file order.
        /// </summary>
        static IEnumerable<JObject> Docs(string collection) => ((JObject)seed[collection]).Properties().Select(p => (JObject)p.Value);
        #endregion

        /// <summary>Registers the scenes and the addressable prefabs (one per area MainPrefab and per zone trigger prefab in the data).</summary>
        public static void RegisterAll(string dataDir)
        {
            // The prefab factories registered below run later. They read `seed` when they run, so
            // it must be set first.
            seed = Seed(dataDir);
            // Prefabs are built once and shared, so every scene refers to the same prefab objects.
            Prefabs p = BuildPrefabs();
            HeadlessHost.RegisterScene("Init", BuildInit);
            HeadlessHost.RegisterScene("Menu", () => BuildMenu(p));
            HeadlessHost.RegisterScene("World", () => BuildWorld(p));
            HeadlessHost.RegisterScene("Splash", BuildSplash);
            HeadlessHost.RegisterScene("Login", () => BuildLogin(p));
            HeadlessHost.RegisterScene("DataManager", BuildDataManager);
            // Distinct registers a prefab code once even when several areas use it. Each foreach
            // iteration has its own `code`, so each factory builds its own prefab.
            foreach (string code in Docs("areas").Select(a => (string)a["mainPrefab_code"]).Distinct())
                HeadlessHost.RegisterAddressable(code, HeadlessHost.Prefab(() => AreaPrefab(code)));
            foreach (string code in Docs("zones").Select(z => (string)z["trigger_prefab_code"]).Distinct())
                HeadlessHost.RegisterAddressable(code, HeadlessHost.Prefab(() => StagePrefab(code)));
        }

        #region Helpers
        static GameObject Obj(string name, Transform parent = null, bool active = true)
        {
            var go = new GameObject(name);
            // worldPositionStays false keeps the new object's local position and rotation as set,
            // relative to its parent.
            if (parent != null) go.transform.SetParent(parent, false);
            if (!active) go.SetActive(false);
            return go;
        }

        static T Add<T>(string name, Transform parent = null) where T : Component => Obj(name, parent).AddComponent<T>();

        static TMP_Text Text(string name, Transform parent, string text = "")
        {
            var t = Add<TextMeshProUGUI>(name, parent);
            t.text = text;
            return t;
        }

        static TMP_InputField Field(string name, Transform parent) => Add<TMP_InputField>(name, parent);

        /// <summary>
        /// Listeners are added, and later invoked, in argument order. The Spanish button therefore
        /// changes the language before LanguageSelected runs.
        /// </summary>
        static Button Btn(string name, Transform parent, params UnityAction[] onClick)
        {
            var b = Add<Button>(name, parent);
            foreach (var a in onClick) b.onClick.AddListener(a);
            return b;
        }

        static Animator Anim(GameObject go) => go.AddComponent<Animator>();

        /// <summary>
        /// Fills a field the way the inspector would, by name, so the string must match the field's
        /// name in the script exactly.
        /// </summary>
        static T Set<T>(T c, string field, object value) where T : Component => HeadlessHost.Set(c, field, value);

        /// <summary>A Background with an Animator and one child (MenuManager shows / hides it).</summary>
        static Animator Background()
        {
            var bg = Obj("Background");
            Obj("Backdrop", bg.transform);
            return Anim(bg);
        }
        #endregion

        #region Prefabs
        sealed class Prefabs
        {
            public GameObject Modal, ScrollButton, FestivalCard, ComplexCard, RecommendationCard, EventsWindow, AreasWindow, PlacesWindow, Player;
        }

        static Prefabs BuildPrefabs()
        {
            var p = new Prefabs
            {
                Modal = HeadlessHost.Prefab(ModalPrefab),
                ScrollButton = HeadlessHost.Prefab(ScrollButtonPrefab),
                FestivalCard = HeadlessHost.Prefab(() => CardPrefab<FestivalButton>("FestivalCard")),
                ComplexCard = HeadlessHost.Prefab(() => CardPrefab<ComplexButton>("ComplexCard")),
                RecommendationCard = HeadlessHost.Prefab(RecommendationCardPrefab),
                Player = HeadlessHost.Prefab(PlayerPrefab),
            };
            // The windows are added after the initializer because they need p.ScrollButton. The
            // lambdas capture p and read it when the prefab is built.
            p.EventsWindow = HeadlessHost.Prefab(() => TitledWindowPrefab<EventsModal>("EventsWindow", p.ScrollButton));
            p.AreasWindow = HeadlessHost.Prefab(() => TitledWindowPrefab<AreasModal>("AreasWindow", p.ScrollButton));
            p.PlacesWindow = HeadlessHost.Prefab(() => ListWindowPrefab<PlacesModal>("PlacesWindow", p.ScrollButton));
            return p;
        }

        static GameObject ModalPrefab()
        {
            var root = Obj("CustomModal");
            Anim(root);
            var modal = root.AddComponent<CustomModal>();
            Set(modal, "_title", Text("Title", root.transform));
            Set(modal, "_description", Text("Description", root.transform));
            // The close button's only listener is the modal's own CloseModal.
            Btn("Close", root.transform, modal.CloseModal);
            return root;
        }

        static GameObject ScrollButtonPrefab()
        {
            var root = Obj("ScrollButton");
            root.AddComponent<Button>();
            var sb = root.AddComponent<ScrollButton>();
            Set(sb, "Title", Text("Title", root.transform));
            Set(sb, "Description", Text("Description", root.transform));
            Set(sb, "Img", Add<Image>("Img", root.transform).gameObject);
            return root;
        }

        /// <summary>A festival or complex card: the card itself is the visit button; Events and Areas buttons with normal and highlighted captions.</summary>
        static GameObject CardPrefab<T>(string name) where T : MonoBehaviour
        {
            var root = Obj(name);
            root.AddComponent<Button>();
            var card = root.AddComponent<T>();
            Set(card, "_image", Add<Image>("Image", root.transform).gameObject);
            Set(card, "_image1", Add<Image>("Thumbnail", root.transform).gameObject);
            Set(card, "_title", Text("Title", root.transform));
            Set(card, "_descripcion", Text("Description", root.transform));
            // Each caption field name is the button field plus a suffix: "_btn2" gets
            // "_btn2Normal" and "_btn2HL", both texts under the "Areas" button.
            foreach (var (field, label) in new[] { ("_btn1", "Events"), ("_btn2", "Areas") })
            {
                var b = Btn(label, root.transform);
                Set(card, field, b);
                Set(card, field + "Normal", Text("Normal", b.transform));
                Set(card, field + "HL", Text("Highlighted", b.transform));
            }
            return root;
        }

        static GameObject RecommendationCardPrefab()
        {
            var root = Obj("RecommendationCard");
            var card = root.AddComponent<RecommendationButton>();
            // The root's own Button is handed to the card as _btn; CardPrefab leaves its root
            // Button unassigned.
            Set(card, "_btn", root.AddComponent<Button>());
            Set(card, "_image", Add<Image>("Image", root.transform).gameObject);
            Set(card, "_image1", Add<Image>("Thumbnail", root.transform).gameObject);
            Set(card, "_title", Text("Title", root.transform));
            Set(card, "_descripcion", Text("Description", root.transform));
            return root;
        }

        /// <summary>EventsModal / AreasModal window: Animator, title, list of scroll buttons.</summary>
        static GameObject TitledWindowPrefab<T>(string name, GameObject scrollButton) where T : MonoBehaviour
        {
            var root = Obj(name);
            Anim(root);
            var w = root.AddComponent<T>();
            Set(w, "_title", Text("Title", root.transform));
            // The window receives the ScrollButton prefab itself, not a copy, and its items go
            // under "List".
            Set(w, "_scrollButton", scrollButton);
            Set(w, "_scrollList", Obj("List", root.transform));
            return root;
        }

        /// <summary>PlacesModal window: Animator, close button, list of scroll items.</summary>
        static GameObject ListWindowPrefab<T>(string name, GameObject scrollItem) where T : MonoBehaviour
        {
            var root = Obj(name);
            Anim(root);
            var w = root.AddComponent<T>();
            // The close button gets no listener here.
            Set(w, "closeButton", Btn("Close", root.transform));
            Set(w, "scrollList", Obj("List", root.transform));
            Set(w, "scrollItem", scrollItem);
            return root;
        }

        static GameObject PlayerPrefab()
        {
            var root = Obj("Player");
            root.AddComponent<BoxCollider>();
            var fps = root.AddComponent<FirstPersonAIO>();
            var pc = root.AddComponent<PlayerController>();
            // Public controller fields are assigned directly; the others go through Set.
            pc._firstPersonAIO = fps;
            pc._firstPerson = Obj("First Person Camera", root.transform);
            // The screen group, screen, loader and touch interface all start inactive until the
            // scripts turn them on.
            pc._screenGroup = Obj("Screen Group", root.transform, active: false);
            pc._screen = Obj("Screen", pc._screenGroup.transform, active: false);
            pc._screen.AddComponent<DisplayUGUI>();
            Set(pc, "_closeButton", Btn("Close", pc._screenGroup.transform));
            Set(pc, "_loader", Obj("Loader", root.transform, active: false));
            var touch = Obj("Touch Interface", root.transform, active: false);
            var canvas = Obj("Canvas", touch.transform);
            // The eight touch controls are bare named objects without components.
            foreach (var b in new[] { "FullScreen", "Menu", "Pause", "Mute", "PrevTrack", "NextTrack", "PrevEvent", "NextEvent" }) Obj(b, canvas.transform);
            Set(pc, "_touchInterface", touch);
            Set(pc, "_touchInterfaceCanvas", canvas);
            return root;
        }

        /// <summary>
        /// An area prefab: AreaController, trigger collider, spawn point, stages group, and a Doors child per
        /// door of the area, named by the door's code. PlaceAreas finds the placed area's door by the
        /// moving door's door_destiny_area_code, which the data sets to the matching door's code.
        /// Door k faces outward at 10 m, turned 180 + 90k degrees.
        /// </summary>
        static GameObject AreaPrefab(string code)
        {
            var root = Obj(code);
            root.AddComponent<BoxCollider>().isTrigger = true;
            var area = root.AddComponent<AreaController>();
            area.doorsGroup = Obj("Doors", root.transform);
            area.spawnPoint = Add<SpawnPoint>("Spawn Point", root.transform).transform;
            area.stagesGroup = Obj("Stages", root.transform).transform;
            int k = 0;
            // Doors are taken in file order among those whose mainPrefab_code matches this area.
            foreach (var door in Docs("doors").Where(d => (string)d["mainPrefab_code"] == code))
            {
                float angle = 180 + 90 * k++;
                var t = Add<Door>((string)door["code"], area.doorsGroup.transform).transform;
                t.localRotation = Quaternion.Euler(0, angle, 0);
                // Rotating (0,0,10) by the door's angle places it. k=0 at 180° gives (0,0,-10),
                // k=1 at 270° gives (-10,0,0), k=2 at 360° gives (0,0,10), and k=3 gives (10,0,0).
                // Each door's forward axis points away from the centre.
                t.localPosition = t.localRotation * new Vector3(0, 0, 10);
            }
            return root;
        }

        /// <summary>
        /// A zone trigger prefab: StagesController whose stage set holds, for the zones using this prefab,
        /// a trigger per TriggerCode and, for their actions (zone and track lists), a mesh per content
        /// code (with a Renderer) and a child per extras code; all inactive until the scripts show them.
        /// </summary>
        static GameObject StagePrefab(string code)
        {
            var root = Obj(code);
            var stages = root.AddComponent<StagesController>();
            stages._stagesGroup = Obj("Stage Set", root.transform);
            var zones = Docs("zones").Where(z => (string)z["trigger_prefab_code"] == code).ToList();
            var actionIds = new List<string>();
            foreach (var z in zones)
            {
                // One trigger per zone, named by its trigger_code. Two zones with the same code
                // give siblings that Find tells apart as "code#2".
                var trigger = Obj((string)z["trigger_code"], stages._stagesGroup.transform, active: false);
                trigger.AddComponent<BoxCollider>().isTrigger = true;
                trigger.AddComponent<MeshRenderer>();
                // Action ids come from the zone's own lists and from every track the zone lists.
                // Duplicates are harmless, because each action document is visited once below.
                actionIds.AddRange(Ids(z, "actions_ids", "subActions_ids"));
                foreach (var track in Docs("tracks").Where(t => Ids(z, "tracks_ids").Contains((string)t["id"])))
                    actionIds.AddRange(Ids(track, "actions_ids", "subActions_ids", "zone_actions_ids", "zone_subActions_ids"));
            }
            int n = 0;
            foreach (var a in Docs("actions").Where(a => actionIds.Contains((string)a["id"])))
                foreach (var child in new[] { (string)a["mesh_content_code"], (string)a["mesh_extras_code"] })
                    if (!string.IsNullOrEmpty(child) && stages._stagesGroup.transform.Find(child) == null)
                    {
                        var mesh = Obj(child, stages._stagesGroup.transform, active: false);
                        // Meshes are lined up 3 m apart: the first at (-6, 2, 8), the second at
                        // (-3, 2, 8), the third at (0, 2, 8).
                        mesh.transform.localPosition = new Vector3(-6 + 3 * n++, 2, 8);
                        mesh.AddComponent<MeshRenderer>();
                    }
            return root;
        }

        /// <summary>
        /// A field that is missing or not an array contributes nothing, so documents without a list
        /// need no special case.
        /// </summary>
        static IEnumerable<string> Ids(JObject doc, params string[] fields) =>
            fields.SelectMany(f => doc[f] is JArray a ? a.Select(x => (string)x) : Enumerable.Empty<string>());
        #endregion

        #region Scenes
        /// <summary>The persistent objects: AuthController and VMCurrentUser (they keep themselves), the rest with DDOL.</summary>
        static void Persistent()
        {
            Add<AuthController>("AuthController");
            Add<VMCurrentUser>("VMCurrentUser");
            Add<DataController>("DataController").gameObject.AddComponent<DDOL>();
            Add<RemoteConfigController>("RemoteConfigController").gameObject.AddComponent<DDOL>();
            Add<AssetDownloader>("AssetDownloader").gameObject.AddComponent<DDOL>();
            Add<IPRestriction>("IPRestriction").gameObject.AddComponent<DDOL>();
            Add<LanguageManager>("LanguageManager").gameObject.AddComponent<DDOL>();
        }

        static void BuildInit()
        {
            // Init and Splash both create the persistent objects; Menu, Login and DataManager
            // create none.
            Persistent();
            var init = Obj("InitGame");
            var game = init.AddComponent<InitGame>();
            Set(game, "_status", Text("Status", init.transform));
            var loading = Obj("Loading", init.transform);
            // The loading animation is put into its "Loading" state while the scene is built.
            Anim(loading).Play("Loading");
            Set(game, "_loading", loading);
        }

        /// <summary>A LogIn form under parent: e-mail and password fields, a Sign In button wired to LoginUser.</summary>
        static LogIn LogInForm(Transform parent, GameObject modal, GameObject modalWindows)
        {
            var form = Add<LogIn>("LogIn", parent);
            var email = Field("Email", form.transform);
            var password = Field("Password", form.transform);
            // The form gets each field both as a GameObject and as the input component.
            Set(form, "_emailFieldGO", email.gameObject);
            Set(form, "_passwordFieldGO", password.gameObject);
            Set(form, "_emailField", email);
            Set(form, "_passwordField", password);
            // The modal is the prefab; the modal windows group is this scene's object.
            Set(form, "_modalWindow", modal);
            Set(form, "_modalWindowsGroup", modalWindows);
            Btn("Sign In", form.transform, form.LoginUser);
            return form;
        }

        static void BuildMenu(Prefabs p)
        {
            Add<EventSystem>("EventSystem");
            var manager = Add<MenuManager>("MenuManager");
            manager.gameObject.AddComponent<BlurManager>();
            manager.backgroundAnimator = Background();
            var modalWindows = Obj("Modal Windows");

            var splash = Obj("Splash Screen");
            Anim(splash);
            var language = Obj("Language", splash.transform);
            Btn("Spanish", language.transform, () => VMCurrentUser.Instance.ChangeLanguage("es"), manager.LanguageSelected);
            Btn("English", language.transform, () => VMCurrentUser.Instance.ChangeLanguage("en"), manager.LanguageSelected);
            var login = Obj("Login", splash.transform);
            LogInForm(login.transform, p.Modal, modalWindows);

            var mainPanels = Obj("Main Panels");
            Anim(mainPanels);
            var panels = mainPanels.AddComponent<MainPanelManager>();
            // Register sits under Login beside LogIn. It is built after Main Panels because
            // _mainPanelManager needs that scene's MainPanelManager.
            var register = Add<Register>("Register", login.transform);
            Set(register, "_emailField", Field("Email", register.transform));
            Set(register, "_passwordField", Field("Password", register.transform));
            Set(register, "_modalWindow", p.Modal);
            Set(register, "_modalWindowsGroup", modalWindows);
            Set(register, "_mainPanelManager", panels);
            Btn("Sign Up", register.transform, register.RegisterUser);

            var home = Obj("Home", mainPanels.transform);
            Anim(home);
            var festivals = Add<FestivalsModal>("Festivals", home.transform);
            var festivalsContent = Obj("Content", festivals.transform);
            // Only the festivals list gets the size fitter and its companion component; the other
            // lists' Content objects are bare.
            festivalsContent.AddComponent<ContentSizeFitter>();
            festivalsContent.AddComponent<ContentSizeFitterFix>();
            Set(festivals, "ContentGroup", festivalsContent);
            Set(festivals, "Buttons", p.FestivalCard);
            Set(festivals, "FestivalEventWindow", p.EventsWindow);
            Set(festivals, "FestivalAreaWindow", p.AreasWindow);
            Set(festivals, "ModalWindow", modalWindows.transform);

            var complexes = Add<ComplexesModal>("Complexes", home.transform);
            Set(complexes, "ContentGroup", Obj("Content", complexes.transform));
            Set(complexes, "Buttons", p.ComplexCard);
            Set(complexes, "EventWindow", p.EventsWindow);
            Set(complexes, "AreaWindow", p.AreasWindow);
            Set(complexes, "ModalWindow", modalWindows.transform);

            var recommendations = Add<RecommendationsModal>("Recommendations", home.transform);
            Set(recommendations, "ContentGroup", Obj("Content", recommendations.transform));
            Set(recommendations, "Buttons", p.RecommendationCard);

            var places = Add<ComplexesList>("Places", home.transform);
            Set(places, "scrollList", Obj("List", places.transform));
            Set(places, "scrollItem", p.ScrollButton);
            Set(places, "modalWindow", p.PlacesWindow);
            Set(places, "modalWindowsGroup", modalWindows);

            var stats = Add<Stats>("Stats", home.transform);
            Set(stats, "_progressBar", Add<Image>("Progress Bar", stats.transform));
            // Each stats field gets a text child named by its label, for example _playedTime gets
            // "Time".
            foreach (var (field, label) in new[] { ("_progress", "Progress"), ("_visitedFestivals", "Festivals"), ("_visitedEvents", "Events"),
                ("_videosPlayed", "Videos"), ("_imagesSeen", "Images"), ("_knownAreas", "Areas"), ("_playedTime", "Time") })
                Set(stats, field, Text(label, stats.transform));

            var logout = Add<LogoutButton>("Logout", home.transform);
            // Each button calls its script's method; these objects have no other listeners.
            logout.gameObject.AddComponent<Button>().onClick.AddListener(logout.Logout);
            var exit = Add<ExitButton>("Exit", home.transform);
            exit.gameObject.AddComponent<Button>().onClick.AddListener(exit.ExitApplication);

            // Holding H shows the help panel; releasing hides it again.
            var help = Obj("Help", home.transform, active: false);
            Text("Text", help.transform, "J / K: tracks   U / I: events   F: full screen   P: pause   M: mute   Esc: menu");
            var hold = Add<HoldKeyEvent>("Help Hint", home.transform);
            hold.hotkey = KeyCode.H;
            hold.holdAction = new UnityEvent();
            hold.releaseAction = new UnityEvent();
            hold.holdAction.AddListener(() => help.SetActive(true));
            hold.releaseAction.AddListener(() => help.SetActive(false));

            // A festival's events (EventsModal2), opened from the places panel for the music festival.
            var festivalEvents = Obj("Festival Events", modalWindows.transform);
            Anim(festivalEvents);
            var events2 = festivalEvents.AddComponent<EventsModal2>();
            Set(events2, "closeButton", Btn("Close", festivalEvents.transform));
            Set(events2, "scrollList", Obj("List", festivalEvents.transform));
            Set(events2, "scrollItem", p.ScrollButton);
            // The button passes the festival id exactly as written here.
            Btn("Music Events", places.transform, () => events2.SetFestival("fs_music"));

            // The manager's references are set last, once every object they name exists.
            manager.splashScreen = splash;
            manager.mainPanels = mainPanels;
            manager.homePanel = home;
            manager.modalWindows = modalWindows;
        }

        static void BuildWorld(Prefabs p)
        {
            var shared = Add<SharedMaterials>("SharedMaterials");
            // The materials have no shader and are identified only by name, which `show` prints.
            shared.visualsMaterial = new Material((Shader)null) { name = "Visuals" };
            shared.hologramsMaterial = new Material((Shader)null) { name = "Holograms" };
            Add<RotationConstraint>("RotationConstraint");
            var content = Add<ContentManager>("ContentManager");
            Set(content, "loadingMaterial", new Material((Shader)null) { name = "Loading" });
            Set(content, "loading", new Texture2D(64, 64) { name = "loading" });
            // The five content groups are children of the ContentManager, named after the field
            // that holds them.
            foreach (var (field, group) in new[] { ("imagesGroup", "Images"), ("thumbnailsGroup", "Thumbnails"), ("visualsGroup", "Visuals"),
                ("videoClipsGroup", "VideoClips"), ("greenScreenGroup", "GreenScreen") })
                Set(content, field, Obj(group, content.transform).transform);
            var areas = Obj("Areas");
            var areasController = Add<AreasController>("AreasController");
            // AreasController and WorldGenerator both get the same Areas root and player prefab.
            areasController.areasGroup = areas;
            areasController.playerPrefab = p.Player;
            var loader = Obj("Loader");
            Anim(Obj("Circle Spinner", Obj("Content", loader.transform).transform));
            var world = Add<WorldGenerator>("WorldGenerator");
            Set(world, "_areasGroup", areas.transform);
            Set(world, "_playerPrefab", p.Player);
            world._loader = loader;
        }

        static Animator SplashScreen()
        {
            var splash = Obj("Splash Screen");
            return Anim(splash);
        }

        static void BuildSplash()
        {
            Persistent();
            var manager = Add<MenuSplashManager>("MenuSplashManager");
            manager.gameObject.AddComponent<BlurManager>();
            manager.backgroundAnimator = Background();
            manager.splashScreen = SplashScreen().gameObject;
        }

        static void BuildLogin(Prefabs p)
        {
            Add<EventSystem>("EventSystem");
            var manager = Add<MenuLoginManager>("MenuLoginManager");
            manager.gameObject.AddComponent<BlurManager>();
            manager.backgroundAnimator = Background();
            var loadScene = Add<LoadScene>("LoadScene");
            var modalWindows = Obj("Modal Windows");
            var splash = SplashScreen().gameObject;
            // When the timer fires, the scene changes to DataManager unless Continue has already
            // moved on.
            var timed = splash.AddComponent<TimedAction>();
            timed.timerAction = new UnityEvent();
            timed.timerAction.AddListener(() => loadScene.changeScene("DataManager"));
            Btn("Continue", splash.transform, manager.LoginScreenCheck);
            // Here the LogIn form sits directly under the Splash Screen, matching Paths.OldLogIn.
            LogInForm(splash.transform, p.Modal, modalWindows);
            var home = Obj("Home");
            Anim(home);
            manager.splashScreen = splash;
            manager.homePanel = home;
        }

        static void BuildDataManager()
        {
            var manager = Add<MenuDataManager>("MenuDataManager");
            manager.gameObject.AddComponent<BlurManager>();
            manager.backgroundAnimator = Background();
            manager.splashScreen = SplashScreen().gameObject;
        }
        #endregion

        #region Looking
        /// <summary>
        /// The object at PATH as `show` prints it: names from a scene root, "/"-separated; a name repeated
        /// among siblings is told apart as "name#2", "name#3"... Inactive objects are found too.
        /// </summary>
        public static GameObject Find(string path)
        {
            // Whitespace and outer slashes are ignored. Each part picks among the previous match's
            // children, counting inactive ones too. "Areas/A/Stages#2" takes the second child
            // named "Stages" under Areas/A.
            var parts = path.Trim().Trim('/').Split('/');
            var candidates = HeadlessHost.Roots().ToList();
            GameObject found = null;
            foreach (var part in parts)
            {
                var (name, index) = SplitIndex(part);
                // An index beyond the number of same-named siblings finds nothing, and the whole
                // path returns null.
                found = candidates.Where(g => g.name == name).Skip(index - 1).FirstOrDefault();
                if (found == null) return null;
                candidates = found.transform.Cast<Transform>().Select(t => t.gameObject).ToList();
            }
            return found;
        }

        static (string, int) SplitIndex(string part)
        {
            int hash = part.LastIndexOf('#');
            // Only a positive number after a '#' that is not the first character counts. "Door#2"
            // gives ("Door", 2), while "Door#0" and "#3" stay whole names with index 1.
            if (hash > 0 && int.TryParse(part.Substring(hash + 1), out int n) && n >= 1) return (part.Substring(0, hash), n);
            return (part, 1);
        }

        /// <summary>The name `show` and Find use for go among its siblings ("name#N" for the N-th of a name).</summary>
        public static string PathName(GameObject go, IEnumerable<GameObject> siblings)
        {
            // Counts same-named siblings before go. In siblings [A, B, A] the second A gets n = 2,
            // printed "A#2".
            int n = siblings.TakeWhile(s => s != go).Count(s => s.name == go.name) + 1;
            return n == 1 ? go.name : go.name + "#" + n;
        }
        #endregion
    }
}
