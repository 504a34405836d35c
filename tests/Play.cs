// Test helper: plays the example's scenes in the editor (Application.isEditor true, as Unity's test
// runner does) with simulated time, and acts as a player: clicks, typed fields, keys, triggers.
using System;
using System.IO;
using Newtonsoft.Json.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    public static class Play
    {
        public static readonly string Data = Path.Combine(AppContext.BaseDirectory, "data");
        static int port;

        /// <summary>A fresh world on the example's data (edit may change the seed), first scene loaded.</summary>
        public static void Start(string scene = "Init", bool android = false, Action<JObject> edit = null)
        {
            HeadlessHost.Reset();
            // As Unity's domain reload on entering play mode: the scripts' static events start empty.
            foreach (var type in typeof(InitGame).Assembly.GetTypes())
                foreach (var field in type.GetFields(System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                    if (typeof(Delegate).IsAssignableFrom(field.FieldType) && !field.IsInitOnly) field.SetValue(null, null);
            UnityEngine.AddressableAssets.Addressables.Reset();
            Firebase.Auth.FirebaseAuth.Reset();
            HeadlessHost.RealTime = false;
            Application.isEditor = true;
            Scenes.SetPlatform(android);
            // The services on a free loopback port of this run's own, the config's URLs pointed at it.
            if (port == 0)
            {
                var probe = new System.Net.Sockets.TcpListener(System.Net.IPAddress.Loopback, 0);
                probe.Start(); port = ((System.Net.IPEndPoint)probe.LocalEndpoint).Port; probe.Stop();
                Scenes.StartServices(Data, port);
            }
            Scenes.LoadData(Data, j =>
            {
                foreach (var key in new[] { "ipcheck_url", "countrycheck_url" })
                    j["config"]["remote"][key] = ((string)j["config"]["remote"][key]).Replace(":" + Scenes.Port + "/", ":" + port + "/");
                edit?.Invoke(j);
            });
            Scenes.RegisterAll(Data);
            HeadlessHost.Begin(scene);
        }

        /// <summary>Runs frames until cond holds; fails after that many simulated seconds.</summary>
        public static void Until(Func<bool> cond, string what, float seconds = 30)
        {
            float end = Time.time + seconds;
            while (!Safe(cond))
            {
                if (Time.time > end) Assert.Fail("timed out waiting for " + what);
                HeadlessHost.Frame();
            }
        }

        /// <summary>cond, false while what it reads is not there yet.</summary>
        public static bool Safe(Func<bool> cond)
        {
            try { return cond(); } catch (NullReferenceException) { return false; }
        }

        public static void Wait(float seconds) => HeadlessHost.RunSeconds(seconds);

        public static string ActiveScene => SceneManager.GetActiveScene().name;

        public static GameObject Find(string path)
        {
            var go = Scenes.Find(path);
            Assert.True(go != null, "nothing at " + path);
            return go;
        }

        public static T Get<T>(string path) where T : Component => Find(path).GetComponent<T>();

        public static string Text(string path) => Get<TMP_Text>(path).text;

        public static string State(string path) => Get<Animator>(path).CurrentState;

        public static void Click(string path)
        {
            var go = Find(path);
            Assert.True(go.activeInHierarchy, "not active: " + path);
            go.GetComponent<Button>().onClick.Invoke();
        }

        public static void Type(string path, string text) => Get<TMP_InputField>(path).text = text;

        /// <summary>Presses a key for one frame.</summary>
        public static void Key(KeyCode key)
        {
            HeadlessHost.Press(key);
            HeadlessHost.Frame();
        }

        /// <summary>Init → Menu with the data loaded and the menu past its splash.</summary>
        public static void ToMenu(bool android = false, Action<JObject> edit = null)
        {
            Start("Init", android, edit);
            Until(() => ActiveScene == "Menu" && EvdaVo.Database.DataController.Instance.isDataReady, "the Menu scene");
            Wait(1);
        }

        /// <summary>Signs in through the LogIn form and waits for the reloaded menu with the profile.</summary>
        public static void SignIn(string email, string password)
        {
            Type(Scenes.Paths.LoginEmail, email);
            Type(Scenes.Paths.LoginPassword, password);
            Click(Scenes.Paths.SignIn);
            Until(() => EvdaVo.VMCurrentUser.Instance.vmUser != null, "the profile of " + email);
            Wait(1);
        }
    }
}
