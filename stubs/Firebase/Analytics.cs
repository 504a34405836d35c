// Stand-in for Firebase Analytics and Crashlytics: nothing is sent anywhere; each call prints one line.
using System.Linq;

namespace Firebase.Analytics
{
    public class Parameter
    {
        public Parameter(string name, string value) { Name = name; Value = value; }

        internal string Name { get; }
        internal string Value { get; }
    }

    public static class FirebaseAnalytics
    {
        public const string EventAppOpen = "app_open";
        public const string EventLogin = "login";

        /// <summary>
        /// In this stub, events are only printed to the Unity console; Firebase Analytics would
        /// record and upload them.
        /// </summary>
        public static void LogEvent(string name) => UnityEngine.Debug.Log("[Analytics] " + name);

        public static void LogEvent(string name, params Parameter[] parameters) =>
            UnityEngine.Debug.Log("[Analytics] " + name + string.Concat(parameters.Select(p => " " + p.Name + "=" + p.Value)));
    }
}

namespace Firebase.Crashlytics
{
    public static class Crashlytics
    {
        public static void Log(string message) => UnityEngine.Debug.Log("[Crashlytics] " + message);
    }
}
