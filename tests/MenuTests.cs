using System.Linq;
using TMPro;
using UnityEngine;
using Xunit;
using Example;
using EvdaVo;
using EvdaVo.Database;
using static Tests.Play;
using P = Example.Scenes.Paths;

namespace Tests
{
    public class MenuTests
    {
        static DataController Data => DataController.Instance;

        /// <summary>Signs in through the menu, answers the language prompt in English, waits for the home cards.</summary>
        static void Home(string email = "ana@evdavo.example", string password = "ana-pass-1", System.Action<Newtonsoft.Json.Linq.JObject> edit = null)
        {
            ToMenu(edit: edit);
            SignIn(email, password);
            Click(P.English);
            Until(() => State(P.Home) == "Panel In" && Titles(P.Festivals).Length > 0, "the home panels");
            Wait(0.5f);
        }

        /// <summary>The names of the active children at path.</summary>
        static string[] Names(string path) =>
            Find(path).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.name).ToArray();

        /// <summary>The Title texts of the active items at path.</summary>
        static string[] Titles(string path) =>
            Find(path).transform.Cast<Transform>().Where(t => t.gameObject.activeSelf).Select(t => t.Find("Title").GetComponent<TMP_Text>().text).ToArray();

        /// <summary>Clicks the item at list whose Title reads title.</summary>
        static void ClickTitled(string list, string title)
        {
            int n = System.Array.IndexOf(Titles(list), title);
            Assert.True(n >= 0, $"no '{title}' in {list}");
            Click(list + "/" + Scenes.PathName(Find(list).transform.GetChild(n).gameObject, Find(list).transform.Cast<Transform>().Select(t => t.gameObject)));
        }

        /// <summary>Waits for the World scene with the area areaId spawned.</summary>
        static void InWorld(string areaId) =>
            Until(() => ActiveScene == "World" && Scenes.Find(P.Areas + "/" + areaId) != null, "the World in " + areaId);

        [Fact]
        public void J8_Festivals_CardsEventsToWorld()
        {
            Home();
            Assert.Equal(new[] { "music", "cinema" }, Names(P.Festivals));
            Assert.Equal("Music Festival", Text(P.Festivals + "/music/Title"));
            Until(() => Get<UnityEngine.UI.Image>(P.Festivals + "/music/Thumbnail").material.mainTexture.name == "festival_en.png", "the English thumbnail");

            Click(P.Festivals + "/music/Events");
            string list = P.ModalWindows + "/music Modal Window/List";
            Assert.Equal(new[] { "Opening Concert", "Live DJ Set", "VIP Box" }, Titles(list));
            ClickTitled(list, "Live DJ Set");
            InWorld("ar_plaza");
            Assert.Equal("ev_dj", Data._selectedEvent.Id);
            Assert.Equal("fs_music", Data._selectedFestival.Id);
        }
    }
}
