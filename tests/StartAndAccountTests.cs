/*
 * These tests cover start-up and account handling: the Init scene's status steps and its version
 * and maintenance gates, the country look-up, sign-in, registration, log-out, the profile document
 * in Firestore, localisation, and the objects kept across scenes. Each test starts the headless
 * host through Play's Start, ToMenu and SignIn, polls with Until, and then reads Firebase Auth's
 * current user, the users collection and the VMCurrentUser profile directly. A profile write is
 * detected by seconds_played changing, so NextWrite is the probe for the 15-second write cycle.
 * The older Splash and Login flow is exercised separately through its own scene paths.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Firebase.Auth;
using Firebase.Firestore;
using Michsky.UI.Zone;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using EvdaVo;
using EvdaVo.Auth;
using EvdaVo.Database;
using EvdaVo.Widgets;
using static Tests.Play;
using P = Example.Scenes.Paths;

namespace Tests
{
    public class StartAndAccountTests
    {
        /// <summary>
        /// These are the seeded credentials of a verified member and of an admin.
        /// </summary>
        const string Ana = "ana@evdavo.example", AnaPass = "ana-pass-1", Admin = "admin@evdavo.example", AdminPass = "admin-pass-1";
        /// <summary>
        /// These are the status texts Init shows for a rejected version and for maintenance,
        /// checked word for word.
        /// </summary>
        const string Update = "POR FAVOR, ACTUALIZA TU APLICACIÓN", Maintenance = "MANTENIMIENTO EN PROCESO";

        static FirebaseUser User => FirebaseAuth.DefaultInstance.CurrentUser;
        static VMUser Profile => VMCurrentUser.Instance.vmUser;
        static DocumentReference UserDoc(string id) => FirebaseFirestore.DefaultInstance.Collection("users").Document(id);
        /// <summary>
        /// This blocks on the snapshot task to read the stored document. J6 expects null for an
        /// account with no document yet.
        /// </summary>
        static Dictionary<string, object> Doc(string id) => UserDoc(id).GetSnapshotAsync().Result.ToDictionary();
        static string Json(object value) => JsonConvert.SerializeObject(value);
        /// <summary>
        /// Convert takes whatever numeric type the stored value comes back as.
        /// </summary>
        static long Seconds(string id) => Convert.ToInt64(Doc(id)["seconds_played"]);

        /// <summary>Runs until the profile's next write to Firestore (seconds_played changes); returns its time.</summary>
        static float NextWrite(string id)
        {
            // Every write adds to seconds_played, so a change in it marks the next write.
            long s = Seconds(id);
            Until(() => Seconds(id) != s, "the next profile write", 16);
            // Returning Time.time at the moment of detection lets callers measure the gap between
            // two writes.
            return Time.time;
        }

        /// <summary>The CustomModal windows under the menu's modal windows group.</summary>
        static CustomModal[] Modals() => Find(P.ModalWindows).GetComponentsInChildren<CustomModal>();

        static void AssertModal(CustomModal modal, string title, string description)
        {
            Assert.Equal(title, modal.transform.Find("Title").GetComponent<TMPro.TMP_Text>().text);
            Assert.Equal(description, modal.transform.Find("Description").GetComponent<TMPro.TMP_Text>().text);
        }

        /// <summary>What the stand-ins print while act runs (the auth stand-in logs the mails it sends).</summary>
        static string Logged(Action act)
        {
            // Console output is redirected only while act runs, and is restored in finally even
            // when act throws, so later tests print normally.
            var old = Console.Out;
            var log = new StringWriter();
            Console.SetOut(log);
            try { act(); } finally { Console.SetOut(old); }
            return log.ToString();
        }

        // ---- J1 Start-up ----

        [Fact]
        public void J1_StartUp_ShowsEachStepAndReachesMenuWithDataAndCountry()
        {
            Start();
            var seen = new List<string>();
            Until(() =>
            {
                // A text is recorded only when it differs from the last one recorded, so a status
                // held over many frames appears once.
                if (Example.Scenes.Find(P.InitStatus) != null && (seen.Count == 0 || seen[^1] != Text(P.InitStatus))) seen.Add(Text(P.InitStatus));
                return ActiveScene == "Menu" && DataController.Instance.isDataReady;
            }, "the Menu scene");

            var steps = new[] { "INICIALIZANDO", "DESCARGANDO CONFIGURACIÓN", "REVISANDO AREAS", "DESCARGANDO AREAS: ", "DESCARGANDO EVENTOS", "FINALIZANDO" };
            int at = 0;
            // The steps must appear in order as prefixes of the recorded texts, with other texts
            // allowed between them. at reaches 6 only if every step was seen.
            foreach (var s in seen) if (at < steps.Length && s.StartsWith(steps[at])) at++;
            Assert.True(at == steps.Length, "status texts: " + string.Join(" | ", seen));
            // s[19..^1] drops the 19-character "DESCARGANDO AREAS: " prefix and the last
            // character. For example, the prefix followed by 57 and one more character parses to
            // 57.
            var percents = seen.Where(s => s.StartsWith("DESCARGANDO AREAS: ")).Select(s => int.Parse(s[19..^1])).ToList();
            // The highest percentage must pass 1 and not exceed 100, which shows the progress
            // actually moved.
            Assert.True(percents.Max() > 1 && percents.Max() <= 100, "progress: " + string.Join(", ", percents));

            // Data here is Play's data folder, not the DataController. The seed file is parsed to
            // count the documents in each collection.
            var seed = JObject.Parse(File.ReadAllText(Path.Combine(Data, "firestore.json")));
            var d = DataController.Instance;
            var loaded = new Dictionary<string, int>
            {
                ["complexes"] = d.complexes.Records.Count, ["areas"] = d.areas.Records.Count, ["doors"] = d.doors.Records.Count,
                ["festivals"] = d.festivals.Records.Count, ["events"] = d.events.Records.Count, ["zones"] = d.zones.Records.Count,
                ["tracks"] = d.tracks.Records.Count, ["actions"] = d.actions.Records.Count, ["translations"] = d.translations.Records.Count,
                ["images"] = d.images.Records.Count, ["videos"] = d.videos.Records.Count, ["recommendations"] = d.recommendations.Records.Count,
            };
            // Each DataController table must hold exactly as many records as its seed collection
            // has documents.
            foreach (var (table, count) in loaded) Assert.True(((JObject)seed[table]).Count == count, table + ": " + count);
            Assert.False(RemoteConfigController.Instance.InMaintenance);
            // ES is the country resolved for the default address at start-up.
            Assert.Equal("ES", IPRestriction.Instance.CurrentCountryCode);
        }

        [Fact]
        public void J1_StartUp_OnAndroid_SignsInAnonymouslyThenShowsHome()
        {
            Start(android: true);
            Until(() => ActiveScene == "Menu", "the Menu scene");
            Assert.True(User.IsAnonymous); // signed in before the menu loads
            Until(() => State(P.Home) == "Panel In", "the home panels");
            Assert.False(Find(P.Logout).activeSelf); // no log-out on mobile
        }

        [Theory]
        [InlineData(false, "windows_versions", Update)]
        [InlineData(true, "android_versions", Update)]    // the platform's own list decides
        [InlineData(false, "maintenance", Maintenance)]
        [InlineData(false, "both", Update)]               // the version is checked before maintenance
        public void InitGame_RejectedVersionOrMaintenance_ShowsMessageHidesLoadingAndStops(bool android, string change, string message)
        {
            Start("Init", android, j =>
            {
                var remote = j["config"]["remote"];
                // 0.9.0 replaces a versions list so the running version is rejected. The "both"
                // case changes the Windows list.
                if (change != "maintenance") remote[change == "both" ? "windows_versions" : change] = new JArray("0.9.0");
                // maintenance is turned on for the "maintenance" and "both" cases. In "both" the
                // update message still wins, because the version is checked first.
                if (change != "windows_versions" && change != "android_versions") remote["maintenance"] = true;
            });
            // Five seconds gives start-up time to move on if it were going to. It must instead
            // still sit in Init with no data loaded.
            Wait(5);
            Assert.Equal(message, Text(P.InitStatus));
            Assert.False(Find(P.InitLoading).activeSelf);
            Assert.Equal("Init", ActiveScene);
            Assert.False(DataController.Instance.isDataReady);
        }

        [Theory]
        [InlineData("/ip", "127.0.0.1", "ES")]  // the page's address, looked up in the country table
        [InlineData(null, "", "")]              // no check URLs in the config: no look-up, start-up goes on
        [InlineData("/missing", "", "")]        // the page answers an error: no country, start-up goes on
        public void IPRestriction_ParsesAddressFromPageAndResolvesCountry(string page, string address, string country)
        {
            ToMenu(edit: j =>
            {
                var remote = (JObject)j["config"]["remote"];
                // "/ip" leaves the URL unchanged, while "/missing" points at a path that answers
                // with an error. The return skips the removal below.
                if (page != null) { remote["ipcheck_url"] = ((string)remote["ipcheck_url"]).Replace("/ip", page); return; }
                // With page null, both check URLs are removed from the remote config.
                remote.Remove("ipcheck_url");
                remote.Remove("countrycheck_url");
            });
            Assert.Equal(address, IPRestriction.Instance.Address);
            Assert.Equal(country, IPRestriction.Instance.CurrentCountryCode);
        }

        // ---- J2 Sign in, J3 Register, J4 Log out ----

        [Fact]
        public void J2_SignIn_TabToPasswordReturnSubmits_ReloadsMenuOnHomeWithProfile()
        {
            ToMenu();
            var menu = Get<EvdaVo.Menu.MenuManager>("MenuManager");
            Type(P.LoginEmail, Admin);
            Key(KeyCode.Tab);
            // Tab moves the selection from the email field to the password field.
            Assert.Same(Find(P.LoginPassword), UnityEngine.EventSystems.EventSystem.current.currentSelectedGameObject);
            Type(P.LoginPassword, AdminPass);
            // Return submits the form from the password field.
            Key(KeyCode.Return);
            Until(() => Profile != null && State(P.Home) == "Panel In", "the home panels");

            // Signing in reloads the Menu scene, so a new MenuManager replaces the one read
            // before.
            Assert.NotSame(menu, Get<EvdaVo.Menu.MenuManager>("MenuManager"));
            Assert.Equal("Out", State(P.Splash));
            Assert.Equal("Start", State(P.MainPanels));
            Assert.True(AuthController.Instance.isSignedIn);
            Assert.Equal(Admin, Profile.Email);
            Assert.True(Profile.IsAdmin());
        }

        [Theory]
        [InlineData(Ana, "wrong-pass", "Error", "Correo o contraseña incorrectos")]
        [InlineData("pending@evdavo.example", "pending-pass-1", "Cuenta no verificada", "Te hemos enviado un correo para verificar tu cuenta.")]
        public void SignIn_WrongPasswordOrUnverified_ShowsOneModalAndStaysSignedOut(string email, string password, string title, string description)
        {
            ToMenu();
            Type(P.LoginEmail, email);
            Type(P.LoginPassword, password);
            Click(P.SignIn);
            Wait(2);
            // Assert.Single also shows that no second modal was opened for the same failure.
            AssertModal(Assert.Single(Modals()), title, description);
            Assert.Null(User);
            Assert.Null(Profile);
            // The splash stays on the login screen.
            Assert.Equal("Login Screen In", State(P.Splash));
        }

        [Fact]
        public void J3_Register_NewEmail_CreatesAccountSendsMailShowsSuccessOnPanel0()
        {
            ToMenu();
            Get<MainPanelManager>(P.MainPanels).PanelAnim(2); // another panel open, as the pack's panel buttons do
            Type(P.RegisterEmail, "nuevo@evdavo.example");
            Type(P.RegisterPassword, "nuevo-pass-1");
            // Console output is captured during the click so the logged verification mail line can
            // be read.
            string log = Logged(() => { Click(P.SignUp); Wait(2); });

            Assert.Contains("verification mail sent to nuevo@evdavo.example", log);
            AssertModal(Assert.Single(Modals()), "Registro completado", "Revisa tu correo para verificar la cuenta.");
            // The success message returns to panel 0, even though panel 2 was open.
            Assert.Equal(0, Get<MainPanelManager>(P.MainPanels).CurrentPanelIndex);
            Assert.Equal("nuevo@evdavo.example", User.Email);
            // The email field is cleared after success. A failed attempt keeps it, as the next
            // test checks.
            Assert.Equal("", Get<TMPro.TMP_InputField>(P.RegisterEmail).text);
        }

        [Fact]
        public void Register_EmailInUse_ShowsErrorModal_ThenAnUnverifiedSignInIsStillTurnedAway()
        {
            ToMenu();
            Type(P.RegisterEmail, Ana);
            Type(P.RegisterPassword, "otra-pass-1");
            Click(P.SignUp);
            Wait(2);
            // An email already in use shows the same error as a wrong password.
            AssertModal(Assert.Single(Modals()), "Error", "Correo o contraseña incorrectos");
            Assert.Equal(Ana, Get<TMPro.TMP_InputField>(P.RegisterEmail).text); // kept for a retry
            Assert.Null(User);

            Type(P.LoginEmail, "pending@evdavo.example");
            Type(P.LoginPassword, "pending-pass-1");
            Click(P.SignIn);
            Wait(2);
            // This is checked with Contains rather than Single, so other modals, such as the
            // earlier error, may also be under the group.
            Assert.Contains(Modals(), m => m.transform.Find("Title").GetComponent<TMPro.TMP_Text>().text == "Cuenta no verificada");
            Assert.Null(User);
        }

        [Fact]
        public void J4_Logout_SignedInDesktopUser_SignsOutAndReloadsMenuOnLoginScreen()
        {
            ToMenu();
            SignIn(Admin, AdminPass);
            var menu = Get<EvdaVo.Menu.MenuManager>("MenuManager");
            Assert.True(Find(P.Logout).activeInHierarchy);
            // seconds_played is read before logging out, to show later that writes have stopped.
            long seconds = Seconds("uid-admin");
            int logouts = 0;
            // This counts each OnLogout raised from here on.
            AuthController.OnLogout += () => logouts++;
            Click(P.Logout);
            Wait(2);
            Assert.Null(User);
            Assert.False(AuthController.Instance.isSignedIn);
            Assert.NotSame(menu, Get<EvdaVo.Menu.MenuManager>("MenuManager"));
            Assert.Equal("Login Screen In", State(P.Splash));
            Assert.Equal("Invisible", State(P.MainPanels));
            Assert.Null(Profile);
            // The stats texts are emptied on log-out.
            Assert.Equal("", Text(P.Stats + "/Festivals"));
            // Sixteen seconds covers a full 15-second write period, so a write still scheduled
            // would have changed seconds_played.
            Wait(16);
            Assert.Equal(seconds, Seconds("uid-admin")); // nobody's time is written any more

            Type(P.LoginEmail, "pending@evdavo.example"); // an unverified account turned away is no second logout
            Type(P.LoginPassword, "pending-pass-1");
            Click(P.SignIn);
            Wait(2);
            // Only the one explicit log-out raised OnLogout.
            Assert.Equal(1, logouts);
        }

        [Fact]
        public void SignOut_AwayFromMenu_ReturnsToMenuAndClearsProfile()
        {
            ToMenu();
            SignIn(Admin, AdminPass);
            Click(P.Festivals + "/music");
            Until(() => ActiveScene == "World", "the World scene");
            // The session stays in the World scene for three seconds before it ends.
            Wait(3);
            FirebaseAuth.DefaultInstance.SignOut(); // the session ends while in the venue
            Until(() => ActiveScene == "Menu", "the Menu scene");
            Wait(1);
            Assert.Null(Profile);
            Assert.False(AuthController.Instance.isSignedIn);
            Assert.Equal("Login Screen In", State(P.Splash));
        }

        // ---- J5 Menu flow, J6 Profile, J7 Localisation ----

        [Fact]
        public void J5_MenuFlow_LoginScreenThenLanguagePromptThenHome()
        {
            ToMenu();
            Assert.Equal("Login Screen In", State(P.Splash));
            SignIn(Ana, AnaPass);
            // After sign-in the language prompt shows, while the main panels stay invisible and
            // the backdrop is off.
            Assert.Equal("Select Language In", State(P.Splash));
            Assert.Equal("Invisible", State(P.MainPanels));
            Assert.False(Find(P.Background + "/Backdrop").activeSelf);
            Click(P.Spanish);
            Assert.Equal("Out", State(P.Splash));
            Assert.Equal("Start", State(P.MainPanels));
            Assert.Equal("Panel In", State(P.Home));
            // Choosing Spanish is stored on the profile.
            Assert.Equal("es", Profile.Language);
        }

        [Fact]
        public void J6_Profile_FirstSignInCreatesDocumentInSpanishAndCountsOnNewMaps()
        {
            ToMenu();
            // No document exists for this account before its first sign-in.
            Assert.Null(Doc("uid-luis"));
            SignIn("luis@evdavo.example", "luis-pass-1");
            var doc = Doc("uid-luis");
            // The document created on first sign-in is in Spanish and holds the account's email
            // and display name.
            Assert.Equal("es", doc["language"]);
            Assert.Equal("luis@evdavo.example", doc["email"]);
            Assert.Equal("Luis Pérez", doc["name"]);
            Assert.Equal("uid-luis", Profile.Id);
            Assert.Equal("es", Profile.Language);
            Assert.False(Profile.IsAdmin());

            // A visit on a new profile creates the visited_events map with a count of 1, which
            // reaches Firestore only with the next write.
            VMCurrentUser.Instance.VisitEvent("ev_concert");
            NextWrite("uid-luis");
            Assert.Equal("{\"ev_concert\":1}", Json(Doc("uid-luis")["visited_events"]));
        }

        [Fact]
        public void VMUser_Every15s_WritesOnlyChangedMapsLanguageAndSecondsPlayed()
        {
            ToMenu();
            SignIn(Ana, AnaPass);
            Click(P.English);
            // A change made elsewhere to a map this session does not touch must survive the writes.
            UserDoc("uid-ana").UpdateAsync("visited_events", new Dictionary<string, object> { ["other"] = 9 }).Wait();
            var me = VMCurrentUser.Instance;
            me.VisitFestival("fs_music");
            me.VisitArea("ar_hall");
            me.VideoPlayed("vd_clip");
            me.ImageSeen("im_poster");
            // The same image seen twice is counted twice.
            me.ImageSeen("im_poster");
            long seconds = Seconds("uid-ana");

            // This is the first write after the session's changes.
            float first = NextWrite("uid-ana");
            var doc = Doc("uid-ana");
            Assert.Equal("{\"fs_music\":3}", Json(doc["visited_festivals"]));
            Assert.Equal("{\"ar_plaza\":3,\"ar_hall\":1}", Json(doc["visited_areas"]));
            Assert.Equal("{\"vd_clip\":2}", Json(doc["videos_played"]));
            Assert.Equal("{\"im_poster\":6}", Json(doc["images_seen"]));
            // visited_events was not touched this session, so it keeps the value written from
            // outside.
            Assert.Equal("{\"other\":9}", Json(doc["visited_events"]));
            // The language chosen with the English button is written as well.
            Assert.Equal("en", doc["language"]);
            // Each write adds 15 to seconds_played.
            Assert.Equal(seconds + 15, Seconds("uid-ana"));

            // Written maps are clean again: the next write leaves them alone.
            UserDoc("uid-ana").UpdateAsync("visited_festivals", new Dictionary<string, object> { ["other"] = 1 }).Wait();
            float second = NextWrite("uid-ana");
            // The two writes come 15 seconds apart, within 0.1 s either way.
            Assert.InRange(second - first, 14.9f, 15.1f);
            // The outside change to visited_festivals survives, because that map was already
            // written and has not changed since.
            Assert.Equal("{\"other\":1}", Json(Doc("uid-ana")["visited_festivals"]));
            // seconds_played has grown by 30 after two writes.
            Assert.Equal(seconds + 30, Seconds("uid-ana"));
        }

        [Fact]
        public void VMCurrentUser_SecondSignInOfTheRun_WritesOncePer15s()
        {
            ToMenu();
            SignIn(Admin, AdminPass);
            Click(P.Logout);
            Wait(2);
            SignIn("luis@evdavo.example", "luis-pass-1");
            float first = NextWrite("uid-luis");
            // After a log-out and a second sign-in the gap is still 15 seconds, so only one write
            // cycle is running.
            Assert.InRange(NextWrite("uid-luis") - first, 14.9f, 15.1f);
        }

        [Fact]
        public void J7_Localisation_CardsInSpanishThenInEnglishOnceChosen()
        {
            ToMenu();
            SignIn(Ana, AnaPass);
            string card = P.Festivals + "/music";
            // Before a language is chosen, the cards show Spanish.
            Assert.Equal("Festival de Música", Text(card + "/Title"));
            Assert.Equal("Eventos", Text(card + "/Events/Normal"));
            // The thumbnail URL points at the Spanish image.
            Assert.EndsWith("festival_es.png", Get<SDWebImage>(card + "/Thumbnail").imageURL);

            Click(P.English);
            // Half a second passes for the cards to refill in English.
            Wait(0.5f);
            Assert.Equal("Music Festival", Text(card + "/Title"));
            Assert.Equal("Concerts in the plaza and the hall.", Text(card + "/Description"));
            Assert.Equal("Events", Text(card + "/Events/Normal"));
            Assert.EndsWith("festival_en.png", Get<SDWebImage>(card + "/Thumbnail").imageURL);
        }

        [Fact]
        public void LanguageManager_SpanishWithoutProfile_EmptyForUnknownId_CodeForUnknownUIText()
        {
            ToMenu();
            var lm = LanguageManager.Instance;
            // Spanish is used while no profile is signed in.
            Assert.Equal("Festival de Música", lm.GetName("t_fs_music"));
            Assert.Equal("Conciertos en la plaza y el pabellón.", lm.GetDescription("t_fs_music"));
            Assert.Equal("im_festival_es", lm.GetThumbnail("t_fs_music"));
            Assert.Equal("Correo o contraseña incorrectos", lm.GetUIText("login_error"));
            // Unknown translation ids give an empty name, description and thumbnail.
            Assert.Equal("", lm.GetName("t_missing"));
            Assert.Equal("", lm.GetDescription("t_missing"));
            Assert.Equal("", lm.GetThumbnail("t_missing"));
            // An unknown UI text code comes back as itself.
            Assert.Equal("texto_sin_traducir", lm.GetUIText("texto_sin_traducir"));
        }

        // ---- J21 Exit, DDOL; J22 the older menu flow; J23 FirebaseManager ----

        /// <summary>DDOL objects outlive Init; Exit, in the built player (the example host, not the editor), ends the process.</summary>
        [Fact]
        public void J21_PersistentObjectsSurviveIntoMenu_ExitEndsThePlayer()
        {
            ToMenu();
            // The Init scene's InitGame object is not carried into the menu.
            Assert.Null(Example.Scenes.Find("InitGame"));
            // Each controller named here was kept across the scene change.
            foreach (var name in new[] { "AuthController", "VMCurrentUser", "DataController", "RemoteConfigController", "AssetDownloader", "IPRestriction", "LanguageManager" })
                Assert.NotNull(Example.Scenes.Find(name));
            // The singleton is the same object as the one found by name.
            Assert.Same(DataController.Instance, Get<DataController>("DataController"));
            Assert.True(DataController.Instance.isDataReady);

            // A separate player process runs Example.dll from the test output folder, with its
            // input and output redirected.
            var start = new ProcessStartInfo("dotnet", "\"" + Path.Combine(AppContext.BaseDirectory, "Example.dll") + "\"")
            { RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
            using var player = Process.Start(start);
            // The empty handler with BeginOutputReadLine keeps reading the child's output, so the
            // child never blocks on a full pipe.
            player.OutputDataReceived += (_, _) => { };
            player.BeginOutputReadLine();
            try
            {
                // Input stays open, so only the click can end it; clicked again while the menu is still loading.
                for (int i = 0; i < 12 && !player.WaitForExit(i == 0 ? 2000 : 5000); i++)
                    try { player.StandardInput.WriteLine("click " + P.Exit); } catch (IOException) { }
                Assert.True(player.WaitForExit(5000), "the player is still running");
                Assert.Equal(137, player.ExitCode);
            }
            finally { if (!player.HasExited) player.Kill(); }
        }

        [Fact]
        public void J22_OlderFlow_SplashLoginContinueLoadsDataManagerAdditivelyThenMenu()
        {
            // The test starts from the Splash scene of the older flow.
            Start("Splash");
            Until(() => ActiveScene == "Login", "the Login scene");
            Assert.Equal("Login Screen In", State(P.Splash));
            Click(P.Continue);
            // Continue switches the splash to Loading.
            Assert.Equal("Loading", State(P.Splash));
            Until(() => Example.Scenes.Find("MenuDataManager") != null, "the DataManager scene");
            Assert.NotNull(Example.Scenes.Find("MenuLoginManager")); // loaded additively: Login stays

            // The older login form is used only after the data is ready.
            Until(() => DataController.Instance.isDataReady, "the data");
            Type(P.OldLogIn + "/Email", Admin);
            Type(P.OldLogIn + "/Password", AdminPass);
            Click(P.OldLogIn + "/Sign In");
            // The Login scene's own Home object reaches Wait before the Menu scene loads.
            Until(() => State("Home") == "Wait", "the Login scene's main menu");
            Assert.Equal("Login Screen Out", State(P.Splash));

            Until(() => ActiveScene == "Menu" && State(P.Home) == "Panel In", "the Menu's home panels");
            // Loading the Menu removes the Login scene's MenuLoginManager.
            Assert.Null(Example.Scenes.Find("MenuLoginManager"));
        }

        [Theory]
        [InlineData(Ana, "wrong-pass", "Error", "login_error")]
        [InlineData("pending@evdavo.example", "pending-pass-1", "cuenta_no_verificada", "cuenta_no_verificada_descripcion")]
        public void J22_OlderFlow_SignInErrorBeforeTheData_ShowsModalWithTextCodesAndStaysSignedOut(string email, string password, string title, string description)
        {
            Start("Splash");
            Until(() => ActiveScene == "Login", "the Login scene");
            Type(P.OldLogIn + "/Email", email);
            Type(P.OldLogIn + "/Password", password);
            Click(P.OldLogIn + "/Sign In");
            Wait(2);
            // The data is still not loaded after the failed sign-in, and the modal shows the raw
            // text codes instead of translated texts.
            Assert.False(DataController.Instance.isDataReady);
            AssertModal(Assert.Single(Modals()), title, description);
            Assert.Null(User);
        }

        [Fact]
        public void J22_OlderFlow_OnAndroid_SplashLoadsDataManagerThenMenuSignsInAnonymously()
        {
            Start("Splash", android: true);
            // On Android, the DataManager scene is awaited first, then the Menu with an anonymous
            // user.
            Until(() => ActiveScene == "DataManager", "the DataManager scene");
            Until(() => ActiveScene == "Menu" && User != null && State(P.Home) == "Panel In", "the Menu's home panels");
            Assert.True(DataController.Instance.isDataReady);
            Assert.True(User.IsAnonymous);
        }

        [Fact]
        public void J22_HoldKeyShowsHelpUntilReleased_FitterFixRefreshesOnceAndGoes()
        {
            ToMenu();
            var content = Find(P.Festivals);
            // The extra component on the content has already removed itself by the time the menu
            // shows, and the fitter stays enabled.
            Assert.Null(content.GetComponent<ContentSizeFitterFix>());
            Assert.True(content.GetComponent<ContentSizeFitter>().enabled);

            Assert.False(Find(P.Help).activeSelf);
            // Holding H for half a second shows the help, and releasing it hides the help within
            // 0.1 s.
            HeadlessHost.Hold(KeyCode.H);
            Wait(0.5f);
            Assert.True(Find(P.Help).activeSelf);
            HeadlessHost.Release(KeyCode.H);
            Wait(0.1f);
            Assert.False(Find(P.Help).activeSelf);
        }

        [Fact]
        public void J23_FirebaseManager_InitialisesOnce_AppAndAuth_SecondRefused()
        {
            Start();
            int inits = 0;
            Action count = () => inits++;
            // The handler is removed in finally, so it cannot count initialisations from other
            // tests.
            FirebaseManager.OnFirebaseInitialized += count;
            try
            {
                // Two managers are created in the same frame. Only the first initialises and
                // becomes Instance.
                var first = new GameObject("FirebaseManager").AddComponent<FirebaseManager>();
                var second = new GameObject("FirebaseManager").AddComponent<FirebaseManager>();
                Wait(0.1f);
                // One initialisation event is raised for both managers.
                Assert.Equal(1, inits);
                Assert.Same(first, FirebaseManager.Instance);
                // App and Auth are the Firebase default instances.
                Assert.Same(Firebase.FirebaseApp.DefaultInstance, first.App);
                Assert.Same(FirebaseAuth.DefaultInstance, first.Auth);
            }
            finally { FirebaseManager.OnFirebaseInitialized -= count; }
        }
    }
}
