/*
 * Drives the World scene headlessly against the seeded data and checks world generation, event
 * stepping, zone content, player controls, area spawning and despawning, teleporting and
 * stream-link fallback. Most tests go through ToMenu, sign in, then Load, which clears the
 * selections, applies a selection callback and loads World. Settle and Wait advance frames; Enter
 * and Leave fire trigger events between a named object and the player, then wait half a second.
 * Some tests edit the seed JSON through ToMenu's edit callback, or change loaded records before a
 * later Load, so ToMenu must run before anything else.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Newtonsoft.Json.Linq;
using UnityEngine;
using UnityEngine.SceneManagement;
using RenderHeads.Media.AVProVideo;
using Xunit;
using Example;
using EvdaVo;
using EvdaVo.Areas;
using EvdaVo.Content;
using EvdaVo.Database;
using static Tests.Play;

namespace Tests
{
    public class WorldTests
    {
        /// <summary>
        /// Path prefix of the main plaza stage set; tests append child names such as mesh_clip or
        /// extras_lights to it.
        /// </summary>
        const string Stage = "Areas/ar_plaza/Stages/stage_main/Stage Set/";
        /// <summary>
        /// Trigger of the main stage, built from area, stage prefab and trigger names; Enter and
        /// Leave use it to start and stop the concert's zone.
        /// </summary>
        static readonly string StageTrigger = Scenes.Paths.Trigger("ar_plaza", "stage_main", "trigger_stage");

        #region Helpers
        static DataController Data => DataController.Instance;
        /// <summary>
        /// Null until the generator has spawned the player; J14 relies on this to see the player
        /// arrive late.
        /// </summary>
        static GameObject Player => WorldGenerator.Instance.Player;

        /// <summary>Sets the selection as the menus do and loads World; waits for the player unless told not to.</summary>
        static void Load(Action<DataController> select, bool waitPlayer = true)
        {
            // Clearing first matters when one test calls Load several times, as the priority test
            // does, so an earlier area or event can't outrank the new selection.
            Data.ResetSelections();
            select(Data);
            SceneManager.LoadScene("World");
            HeadlessHost.Frame();
            // With waitPlayer false the caller expects a selection that sends the game back to the
            // Menu, where no player ever appears.
            if (waitPlayer) { Until(() => Player != null, "the player in the World"); HeadlessHost.Frame(); }
        }

        /// <summary>Menu with Ana signed in (desktop), then World on the selection.</summary>
        static void ToWorld(Action<DataController> select, Action<JObject> edit = null)
        {
            // The edit callback goes to ToMenu so the seed changes are in place before signing in
            // and loading the World.
            ToMenu(edit: edit);
            SignIn("ana@evdavo.example", "ana-pass-1");
            Load(select);
        }

        /// <summary>Runs frames until cond holds, giving loads off the loop (image files, the loopback video host) real time.</summary>
        static void Settle(Func<bool> cond, string what)
        {
            // The limit is wall-clock time rather than a frame count because the off-loop loads
            // advance in real time; the 1 ms sleep gives them room between frames.
            var clock = System.Diagnostics.Stopwatch.StartNew();
            while (!Safe(cond))
            {
                if (clock.Elapsed.TotalSeconds > 20) Assert.Fail("timed out waiting for " + what);
                HeadlessHost.Frame();
                Thread.Sleep(1);
            }
        }

        /// <summary>
        /// Selection most tests use: the music festival with the concert event, which the generator
        /// resolves to ar_plaza (J14 finds it at the origin).
        /// </summary>
        static void Concert(DataController d) { d._selectedFestival = Fs("fs_music"); d._selectedEvent = Ev("ev_concert"); }
        /// <summary>
        /// Lookups by Id in the loaded records; a missing id gives null, so the selection is then
        /// unset rather than failing here.
        /// </summary>
        static EvdaVo.Models.Event Ev(string id) => Data.events.Records.Find(e => e.Id == id);
        static EvdaVo.Models.Festival Fs(string id) => Data.festivals.Records.Find(f => f.Id == id);
        static EvdaVo.Models.Area Ar(string id) => Data.areas.Records.Find(a => a.Id == id);
        static EvdaVo.Models.Complex Cx(string id) => Data.complexes.Records.Find(c => c.Id == id);

        /// <summary>
        /// Fires the trigger callbacks directly instead of walking the player there; area roots
        /// such as "Areas/ar_plaza" are passed as triggers too.
        /// </summary>
        static void Enter(string trigger) { HeadlessHost.TriggerEnter(Find(trigger), Player); Wait(0.5f); }
        static void Leave(string trigger) { HeadlessHost.TriggerExit(Find(trigger), Player); Wait(0.5f); }

        /// <summary>A key that PlayerController cools down for 1 s (J, K, U, I).</summary>
        static void Step(KeyCode key) { Key(key); Wait(1.1f); }

        /// <summary>
        /// One frame after the touch so the button's handler has run before the test checks state.
        /// </summary>
        static void Tap(string button) { HeadlessHost.Touch(button); HeadlessHost.Frame(); }

        /// <summary>
        /// Tests tell a mesh's state by material name, a group prefix plus content id: thumbnails_
        /// when idle, images_, videoClips_ or visuals_ while a track shows it.
        /// </summary>
        static string Mat(string path) => Get<Renderer>(path).sharedMaterial?.name;
        /// <summary>
        /// The pattern match turns a missing object into false, so Active also covers objects that
        /// were never created.
        /// </summary>
        static bool Active(string path) => Scenes.Find(path) is GameObject go && go.activeInHierarchy;
        /// <summary>
        /// Players live under ContentManager/&lt;group&gt;/&lt;content id&gt;; tests read a null
        /// result as that content being stopped.
        /// </summary>
        static MediaPlayer Media(string group, string id) => Scenes.Find($"ContentManager/{group}/{id}")?.GetComponent<MediaPlayer>();

        /// <summary>The staged zone triggers of an area: "prefab/trigger" for each active trigger.</summary>
        static string[] Staged(string area) => Find($"Areas/{area}/Stages").transform.Cast<Transform>()
            .SelectMany(p => p.Find("Stage Set").Cast<Transform>().Where(t => t.gameObject.activeSelf && t.name.StartsWith("trigger_"))
            .Select(t => p.name + "/" + t.name)).ToArray();

        /// <summary>
        /// Two doors meet when they sit within 1 cm of each other and face opposite ways; a dot
        /// product below -0.99 allows about 8 degrees off straight.
        /// </summary>
        static void AssertDoorsMeet(string areaA, string doorA, string areaB, string doorB)
        {
            Transform a = Find($"Areas/{areaA}/Doors/{doorA}").transform, b = Find($"Areas/{areaB}/Doors/{doorB}").transform;
            Assert.True(Vector3.Distance(a.position, b.position) < 0.01f, $"{doorA} at {a.position}, {doorB} at {b.position}");
            Assert.True(Vector3.Dot(a.forward, b.forward) < -0.99f, $"{doorA} and {doorB} do not face each other");
        }
        #endregion

        #region Jobs
        /// <summary>
        /// Loads the scene directly instead of through Load so it can watch the in-between states:
        /// the dependency exists but is hidden, then is placed, then the player appears while the
        /// loader is shown.
        /// </summary>
        [Fact]
        public void J14_WorldGeneration_SpawnsAreaDependenciesAndPlayer()
        {
            ToMenu();
            SignIn("ana@evdavo.example", "ana-pass-1");
            Data._selectedFestival = Fs("fs_music");
            Data._selectedEvent = Ev("ev_concert");
            SceneManager.LoadScene("World");
            Until(() => Scenes.Find("Areas/ar_hall") != null, "the dependency");
            Assert.False(Find("Areas/ar_hall").activeSelf); // hidden until placed
            Wait(1.5f);
            Assert.True(Find("Areas/ar_hall").activeSelf);
            // The selected area is placed at the origin and its dependency is moved so their
            // connecting doors meet.
            Assert.Equal(Vector3.zero, Find("Areas/ar_plaza").transform.position);
            AssertDoorsMeet("ar_plaza", "plaza_to_hall", "ar_hall", "hall_to_plaza");
            // About 1.5 s in the dependency is placed but there is no player yet and the loader is
            // still up; 1.2 s later the player stands on the spawn point and the loader is gone.
            Assert.Null(Player);
            Assert.True(Find(Scenes.Paths.Loader).activeSelf);
            Wait(1.2f);
            Assert.NotNull(Player);
            Assert.Equal(Find("Areas/ar_plaza/Spawn Point").transform.position, Player.transform.position);
            Assert.False(Find(Scenes.Paths.Loader).activeSelf);
        }

        [Fact]
        public void J15_AreaEvents_StagedAndSteppedWithWrap()
        {
            ToWorld(Concert);
            var area = Get<AreaController>("Areas/ar_plaza");
            // The plaza's event list keeps only events this user may see; each event stages its
            // own triggers.
            Assert.Equal(new[] { "ev_concert", "ev_dj", "ev_vip" }, area._areaEvents.Select(e => e.Id));
            Assert.Empty(Get<AreaController>("Areas/ar_hall")._areaEvents); // its only event is for visitors from the US
            Assert.Equal(new[] { "stage_main/trigger_screen", "stage_main/trigger_stage" }, Staged("ar_plaza"));
            Step(KeyCode.I);
            Assert.Equal(new[] { "stage_small/trigger_dj" }, Staged("ar_plaza"));
            Step(KeyCode.I);
            Assert.Equal(new[] { "stage_small/trigger_vip" }, Staged("ar_plaza"));
            Step(KeyCode.I);
            Assert.Equal("ev_concert", area._currentEvent.Id);
            Assert.Equal(new[] { "stage_main/trigger_screen", "stage_main/trigger_stage" }, Staged("ar_plaza"));
            Step(KeyCode.U);
            Assert.Equal(new[] { "stage_small/trigger_vip" }, Staged("ar_plaza"));
        }

        /// <summary>
        /// Idle stage meshes show thumbnails; entering swaps in the opening track's images and
        /// clip, K and J move between tracks, the clip's end advances, and leaving restores
        /// thumbnails and empties the player groups.
        /// </summary>
        [Fact]
        public void J16_ZoneContent_ThumbnailsTracksClipEndAndLeave()
        {
            ToWorld(Concert);
            // Settle rather than a fixed wait because thumbnail images load off the main loop.
            Settle(() => Mat(Stage + "mesh_clip") == "thumbnails_vd_clip", "the idle thumbnails");
            Assert.Equal("thumbnails_im_poster", Mat(Stage + "mesh_poster"));
            Assert.Equal("thumbnails_vd_visual", Mat(Stage + "mesh_visual"));

            Enter(StageTrigger);
            Settle(() => Mat(Stage + "mesh_poster") == "images_im_poster" && Mat(Stage + "mesh_clip") == "videoClips_vd_clip", "the opening track");
            Assert.Equal("https://cdn.evdavo.example/videos/visual_loop.mp4", Media("Visuals", "vd_visual").Url);
            Assert.True(Active(Stage + "extras_lights"));
            Vector3 toPlayer = Player.transform.position - Find(Stage + "mesh_visual").transform.position;
            // Height is zeroed so only the horizontal heading of the aimed visual is compared;
            // above 0.99 means within about 8 degrees.
            toPlayer.y = 0;
            Assert.True(Vector3.Dot(Find(Stage + "mesh_visual").transform.forward, toPlayer.normalized) > 0.99f, "the aimed visual turns to the player");

            // K moves to the hologram track: the green-screen player starts and the clip's player
            // is removed; J brings the clip back.
            Step(KeyCode.K);
            Assert.NotNull(Media("GreenScreen", "vd_green"));
            Assert.Null(Media("VideoClips", "vd_clip"));
            Step(KeyCode.J);
            Assert.Null(Media("GreenScreen", "vd_green"));
            Settle(() => Media("VideoClips", "vd_clip")?.State == "playing", "the clip again");

            // ReachEnd stands in for the clip finishing; afterwards the hologram track is running
            // and mesh_clip is hidden, so a clip's end moves the zone on.
            Media("VideoClips", "vd_clip").ReachEnd();
            Wait(0.5f);
            Assert.NotNull(Media("GreenScreen", "vd_green"));
            Assert.False(Active(Stage + "mesh_clip"));

            Leave(StageTrigger);
            Settle(() => Mat(Stage + "mesh_visual") == "thumbnails_vd_visual" && Mat(Stage + "mesh_hologram") == "thumbnails_im_hologram", "the thumbnails again");
            // Leaving removes every player under Visuals and GreenScreen, not just the current
            // track's.
            Assert.Empty(Find("ContentManager/Visuals").transform.Cast<Transform>());
            Assert.Empty(Find("ContentManager/GreenScreen").transform.Cast<Transform>());

            Enter(StageTrigger); // again, on the hologram track: the whole track plays, its shared visual too
            Settle(() => Mat(Stage + "mesh_visual") == "visuals_vd_visual" && Media("GreenScreen", "vd_green") != null, "the whole track on re-entering");
        }

        [Fact]
        public void J17_PlayerControls_FullScreenCloseScreenPauseMuteEscape()
        {
            ToWorld(Concert);
            var fps = Player.GetComponent<FirstPersonAIO>();
            // With nothing playing, F leaves the screen hidden and movement on.
            Key(KeyCode.F);
            Assert.False(Find("Player(Clone)/Screen Group").activeSelf); // nothing to show yet
            Assert.True(fps.playerCanMove);

            Enter(StageTrigger);
            Settle(() => Media("VideoClips", "vd_clip")?.State == "playing", "the clip");
            var clip = Media("VideoClips", "vd_clip");
            // Once a clip plays, F shows the full screen, locks movement and feeds the screen the
            // same MediaPlayer instance the zone uses.
            Key(KeyCode.F);
            Assert.True(Active("Player(Clone)/Screen Group/Screen"));
            Assert.False(fps.playerCanMove);
            Assert.Same(clip, Get<DisplayUGUI>("Player(Clone)/Screen Group/Screen").CurrentMediaPlayer);
            Click(Scenes.Paths.CloseScreen);
            HeadlessHost.Frame();
            Assert.False(Find("Player(Clone)/Screen Group").activeSelf);
            Assert.True(fps.playerCanMove);

            // P toggles pause; M toggles mute, which also drives AudioListener.volume between 0
            // and 1.
            Key(KeyCode.P);
            Assert.Equal("paused", clip.State);
            Key(KeyCode.P);
            Key(KeyCode.M);
            Assert.Equal("playing, muted", clip.State);
            Assert.Equal(0f, AudioListener.volume);
            Key(KeyCode.M);
            Assert.Equal("playing", clip.State);
            Assert.Equal(1f, AudioListener.volume);

            Key(KeyCode.M); // left muted: the menu gets its sound back
            Key(KeyCode.Escape);
            // The Menu counts as reached only once the Areas root is gone too, so the World is
            // fully unloaded before the volume check.
            Until(() => ActiveScene == "Menu" && Scenes.Find(Scenes.Paths.Areas) == null, "the Menu");
            Assert.Equal(1f, AudioListener.volume);
        }

        [Fact]
        public void J17_PlayerControls_TouchButtonsOnAndroid()
        {
            // On Android the touch interface replaces keys; full screen hides its canvas and shows
            // the close button in its place.
            ToMenu(android: true);
            Load(Concert);
            Assert.True(Find("Player(Clone)/Touch Interface").activeSelf);
            Enter(StageTrigger);
            Settle(() => Media("VideoClips", "vd_clip")?.State == "playing", "the clip");
            Tap("FullScreen");
            Assert.True(Active("Player(Clone)/Screen Group/Screen"));
            Assert.True(Active(Scenes.Paths.CloseScreen));
            Assert.False(Find("Player(Clone)/Touch Interface/Canvas").activeSelf);
            Tap("Mute");
            Assert.Equal("playing, muted", Media("VideoClips", "vd_clip").State);
            Tap("Menu");
            Until(() => ActiveScene == "Menu" && Scenes.Find(Scenes.Paths.Areas) == null, "the Menu");
        }

        [Fact]
        public void J18_AreaEnterLeave_VisitDependenciesSpawnAndDespawn()
        {
            ToWorld(Concert);
            Enter("Areas/ar_plaza");
            // Entering an area's trigger counts a visit on the signed-in user, taking the seeded 3
            // to 4.
            Assert.Equal(4, VMCurrentUser.Instance.vmUser.VisitedAreas["ar_plaza"]); // 3 in the seed
            Assert.True(Ar("ar_hall").ShouldBeSpawned() && Ar("ar_garden").ShouldBeSpawned());
            // Entering the hall spawns its own dependency, the garden, which was not spawned for
            // the plaza alone.
            Enter("Areas/ar_hall");
            Settle(() => Active("Areas/ar_garden"), "the garden spawned");
            Leave("Areas/ar_hall");
            Leave("Areas/ar_plaza");
            // After leaving both areas, waits 4.5 s before checking that every area and every
            // spawned id is gone.
            Wait(4.5f);
            Assert.Empty(Find(Scenes.Paths.Areas).transform.Cast<Transform>());
            Assert.Empty(WorldGenerator.Instance.spawnedIds);
        }

        [Fact]
        public void J19_Teleporter_ReloadsWorldOnTargetEventAndFestival()
        {
            ToWorld(Concert);
            Enter(StageTrigger);
            // From the opening track, J wraps backwards to the portal track, whose teleporter
            // reloads World on the target event and festival, here ev_short and fs_cinema on the
            // beach.
            Key(KeyCode.J); // wraps from the opening to the portal track
            Until(() => Scenes.Find("Areas/ar_beach") != null && Player != null, "the World on the beach");
            Assert.Equal("ev_short", Data._selectedEvent.Id);
            Assert.Equal("fs_cinema", Data._selectedFestival.Id);
            Assert.Null(Scenes.Find("Areas/ar_plaza"));
            Assert.Equal(new[] { "stage_beach/trigger_cinema" }, Staged("ar_beach"));
        }

        [Fact]
        public void J20_StreamLink_FromVideoHostElseVideoUrl()
        {
            // The dj event has a live clip whose link comes from the video host and a replay clip
            // that falls back to its stored video URL.
            ToWorld(d => { d._selectedFestival = Fs("fs_music"); d._selectedEvent = Ev("ev_dj"); });
            Enter(Scenes.Paths.Trigger("ar_plaza", "stage_small", "trigger_dj"));
            Settle(() => Media("VideoClips", "vd_live") != null && Media("VideoClips", "vd_replay") != null, "the stream players");
            Assert.Equal("https://live.vimeo.example/700000001/playlist.m3u8", Media("VideoClips", "vd_live").Url);
            Assert.Equal("https://cdn.evdavo.example/videos/replay_fallback.mp4", Media("VideoClips", "vd_replay").Url);
        }

        /// <summary>
        /// Builds a bare hierarchy without the World: Init collects only the children of the child
        /// named by Setup's group, so stray is ignored, and a missing Videos child gives no items.
        /// </summary>
        [Fact]
        public void J24_ContentInit_CollectsChildrenOfNamedChild()
        {
            HeadlessHost.Reset();
            var stage = new GameObject("Stage");
            var images = new GameObject("Images");
            images.transform.SetParent(stage.transform);
            foreach (var n in new[] { "poster", "screen" }) new GameObject(n).transform.SetParent(images.transform);
            new GameObject("stray").transform.SetParent(stage.transform);

            var image = ScriptableObject.CreateInstance<ContentImage>();
            image.Setup(stage, "Images", "im_poster");
            image.Init();
            Assert.Equal(new[] { "poster", "screen" }, image.items.Select(t => t.name));

            var video = ScriptableObject.CreateInstance<ContentVideo>();
            video.Setup(stage, "Videos", "vd_clip");
            video.Init();
            Assert.Empty(video.items);
        }
        #endregion

        #region Rules
        /// <summary>
        /// Priority when several selections are set: area, then event, then festival, then complex.
        /// Garden plus concert gives ar_garden; ev_short plus fs_music gives the short's beach;
        /// fs_cinema plus cx_centre gives the festival's beach; cx_centre alone gives ar_plaza.
        /// </summary>
        [Fact]
        public void WorldGenerator_AreaBeforeEventBeforeFestivalBeforeComplex_NoneToMenu()
        {
            ToMenu();
            SignIn("ana@evdavo.example", "ana-pass-1");
            Load(d => { d._selectedArea = Ar("ar_garden"); d._selectedEvent = Ev("ev_concert"); });
            Assert.Equal("ar_garden", WorldGenerator.Instance.spawnedIds[0]);
            Load(d => { d._selectedEvent = Ev("ev_short"); d._selectedFestival = Fs("fs_music"); });
            Assert.Equal("ar_beach", WorldGenerator.Instance.spawnedIds[0]);
            Load(d => { d._selectedFestival = Fs("fs_cinema"); d._selectedComplex = Cx("cx_centre"); });
            Assert.Equal("ar_beach", WorldGenerator.Instance.spawnedIds[0]);
            Load(d => d._selectedComplex = Cx("cx_centre"));
            Assert.Equal("ar_plaza", WorldGenerator.Instance.spawnedIds[0]);
            // cx_staff resolves to no area, and a festival whose main event is missing from the
            // records sends the game back to the Menu as well.
            Load(d => d._selectedComplex = Cx("cx_staff"), waitPlayer: false);
            Until(() => ActiveScene == "Menu", "back to the Menu");
            Fs("fs_cinema").MainEventId = "ev_gone"; // a main event missing from the records
            Load(d => d._selectedFestival = Fs("fs_cinema"), waitPlayer: false);
            Until(() => ActiveScene == "Menu", "back to the Menu");
        }

        [Fact]
        public void AreaController_CurrentEvent_SelectedEventFestivalMainEventOrEventWithoutFestival()
        {
            // The seed edit makes ev_vip the festival's main event; selecting only the festival
            // stages vip rather than the first event.
            ToWorld(d => d._selectedFestival = Fs("fs_music"), edit: j => j["festivals"]["fs_music"]["mainEvent_id"] = "ev_vip");
            Assert.Equal(new[] { "stage_small/trigger_vip" }, Staged("ar_plaza")); // the festival's main event, not the first

            Load(d => { d._selectedFestival = Fs("fs_music"); d._selectedEvent = Ev("ev_dj"); });
            Assert.Equal(new[] { "stage_small/trigger_dj" }, Staged("ar_plaza"));
            Step(KeyCode.I);
            Assert.Equal(new[] { "stage_small/trigger_vip" }, Staged("ar_plaza")); // stepping goes on from the selected event

            // An event without a festival is resolved on its own: ev_free stages the jam trigger
            // in ar_garden.
            Load(d => d._selectedEvent = Ev("ev_free"));
            Assert.Equal(new[] { "stage_beach/trigger_jam" }, Staged("ar_garden"));

            // With no main festival left, a complex-only selection finds no current event, so
            // nothing is staged.
            Data.festivals.Records.ForEach(f => f.MainFestival = false); // no main festival to fall back on
            Load(d => d._selectedComplex = Cx("cx_centre"));
            Assert.Empty(Staged("ar_plaza"));
        }

        /// <summary>
        /// Tracks play in sort order, not list order: despite the edited list, entering starts on
        /// the opening track. Between tracks, content named by both is kept, new content is
        /// started, the rest is stopped.
        /// </summary>
        [Fact]
        public void ZoneController_SortOrderWrapAndActionsKeptStartedStopped()
        {
            ToWorld(Concert, edit: j =>
            {
                j["zones"]["zn_stage"]["tracks_ids"] = new JArray("tk_portal", "tk_hologram", "tk_opening");
                j["tracks"]["tk_portal"]["actions_ids"] = new JArray(); // no teleporter, to wrap in place
            });
            Enter(StageTrigger);
            Settle(() => Media("VideoClips", "vd_clip") != null && Media("Visuals", "vd_visual") != null, "the first track by sort");
            var visual = Media("Visuals", "vd_visual");

            Step(KeyCode.K); // opening → hologram: visual and lights kept, hologram started, poster and clip stopped
            Assert.Same(visual, Media("Visuals", "vd_visual"));
            // Kept content is not restarted, so the visual's play count stays at 1.
            Assert.Equal(1, VMCurrentUser.Instance.vmUser.VideosPlayed["vd_visual"]); // kept, not played again
            Assert.NotNull(Media("GreenScreen", "vd_green"));
            Assert.True(Active(Stage + "extras_lights"));
            Assert.Null(Media("VideoClips", "vd_clip"));
            Assert.False(Active(Stage + "mesh_poster"));

            Step(KeyCode.K); // hologram → portal: poster back, lights kept, visual and hologram stopped
            Assert.True(Active(Stage + "mesh_poster"));
            Assert.True(Active(Stage + "extras_lights"));
            Assert.Null(Media("Visuals", "vd_visual"));
            Assert.Null(Media("GreenScreen", "vd_green"));

            Step(KeyCode.K); // wraps to the opening
            Assert.NotNull(Media("VideoClips", "vd_clip"));
            Step(KeyCode.J); // wraps back to the portal
            Assert.Null(Media("VideoClips", "vd_clip"));
            Assert.True(Active(Stage + "mesh_poster"));
        }

        /// <summary>
        /// An action naming a video and an image plays only the video, and one naming an image and
        /// an event shows the image without switching the current event.
        /// </summary>
        [Fact]
        public void ActionsController_VideoBeforeImageBeforeEvent()
        {
            ToWorld(Concert, edit: j => j["actions"]["ac_poster"]["event_id"] = "ev_short");
            Enter(StageTrigger);
            Settle(() => Mat(Stage + "mesh_poster") == "images_im_poster", "the image of an action that also names an event");
            Step(KeyCode.K); // ac_hologram names a video and an image
            Assert.NotNull(Media("GreenScreen", "vd_green"));
            Assert.Null(Scenes.Find("ContentManager/Images/im_hologram"));
            Leave(StageTrigger);
            Settle(() => Mat(Stage + "mesh_hologram") == "thumbnails_im_hologram", "the hologram's thumbnail");
            // The event named by ac_poster was not applied: the plaza is still on the concert
            // after leaving.
            Assert.Equal("ev_concert", Get<AreaController>("Areas/ar_plaza")._currentEvent.Id);
        }

        [Fact]
        public void PlaceAreas_EachDependencyDoorOnItsNeighboursDoor()
        {
            // Selecting the hall puts it at the origin and moves each neighbour so its door meets
            // the hall's matching door.
            ToWorld(d => d._selectedArea = Ar("ar_hall"));
            Assert.Equal(Vector3.zero, Find("Areas/ar_hall").transform.position);
            AssertDoorsMeet("ar_hall", "hall_to_plaza", "ar_plaza", "plaza_to_hall");
            AssertDoorsMeet("ar_hall", "hall_to_garden", "ar_garden", "garden_to_hall");
            Assert.True(Find("Areas/ar_plaza").activeSelf && Find("Areas/ar_garden").activeSelf);

            Ar("ar_plaza").MainPrefab = "missing"; // the first dependency has no prefab: the next is still placed
            Load(d => d._selectedArea = Ar("ar_hall"));
            AssertDoorsMeet("ar_hall", "hall_to_garden", "ar_garden", "garden_to_hall");
            Assert.True(Find("Areas/ar_garden").activeSelf);
        }

        /// <summary>
        /// dependedBy counts occupied areas that need each area; after entering the garden and
        /// leaving the hall it reads 0, 0, 1, and only the garden remains.
        /// </summary>
        [Fact]
        public void AreaDependencies_CountedPerEnterAndLeave_DespawnOnlyUnneeded()
        {
            // The garden leads nowhere further: once the player is only there, plaza and hall are not needed.
            ToWorld(Concert, edit: j => j["areas"]["ar_garden"]["dependencies"] = new JArray());
            Enter("Areas/ar_plaza");
            Enter("Areas/ar_hall");
            Settle(() => Active("Areas/ar_garden"), "the garden spawned");
            Leave("Areas/ar_plaza");
            Wait(4.5f);
            // After leaving the plaza all three stay spawned, since the still-occupied hall
            // depends on the plaza and the garden.
            Assert.Equal(new[] { "ar_plaza", "ar_hall", "ar_garden" }, WorldGenerator.Instance.spawnedIds);
            Enter("Areas/ar_garden");
            Leave("Areas/ar_hall");
            Assert.Equal(new[] { 0, 0, 1 }, new[] { "ar_plaza", "ar_hall", "ar_garden" }.Select(id => Ar(id).dependedBy));
            Wait(4.5f);
            Assert.Equal(new[] { "ar_garden" }, WorldGenerator.Instance.spawnedIds);
            Assert.Equal(new[] { "ar_garden" }, Find(Scenes.Paths.Areas).transform.Cast<Transform>().Select(t => t.name));
        }

        [Fact]
        public void GetStreamLink_NetworkError_FallsBackToVideoUrl()
        {
            // Binding to port 0 gets a free loopback port; stopping the listener leaves a port
            // where connections are refused.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            string map = Environment.GetEnvironmentVariable("UNITY_URL_MAP");
            try
            {
                ToWorld(d => { d._selectedFestival = Fs("fs_music"); d._selectedEvent = Ev("ev_dj"); });
                // Set only after the World has loaded, so the redirect affects the stream lookup
                // on entering the dj trigger.
                Environment.SetEnvironmentVariable("UNITY_URL_MAP", "https://api.vimeo.com=http://127.0.0.1:" + closedPort);
                Enter(Scenes.Paths.Trigger("ar_plaza", "stage_small", "trigger_dj"));
                Settle(() => Media("VideoClips", "vd_live") != null, "the stream player");
                Assert.Equal("https://cdn.evdavo.example/videos/live_fallback.mp4", Media("VideoClips", "vd_live").Url);
            }
            finally { Environment.SetEnvironmentVariable("UNITY_URL_MAP", map); }
        }

        /// <summary>
        /// Pause and mute apply to tracked players, and players created later start paused and
        /// muted; the looping visual keeps its own muted, looping state.
        /// </summary>
        [Fact]
        public void ContentManager_MutePauseOnlyTrackedPlayers_LaterPlayersFollow()
        {
            ToWorld(Concert);
            Enter(StageTrigger);
            Settle(() => Media("VideoClips", "vd_clip")?.State == "playing" && Media("Visuals", "vd_visual")?.State == "playing, muted, looping", "the clip and the visual");
            Key(KeyCode.P);
            Key(KeyCode.M);
            Assert.Equal("paused, muted", Media("VideoClips", "vd_clip").State);
            Step(KeyCode.K);
            Assert.Equal("paused, muted", Media("GreenScreen", "vd_green").State); // created while paused and muted
            Key(KeyCode.M);
            Key(KeyCode.P);
            Assert.Equal("playing", Media("GreenScreen", "vd_green").State);
            Assert.Equal("playing, muted, looping", Media("Visuals", "vd_visual").State); // the visual never follows
        }

        /// <summary>
        /// The visuals-and-holograms counter is checked after a clip is stopped twice, once by
        /// leaving and once by the event change, to see it held at 0, then at 2 for the dj's two
        /// clips.
        /// </summary>
        [Fact]
        public void ContentManager_VisualsAndHologramsNeverBelowZero()
        {
            ToWorld(Concert);
            Enter(StageTrigger);
            Settle(() => Media("VideoClips", "vd_clip") != null, "the clip");
            Leave(StageTrigger);
            Step(KeyCode.I); // the concert's zones are torn down: their clip is stopped once more
            Assert.Equal(0, ContentManager.Instance.visualsAndHolograms);
            Enter(Scenes.Paths.Trigger("ar_plaza", "stage_small", "trigger_dj"));
            Settle(() => Media("VideoClips", "vd_live") != null && Media("VideoClips", "vd_replay") != null, "the two clips");
            Assert.Equal(2, ContentManager.Instance.visualsAndHolograms);
        }
        #endregion
    }
}
