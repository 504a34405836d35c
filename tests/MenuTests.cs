/*
 * These tests drive the menu's home lists from end to end. Each one signs in a seeded user,
 * optionally after editing the Firestore seed, then reads the built cards and modal lists by scene
 * path. It clicks through to the World scene and checks what DataController records as selected.
 * Home must run before any list is read, and BackToMenu must follow every visit before the next
 * click, because it waits for the player, presses Escape and waits for the menu cards to be
 * rebuilt. The access tests call HasAccess on records directly after changing the user's role or
 * the resolved country. The stats tests read the texts filled in on sign-in.
 */
using System.Linq;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Example;
using EvdaVo;
using EvdaVo.Buttons;
using EvdaVo.Database;
using static Tests.Play;
using P = Example.Scenes.Paths;

namespace Tests
{
    public class MenuTests
    {
        /// <summary>
        /// The _selected* fields read after each click hold what the last card, tile or list item
        /// chose.
        /// </summary>
        static DataController Data => DataController.Instance;

        /// <summary>Signs in through the menu, answers the language prompt in English, waits for the home cards.</summary>
        static void Home(string email = "ana@evdavo.example", string password = "ana-pass-1", System.Action<JObject> edit = null)
        {
            // The optional edit receives the seed JSON before the menu loads, so a test can alter
            // records.
            ToMenu(edit: edit);
            SignIn(email, password);
            // This answers the language prompt in English, which the title assertions in these
            // tests expect.
            Click(P.English);
            // The home panel animating in is not enough: the festival cards must also be built
            // from the data.
            Until(() => State(P.Home) == "Panel In" && Names(P.Festivals).Length > 0, "the home panels");
            Wait(0.5f);
        }

        /// <summary>The names of the active children at path.</summary>
        static string[] Names(string path) =>
            Find(path).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();

        /// <summary>The Title texts of the active items at path.</summary>
        static string[] Titles(string path) =>
            Find(path).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.Find("Title").GetComponent<TMP_Text>().text).ToArray();

        /// <summary>Clicks the item of list whose Title reads title.</summary>
        static void ClickTitled(string list, string title)
        {
            // Every child is kept, inactive ones included, and handed to Scenes.PathName with the
            // chosen item. The match itself only takes an active item whose Title text equals
            // title exactly.
            var items = Find(list).transform.Cast<Transform>().Select(t => t.gameObject).ToList();
            var item = items.FirstOrDefault(g => g.activeSelf && g.transform.Find("Title").GetComponent<TMP_Text>().text == title);
            // A missing title fails with the list's path in the message, instead of a null
            // reference inside Click.
            Assert.True(item != null, $"no '{title}' in {list}");
            Click(list + "/" + Scenes.PathName(item, items));
        }

        /// <summary>Waits for the World scene with the area areaId spawned.</summary>
        static void InWorld(string areaId) =>
            Until(() => ActiveScene == "World" && Scenes.Find(P.Areas + "/" + areaId) != null, "the World in " + areaId);

        /// <summary>Esc once the player is in, then the home panels again.</summary>
        static void BackToMenu()
        {
            // Escape is pressed only once the player object exists in the World scene.
            Until(() => Scenes.Find(P.Player) != null, "the player");
            Key(KeyCode.Escape);
            // This uses the same readiness test as Home: the menu scene active, the home panel in
            // and the festival cards rebuilt.
            Until(() => ActiveScene == "Menu" && State(P.Home) == "Panel In" && Names(P.Festivals).Length > 0, "the menu again");
            Wait(0.5f);
        }

        /// <summary>
        /// List.Find gives null for an id missing from the records, so a wrong id throws here
        /// instead of giving false.
        /// </summary>
        static bool EventAccess(string id) => Data.events.Records.Find(e => e.Id == id).HasAccess();
        static bool FestivalAccess(string id) => Data.festivals.Records.Find(f => f.Id == id).HasAccess();
        /// <summary>
        /// This returns the node inside the seed, so assignments through it change the seed the
        /// edit callback is editing.
        /// </summary>
        static JObject Doc(JObject seed, string collection, string id) => (JObject)seed[collection][id];

        [Fact]
        public void J8_Festivals_EventsAreasAndCardLeadToWorld()
        {
            Home();
            // Card objects are named by festival code and are listed in display order.
            Assert.Equal(new[] { "music", "cinema" }, Names(P.Festivals));
            Assert.Equal("Music Festival", Text(P.Festivals + "/music/Title"));
            // The thumbnail arrives later than the card, so it is polled until the English image
            // is on the card's material.
            Until(() => Get<UnityEngine.UI.Image>(P.Festivals + "/music/Thumbnail").material.mainTexture.name == "festival_en.png", "the thumbnail");
            Click(P.Festivals + "/cinema/Events");
            // Each card opens its own window named after it, so the cinema window lists only its
            // one event.
            Assert.Equal(new[] { "Short Film" }, Titles(P.ModalWindows + "/cinema Modal Window/List"));

            Click(P.Festivals + "/music/Events");
            string list = P.ModalWindows + "/music Modal Window/List";
            // list is the music window's list. It is reused below for the Areas button, which
            // fills the same window.
            Assert.Equal(new[] { "Opening Concert", "Live DJ Set", "VIP Box" }, Titles(list));
            ClickTitled(list, "Live DJ Set");
            InWorld("ar_plaza");
            // Choosing an event from a festival window selects both the event and its festival.
            Assert.Equal(("ev_dj", "fs_music"), (Data._selectedEvent.Id, Data._selectedFestival.Id));

            BackToMenu();
            Click(P.Festivals + "/music/Areas");
            Assert.Equal(new[] { "Plaza", "Hall", "Garden" }, Titles(list));
            ClickTitled(list, "Garden");
            InWorld("ar_garden");
            Assert.Equal(("ar_garden", "fs_music"), (Data._selectedArea.Id, Data._selectedFestival.Id));

            BackToMenu();
            Click(P.Complexes + "/beach/Areas"); // a window opened and left: its complex is not carried into the visit
            Click(P.Festivals + "/cinema");
            InWorld("ar_beach");
            Assert.Equal("fs_cinema", Data._selectedFestival.Id);
            // Clicking the festival card selects only the festival. The complex whose Areas window
            // was opened and left stays unselected.
            Assert.Null(Data._selectedComplex);
        }

        [Fact]
        public void J9_Complexes_EventsAreasAndCardLeadToWorld()
        {
            Home();
            Assert.Equal(new[] { "centre", "beach" }, Names(P.Complexes));
            Assert.Equal("Beach Complex", Text(P.Complexes + "/beach/Title"));
            // The beach complex's Events button is hidden, while its Areas button is used below.
            Assert.False(Find(P.Complexes + "/beach/Events").activeSelf);

            Click(P.Complexes + "/centre/Events");
            string centre = P.ModalWindows + "/centre Modal Window/List";
            // The centre complex's events include Open Jam, which the music festival's window does
            // not list.
            Assert.Equal(new[] { "Opening Concert", "Live DJ Set", "VIP Box", "Open Jam" }, Titles(centre));
            ClickTitled(centre, "Open Jam");
            InWorld("ar_garden");
            // From a complex window, the complex is selected along with the event.
            Assert.Equal(("ev_free", "cx_centre"), (Data._selectedEvent.Id, Data._selectedComplex.Id));

            BackToMenu();
            Click(P.Complexes + "/beach/Areas");
            string beach = P.ModalWindows + "/beach Modal Window/List";
            Assert.Equal(new[] { "Beach" }, Titles(beach));
            ClickTitled(beach, "Beach");
            InWorld("ar_beach");
            Assert.Equal(("ar_beach", "cx_beach"), (Data._selectedArea.Id, Data._selectedComplex.Id));

            BackToMenu();
            Click(P.Festivals + "/cinema/Events"); // a window opened and left: its festival is not carried into the visit
            Click(P.Complexes + "/centre");
            InWorld("ar_plaza");
            Assert.Equal("cx_centre", Data._selectedComplex.Id);
            // A complex card selects only its complex. The cinema window opened before it leaves
            // no festival selected.
            Assert.Null(Data._selectedFestival);
        }

        [Fact]
        public void J10_Recommendations_EachKindLeadsToWorld()
        {
            Home(edit: j =>
            {
                j["recommendations"]["rc_garden"]["thumbnail_translation_id"] = ""; // a tile without a thumbnail
                // This adds an extra tile whose event id matches no event record. It has sort 7,
                // and the expected order below lists it last.
                j["recommendations"]["rc_gone"] = new JObject { ["id"] = "rc_gone", ["code"] = "rec_gone", ["sort"] = 7, ["event_id"] = "ev_gone" };
            });
            // rec_garden still gets a tile even though its thumbnail id was blanked above.
            Assert.Equal(new[] { "rec_cinema", "rec_dj", "rec_beach", "rec_garden", "rec_gone" }, Names(P.Recommendations));
            Assert.Equal("Live DJ", Text(P.Recommendations + "/rec_dj/Title"));

            // Tiles pointing at a festival, an event, a complex and an area are clicked in turn,
            // each checked by what ends up selected.
            Click(P.Recommendations + "/rec_cinema");
            InWorld("ar_beach");
            Assert.Equal("fs_cinema", Data._selectedFestival.Id);
            BackToMenu();
            Click(P.Recommendations + "/rec_dj");
            InWorld("ar_plaza");
            Assert.Equal(("ev_dj", "fs_music"), (Data._selectedEvent.Id, Data._selectedFestival.Id));
            BackToMenu();
            Click(P.Festivals + "/music/Events"); // a window opened and left: its festival is not carried into the visit
            Click(P.Recommendations + "/rec_beach");
            InWorld("ar_beach");
            Assert.Equal("cx_beach", Data._selectedComplex.Id);
            Assert.Null(Data._selectedFestival);
            BackToMenu();
            Click(P.Recommendations + "/rec_garden");
            InWorld("ar_garden");
            Assert.Equal("ar_garden", Data._selectedArea.Id);
            BackToMenu();
            Click(P.Recommendations + "/rec_gone"); // its event is not in the records: the World loads with nothing selected
            Until(() => ActiveScene == "World", "the World");
            Assert.Null(Data._selectedEvent);
        }

        [Fact]
        public void J11_Places_ComplexMenuAreasAndFestivalEventsLeadToWorld()
        {
            Home("admin@evdavo.example", "admin-pass-1");
            // The first active place card opens the places window, which is instantiated as
            // PlacesWindow(Clone).
            Click(P.Places + "/" + Names(P.Places)[0]);
            string places = P.ModalWindows + "/PlacesWindow(Clone)/List";
            Assert.Equal(new[] { "Plaza", "Hall" }, Titles(places));
            // List items share the name ScrollButton(Clone), so the second one is addressed with
            // the #2 suffix.
            Assert.Equal("Joins the plaza and the garden.", Text(places + "/ScrollButton(Clone)#2/Description"));
            Until(() => Get<UnityEngine.UI.Image>(places + "/ScrollButton(Clone)#2/Img").material.mainTexture.name == "area_en.png", "the thumbnail");
            ClickTitled(places, "Hall");
            InWorld("ar_hall");
            Assert.Equal("ar_hall", Data._selectedArea.Id);

            BackToMenu();
            Click(P.MusicEvents);
            Click(P.MusicEvents); // a second time: the list is rebuilt, not added to
            HeadlessHost.Frame();
            string events = P.FestivalEvents + "/List";
            // The admin's list includes International Broadcast, which the music window in J8 does
            // not show for the member account.
            Assert.Equal(new[] { "Opening Concert", "Live DJ Set", "VIP Box", "International Broadcast" }, Titles(events));
            ClickTitled(events, "Live DJ Set");
            InWorld("ar_plaza");
            Assert.Equal("ev_dj", Data._selectedEvent.Id);
        }

        [Fact]
        public void J12_Stats_ShownOnSignInAndRefreshedAfterAVisit()
        {
            Home();
            // Progress is the visited counts summed over the summed totals. The totals are
            // 4+8+5+12+5 = 34 (see the stats test below), so 14.71 % is 5 of 34.
            Assert.Equal("1 / 4", Text(P.Stats + "/Festivals"));
            Assert.Equal("14.71 %", Text(P.Stats + "/Progress"));

            Click(P.Festivals + "/cinema");
            InWorld("ar_beach");
            BackToMenu();
            Assert.Equal("2 / 4", Text(P.Stats + "/Festivals"));
            // After one more festival visit and the return to the menu, festivals read 2 of 4 and
            // progress is 6 of 34, which is 17.65 %.
            Assert.Equal("17.65 %", Text(P.Stats + "/Progress"));
        }

        [Fact]
        public void J13_Access_RolesAndResolvedCountryFilterTheLists()
        {
            // The country-check URL gets a fixed address in place of its {IP_ADDRESS} placeholder,
            // and the check resolves that address to US.
            Home(edit: seed => seed["config"]["remote"]["countrycheck_url"] = ((string)seed["config"]["remote"]["countrycheck_url"]).Replace("{IP_ADDRESS}", "203.0.113.10"));
            Assert.Equal("US", IPRestriction.Instance.CurrentCountryCode);
            Assert.Equal(new[] { "music", "cinema" }, Names(P.Festivals));
            Click(P.Festivals + "/music/Events");
            // With US resolved, VIP Box drops out of the music list and International Broadcast
            // appears, while the festival cards stay the same.
            Assert.Equal(new[] { "Opening Concert", "Live DJ Set", "International Broadcast" }, Titles(P.ModalWindows + "/music Modal Window/List"));
        }

        [Fact]
        public void J25_CustomButton_LocalizedTextsAndFixedCaptions()
        {
            ToMenu();
            SignIn("admin@evdavo.example", "admin-pass-1");
            // This card is built by hand outside any list. Each of the six text fields gets a new
            // TMP child of the same name through HeadlessHost.Set.
            var card = new GameObject("Card").AddComponent<CustomButton>();
            foreach (var field in new[] { "Title", "Description", "Btn1Normal", "Btn1HL", "Btn2Normal", "Btn2HL" })
            {
                var text = new GameObject(field).AddComponent<TextMeshProUGUI>();
                text.transform.SetParent(card.transform, false);
                HeadlessHost.Set(card, field, text);
            }
            // Title and description come from the translation id. Each button code gives one
            // caption, shown on both its normal and its highlighted label.
            card.Setup("t_fs_music", "t_fs_music", "boton_eventos", "boton_areas");
            // Children are read in the order they were added, so the expected texts follow the
            // field list above.
            Assert.Equal(new[] { "Music Festival", "Concerts in the plaza and the hall.", "Eventos", "Eventos", "Visitar", "Visitar" },
                card.GetComponentsInChildren<TMP_Text>().Select(t => t.text));
        }

        [Fact]
        public void AdminOnlyCards_ListedForAdmins()
        {
            Home("admin@evdavo.example", "admin-pass-1");
            // Admins also get the private festival, the staff complex and the staff
            // recommendation.
            Assert.Equal(new[] { "music", "cinema", "private" }, Names(P.Festivals));
            Assert.Equal(new[] { "centre", "beach", "staff" }, Names(P.Complexes));
            Assert.Equal(new[] { "rec_cinema", "rec_dj", "rec_beach", "rec_garden", "rec_staff" }, Names(P.Recommendations));
        }

        [Fact]
        public void Access_WithoutUserOrRole_OnlyUnrestrictedRecordsOpen()
        {
            // fs_cinema is given an access_roles list, which makes it restricted like ev_vip.
            ToMenu(edit: seed => Doc(seed, "festivals", "fs_cinema")["access_roles"] = new JArray("public"));
            foreach (string role in new[] { null, "" })
            {
                // A missing user and a user with an empty role must both see only unrestricted
                // records.
                VMCurrentUser.Instance.vmUser = role == null ? null : new VMUser { Role = role };
                Assert.True(EventAccess("ev_concert") && FestivalAccess("fs_music"), "unrestricted, role " + role);
                Assert.False(EventAccess("ev_vip") || FestivalAccess("fs_cinema"), "restricted, role " + role);
            }
            VMCurrentUser.Instance.vmUser = new VMUser { Role = "member" };
            // A member opens both restricted records, even though fs_cinema's list names only
            // public.
            Assert.True(EventAccess("ev_vip") && FestivalAccess("fs_cinema"));
        }

        [Fact]
        public void Access_RoleListsAndCountryLists()
        {
            ToMenu(edit: seed =>
            {
                Doc(seed, "festivals", "fs_cinema")["access_roles"] = new JArray("public");
                // fs_cinema is also limited to US, which does not match the ES resolved at
                // start-up.
                Doc(seed, "festivals", "fs_cinema")["avaliable_countries"] = new JArray("US");
            });
            VMCurrentUser.Instance.vmUser = new VMUser { Role = "member" };
            Assert.Equal("ES", IPRestriction.Instance.CurrentCountryCode);
            Assert.True(EventAccess("ev_vip"));
            // As a member in ES, ev_vip opens. The private records stay shut, and so do ev_abroad
            // and fs_cinema, which are limited to US.
            Assert.False(EventAccess("ev_private") || FestivalAccess("fs_private") || EventAccess("ev_abroad") || FestivalAccess("fs_cinema"));

            VMCurrentUser.Instance.vmUser.Role = "admin";
            // Changing the role on the live profile object is enough, because access is checked on
            // every call.
            Assert.True(EventAccess("ev_private") && FestivalAccess("fs_private") && EventAccess("ev_vip"));

            // Overriding the resolved country flips the country lists: the US-only records open,
            // and ev_vip closes.
            IPRestriction.Instance.CurrentCountryCode = "US";
            Assert.True(EventAccess("ev_abroad") && FestivalAccess("fs_cinema"));
            Assert.False(EventAccess("ev_vip"));
        }

        [Fact]
        public void Stats_EachKindCountedAgainstItsOwnTotal_MissingMapAsZero()
        {
            Home(edit: seed =>
            {
                var ana = Doc(seed, "users", "uid-ana");
                ana["visited_festivals"] = new JObject { ["fs_music"] = 1, ["fs_cinema"] = 1 };
                ana["visited_events"] = new JObject { ["ev_concert"] = 1, ["ev_dj"] = 1, ["ev_vip"] = 1 };
                ana["videos_played"] = new JObject { ["vd_clip"] = 1, ["vd_visual"] = 1, ["vd_green"] = 1, ["vd_live"] = 1 };
                // With images_seen removed, that kind counts as 0 of its total rather than
                // failing.
                ana.Remove("images_seen");
                ana["seconds_played"] = 5400;
            });
            var shown = new[] { "Festivals", "Events", "Videos", "Images", "Areas", "Time", "Progress" }.Select(t => Text(P.Stats + "/" + t));
            // Each kind is counted against its own total. Time is 5400 s = 1.5 h, shown as 01:30.
            // Progress sums the kinds: (2+3+4+0+1) / (4+8+5+12+5) = 10/34 = 29.41 %.
            Assert.Equal(new[] { "2 / 4", "3 / 8", "4 / 5", "0 / 12", "1 / 5", "01:30 hrs", "29.41 %" }, shown);
            // The bar's fill is the same 10/34 fraction, compared to four decimal places.
            Assert.Equal(10f / 34, Get<UnityEngine.UI.Image>(P.Stats + "/Progress Bar").fillAmount, 4);
        }
    }
}
