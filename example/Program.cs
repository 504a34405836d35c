// The example host: does Unity's part for the scripts in src/. Builds the scenes (Scenes.cs), points the
// stand-ins at example/data, runs the frame loop in real time and turns typed lines into player input.
//   dotnet run --project example [-- [--platform android] [--version V] [SCENE]]
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using UnityEngine;
using UnityEngine.UI;
using TMPro;
using Michsky.UI.Zone;
using RenderHeads.Media.AVProVideo;
using EvdaVo;

namespace Example
{
    /// <summary>
    /// Main and Run together turn typed lines into player input. Main loads the data, starts the
    /// web services and registers the scenes. It then reads stdin on a background thread and hands
    /// at most one command to Run between frames. Run parses the verb and resolves paths through
    /// Scenes.Find. It acts through HeadlessHost or through the found components. `show` walks the
    /// loaded objects and prints what each component shows.
    /// </summary>
    public static class Program
    {
        /// <summary>
        /// Printed at start-up and after an unknown verb. It must list the same verbs as the switch
        /// in Run.
        /// </summary>
        const string Help = "commands: show [PATH] | click PATH | type PATH = TEXT | key KEYCODE | hold KEYCODE | release KEYCODE | "
            + "touch NAME | enter PATH | leave PATH | end PATH | wait SECONDS | quit";

        public static int Main(string[] args)
        {
            Console.OutputEncoding = Encoding.UTF8;
            bool android = false;
            string scene = "Init", version = null;
            // Any argument that is not a recognised flag becomes the scene, and the last one wins.
            // A flag with no value after it also falls through: a lone "--version" becomes the
            // scene name.
            for (int i = 0; i < args.Length; i++)
            {
                // Only "android", in any letter case, selects Android. Any other value, such as
                // "ios", gives the Windows player.
                if (args[i] == "--platform" && i + 1 < args.Length) android = args[++i].Equals("android", StringComparison.OrdinalIgnoreCase);
                else if (args[i] == "--version" && i + 1 < args.Length) version = args[++i];
                else scene = args[i];
            }

            // The data folder is resolved next to the built program, not the working directory, so
            // the host runs from any folder.
            string data = Path.Combine(AppContext.BaseDirectory, "data");
            // SetPlatform writes Application.version itself. So the --version override has to come
            // after it, or it would be overwritten with Scenes.Version.
            Scenes.SetPlatform(android);
            if (version != null) Application.version = version; // an outdated build: the config does not accept it
            Application.isEditor = false;
            Scenes.LoadData(data);
            Scenes.StartServices(data);
            Scenes.RegisterAll(data);
            Console.WriteLine($"EvdaVo example host: {(android ? "Android" : "Windows player")}, version {Application.version}, first scene {scene}. {Help}");

            // Console.ReadLine blocks, so stdin is read on its own thread and the frame loop never
            // stalls. CompleteAdding at end of input lets the loop notice that no more commands
            // will come.
            var lines = new BlockingCollection<string>();
            new Thread(() =>
            {
                string line;
                while ((line = Console.ReadLine()) != null) lines.Add(line);
                lines.CompleteAdding();
            }) { IsBackground = true, Name = "stdin" }.Start();

            // With real time on, Time.time follows wall-clock seconds, which is what `wait` counts
            // against.
            HeadlessHost.RealTime = true;
            HeadlessHost.Begin(scene);
            // Run returns 0 for every command but `wait`, so a zero here means commands are not
            // held back.
            float waitUntil = 0;
            while (!HeadlessHost.QuitRequested && !quit)
            {
                // One command a frame, between frames; `wait` holds the next ones back.
                if (Time.time >= waitUntil)
                {
                    // TryTake does not block; an empty queue just lets another frame run. Example:
                    // "wait 2" read at Time.time 5 sets waitUntil to 7, so lines typed meanwhile
                    // stay queued until time reaches 7.
                    if (lines.TryTake(out string line)) waitUntil = Run(line.Trim());
                    else if (lines.IsCompleted) Quit();
                }
                // Checked again because the command just run may have asked to quit; no frame runs
                // after that.
                if (!HeadlessHost.QuitRequested && !quit) HeadlessHost.Frame();
            }
            // Stops the services started by Scenes.StartServices before the process exits with 0.
            WebServices.LocalWebServices.Stop();
            return 0;
        }

        /// <summary>Closing the player: Application.Quit sends OnApplicationQuit (DataController's ends the process with exit status 137, as in a built player); else the loop ends.</summary>
        static void Quit()
        {
            Application.Quit();
            quit = true;
        }

        /// <summary>
        /// Set only by Quit; the frame loop tests it together with HeadlessHost.QuitRequested.
        /// </summary>
        static bool quit;

        /// <summary>Runs one typed command; returns the time before which the next one must wait.</summary>
        static float Run(string line)
        {
            // Blank and "#" lines are neither echoed nor run, so command scripts can carry
            // comments.
            if (line.Length == 0 || line.StartsWith("#")) return 0;
            Console.WriteLine("> " + line);
            // The verb is the first word in any letter case, and the rest is the trimmed
            // remainder. "Click  Splash Screen/Continue" gives verb "click" and path "Splash
            // Screen/Continue".
            int space = line.IndexOf(' ');
            string verb = (space < 0 ? line : line.Substring(0, space)).ToLowerInvariant();
            string rest = space < 0 ? "" : line.Substring(space + 1).Trim();
            try
            {
                switch (verb)
                {
                    case "show": Show(rest); break;
                    case "click":
                        // An inactive button is reported and not invoked, as a player could not
                        // reach it.
                        var button = Get<Button>(rest, mustBeActive: true);
                        if (button != null) button.onClick.Invoke();
                        break;
                    case "type":
                        // " = " with its spaces separates path and text, and the text is kept as
                        // typed. Because the line was trimmed, "type X/Email = " arrives as
                        // "X/Email =". It has no " = ", so the trailing "=" is cut and the field
                        // is cleared.
                        int eq = rest.IndexOf(" = ", StringComparison.Ordinal);
                        string path = eq < 0 ? rest.TrimEnd('=', ' ') : rest.Substring(0, eq);
                        var field = Get<TMP_InputField>(path, mustBeActive: true);
                        if (field != null) field.text = eq < 0 ? "" : rest.Substring(eq + 3);
                        break;
                    case "key": Key(rest, HeadlessHost.Press); break;
                    case "hold": Key(rest, HeadlessHost.Hold); break;
                    case "release": Key(rest, HeadlessHost.Release); break;
                    case "touch": HeadlessHost.Touch(rest); break;
                    case "enter":
                    case "leave":
                        // Both need an active trigger and a player spawned by WorldGenerator. A
                        // bad path is reported first, and the player is checked only after that.
                        var trigger = At(rest, mustBeActive: true);
                        var player = WorldGenerator.Instance != null ? WorldGenerator.Instance.Player : null;
                        if (trigger == null) break;
                        if (player == null) { Console.WriteLine("! no player in the world yet"); break; }
                        if (verb == "enter") HeadlessHost.TriggerEnter(trigger, player); else HeadlessHost.TriggerExit(trigger, player);
                        break;
                    case "end":
                        // Active state is not required, so playback on a hidden screen can still
                        // be ended.
                        var media = Get<MediaPlayer>(rest, mustBeActive: false);
                        if (media != null) media.ReachEnd();
                        break;
                    case "wait":
                        // The invariant culture makes "0.5" parse the same on every locale. Zero
                        // or negative seconds give a time not after now, so nothing is held.
                        if (float.TryParse(rest, NumberStyles.Float, CultureInfo.InvariantCulture, out float seconds)) return Time.time + seconds;
                        Console.WriteLine("! wait SECONDS");
                        break;
                    case "quit": Quit(); break;
                    default: Console.WriteLine("! unknown command. " + Help); break;
                }
            }
            catch (Exception e) { Console.WriteLine("! " + e.GetType().Name + ": " + e.Message); }
            return 0;
        }

        /// <summary>
        /// The key name is matched to KeyCode ignoring letter case, so "escape" gives
        /// KeyCode.Escape. Enum.TryParse also accepts a plain number.
        /// </summary>
        static void Key(string name, Action<KeyCode> act)
        {
            if (Enum.TryParse(name, true, out KeyCode key)) act(key);
            else Console.WriteLine("! no key " + name);
        }

        /// <summary>
        /// Returns null, with a printed reason, when the path finds nothing or, if mustBeActive is
        /// set, finds an object hidden in the hierarchy.
        /// </summary>
        static GameObject At(string path, bool mustBeActive)
        {
            var go = Scenes.Find(path);
            if (go == null) Console.WriteLine("! nothing at " + path);
            else if (mustBeActive && !go.activeInHierarchy) { Console.WriteLine("! not active: " + path); go = null; }
            return go;
        }

        /// <summary>
        /// Returns null in three cases, each with its own message: nothing at the path, an inactive
        /// object, or no T on the object.
        /// </summary>
        static T Get<T>(string path, bool mustBeActive) where T : Component
        {
            var go = At(path, mustBeActive);
            if (go == null) return null;
            var c = go.GetComponent<T>();
            if (c == null) Console.WriteLine($"! no {typeof(T).Name} at {path}");
            return c;
        }

        #region show
        /// <summary>The active objects of the loaded scenes (or below PATH) as an indented tree with what a player sees of each.</summary>
        static void Show(string path)
        {
            var sb = new StringBuilder();
            if (path.Length > 0)
            {
                // With a path, even an inactive object is printed, marked "(inactive)". Its
                // inactive children are still skipped by Tree.
                var go = At(path, mustBeActive: false);
                if (go != null) Tree(sb, go, go.name + (go.activeInHierarchy ? "" : " (inactive)"), 0);
            }
            else
            {
                // A scene header is printed whenever a root's scene differs from the previous
                // root's, so consecutive roots of one scene share one header.
                var roots = HeadlessHost.Roots().ToList();
                string scene = null;
                foreach (var root in roots)
                {
                    if (root.scene.name != scene) sb.AppendLine("[" + (scene = root.scene.name) + "]");
                    // Names are numbered against all roots, inactive ones included, so a printed
                    // "name#2" is the same path Find resolves.
                    if (root.activeSelf) Tree(sb, root, Scenes.PathName(root, roots), 1);
                }
            }
            Console.Write(sb.ToString());
        }

        static void Tree(StringBuilder sb, GameObject go, string name, int depth)
        {
            // Two spaces per depth level; the notes from Seen follow the name on the same line.
            sb.Append(' ', depth * 2).Append(name);
            foreach (var part in Seen(go)) sb.Append("  ").Append(part);
            sb.AppendLine();
            var children = go.transform.Cast<Transform>().Select(t => t.gameObject).ToList();
            // Only active children are printed, but numbering counts every sibling, again to match
            // Find.
            foreach (var child in children.Where(c => c.activeSelf)) Tree(sb, child, Scenes.PathName(child, children), depth + 1);
        }

        /// <summary>
        /// Yields one note per component that has something visible to report, in the order the
        /// components sit on the object.
        /// </summary>
        static IEnumerable<string> Seen(GameObject go)
        {
            foreach (var c in go.GetComponents<Component>())
            {
                switch (c)
                {
                    case TMP_InputField f: yield return $"input \"{f.text}\"" + (Selected(go) ? " [selected]" : ""); break;
                    case TMP_Text t: yield return $"\"{t.text}\""; break;
                    case Animator a: if (a.CurrentState != null) yield return "state " + a.CurrentState; break;
                    case Button b: yield return b.interactable ? "[button]" : "[button, disabled]"; break;
                    case Image i:
                        var tex = i.material != null ? i.material.mainTexture : null;
                        // The fill is shown only when it is below full, for example 0.25 prints
                        // "fill 0.25".
                        if (i.fillAmount < 1f) yield return "fill " + i.fillAmount.ToString("0.###", CultureInfo.InvariantCulture);
                        if (tex != null) yield return $"image {tex.name} {tex.width}x{tex.height}";
                        break;
                    case Renderer r:
                        if (r.sharedMaterial != null) yield return "material " + r.sharedMaterial.name + TexName(r.sharedMaterial.mainTexture);
                        break;
                    case MediaPlayer m: yield return $"video {m.Url} ({m.State})"; break;
                    case DisplayUGUI d:
                        if (d.CurrentMediaPlayer != null) yield return $"shows {d.CurrentMediaPlayer.Url}" + (d.material != null ? " on " + d.material.name : "");
                        break;
                    case MainPanelManager p: yield return "panel " + p.CurrentPanelIndex; break;
                    case FirstPersonAIO fps: yield return fps.playerCanMove ? "can move" : "frozen"; break;
                    case Collider col: if (col.isTrigger) yield return "[trigger]"; break;
                    case EvdaVo.Areas.AreaController _:
                    case EvdaVo.Components.PlayerController _:
                        var at = go.transform.position;
                        // Example: position (10.04, 0, -3.96) with yaw 90 prints "at (10, 0, -4)
                        // facing 90°".
                        yield return $"at ({N(at.x)}, {N(at.y)}, {N(at.z)}) facing {N(go.transform.eulerAngles.y)}°";
                        break;
                }
            }
        }

        /// <summary>
        /// Rounds to one decimal. Adding 0f turns negative zero into zero, so -0.04 prints "0"
        /// rather than "-0"; 3.14159 prints "3.1".
        /// </summary>
        static string N(float v) => (MathF.Round(v, 1) + 0f).ToString("0.#", CultureInfo.InvariantCulture);

        static string TexName(Texture t) => t == null ? "" : $" ({t.name} {t.width}x{t.height})";

        static bool Selected(GameObject go)
        {
            var es = UnityEngine.EventSystems.EventSystem.current;
            // Without a current EventSystem nothing counts as selected; BuildWorld creates no
            // EventSystem.
            return es != null && es.currentSelectedGameObject == go;
        }
        #endregion
    }
}
