/*
 * Loads twelve Firestore collections into in-memory record lists and holds the app's shared
 * selection state. DownloadDatabase starts InitializeDatabase, which swaps in empty lists and
 * issues one whole-collection query per frame. Each query's continuation starts a processing
 * coroutine that converts one document per frame, sorts some tables by Sort, and calls
 * CheckDataReady. When that count reaches _tablesToLoad, isDataReady turns true and the static
 * OnDataReady event fires. Other scripts reach the lists and selections through the Instance
 * singleton set in Awake.
 */
using Firebase.Extensions;
using Firebase.Firestore;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using UnityEngine;
using EvdaVo.Models;

namespace EvdaVo.Database
{
    /*
     * Pulls all data records from Cloud Firestore
     * Triggers other scripts to be executed
     * Global variables defined regarding state (current complex, area, door, etc.)
     */

    public class DataController : MonoBehaviour
    {
        /// <summary>
        /// Must equal the number of queries issued in InitializeDatabase (twelve); with fewer
        /// CheckDataReady calls than this, OnDataReady never fires.
        /// </summary>
        private int _tablesToLoad = 12;
        /// <summary>
        /// Static, so listeners can subscribe before the instance exists. It is raised when the
        /// counter hits the target, so a subscriber added after that should check isDataReady
        /// instead.
        /// </summary>
        public static event System.Action OnDataReady;

        public bool isDataReady = false;

        private FirebaseFirestore _db;

        //Singletons
        private static DataController _instance;

        /// <summary>
        /// Never reset here: a second download would count past 12, the equality test in
        /// CheckDataReady would not match again, and OnDataReady would not be raised.
        /// </summary>
        private int _tablesLoaded = 0;

        private int count;

        /// <summary>
        /// The first DataController to wake becomes Instance; a later one leaves _instance
        /// unchanged and is not destroyed.
        /// </summary>
        private void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }

            isMobile = Application.isMobilePlatform;
        }

        // Establish main data lists
        public ComplexesList complexes = new ComplexesList();
        public AreasList areas = new AreasList();
        public DoorsList doors = new DoorsList();
        public FestivalsList festivals = new FestivalsList();
        public EventsList events = new EventsList();
        public ZonesList zones = new ZonesList();
        public TracksList tracks = new TracksList();
        public ActionsList actions = new ActionsList();
        public TranslationsList translations = new TranslationsList();
        public ImagesList images = new ImagesList();
        public VideosList videos = new VideosList();
        public RecommendationsList recommendations = new RecommendationsList();

        // Default values for selections
        public Models.Area selectedArea;
        /// <summary>
        /// These unprefixed selection fields are not read or cleared anywhere in this class;
        /// ResetSelections only clears the underscore-prefixed ones below.
        /// </summary>
        public Models.Complex selectedComplex;
        public Models.Festival selectedFestival;
        public Models.Place selectedPlace;
        public Models.Event selectedEvent;
        public Models.Festival _selectedFestival;
        public Models.Complex _selectedComplex;
        public Models.Event _selectedEvent;
        public Models.Area _selectedArea;
        public string _currentLanguage;
        /// <summary>
        /// Set in Awake from Application.isMobilePlatform, so it is valid once this object has
        /// woken.
        /// </summary>
        public bool isMobile;

        /// <summary>
        /// Null until some DataController's Awake has run.
        /// </summary>
        public static DataController Instance
        {
            get { return _instance; }
        }

        void OnDestroy()
        {
        }

        /// <summary>
        /// Clears the four underscore selections and resets every area's dependedBy and isPlaced;
        /// it walks areas.Records, so the area list must already exist.
        /// </summary>
        public void ResetSelections()
        {
            _selectedFestival = null;
            _selectedComplex = null;
            _selectedEvent = null;
            _selectedArea = null;

            foreach (Area a in areas.Records)
            {
                a.dependedBy = 0;
                a.isPlaced = false;
            }

        }

        //Starts the database download
        public void DownloadDatabase()
        {
            // Returns at once; loading continues over later frames, and completion is signalled
            // only through isDataReady and OnDataReady.
            StartCoroutine(InitializeDatabase());
        }

        //Is called once each table has finished loading
        public void CheckDataReady(string calledBy)
        {
            // calledBy plays no part in counting; every call, failed table or not, adds one.
            // Example: after eleven tables the count is 11, and the twelfth call makes it 12 and
            // fires OnDataReady.
            _tablesLoaded++;

            if (_tablesLoaded == _tablesToLoad)
            {
                isDataReady = true;
                OnDataReady?.Invoke();
                UnityEngine.Debug.Log("Data is ready");
            }
        }

        void OnApplicationQuit()
        {
            // Outside the editor the process is killed outright on quit; in the editor this is
            // skipped because the running process is the editor itself.
            if (!Application.isEditor)
            {
                Process.GetCurrentProcess().Kill();
            }
        }

        /// <summary>
        /// Yields between steps so list setup, query creation and each request land on separate
        /// frames.
        /// </summary>
        public IEnumerator InitializeDatabase()
        {
            _db = FirebaseFirestore.DefaultInstance;

            yield return null;

            // Fresh lists replace any earlier contents, so a repeated download starts from empty.
            // They must exist before the queries below, because the processing coroutines only Add
            // to them.
            complexes.Records = new List<Models.Complex>();
            areas.Records = new List<Models.Area>();
            doors.Records = new List<Models.Door>();
            festivals.Records = new List<Models.Festival>();
            events.Records = new List<Models.Event>();
            zones.Records = new List<Models.Zone>();
            tracks.Records = new List<Models.Track>();
            actions.Records = new List<Models.Action>();
            translations.Records = new List<Models.Translation>();
            images.Records = new List<Models.Image>();
            videos.Records = new List<Models.Video>();
            recommendations.Records = new List<Models.Recommendation>();

            yield return null;

            // Each is an unfiltered query over a whole collection; nothing is fetched until
            // GetSnapshotAsync is called.
            Query complexesQuery = _db.Collection("complexes");
            Query areasQuery = _db.Collection("areas");
            Query doorsQuery = _db.Collection("doors");
            Query festivalsQuery = _db.Collection("festivals");
            Query eventsQuery = _db.Collection("events");
            Query zonesQuery = _db.Collection("zones");
            Query tracksQuery = _db.Collection("tracks");
            Query actionsQuery = _db.Collection("actions");
            Query translationsQuery = _db.Collection("translations");
            Query imagesQuery = _db.Collection("images");
            Query videosQuery = _db.Collection("videos");
            Query recommendationsQuery = _db.Collection("recommendations");

            yield return null;

            yield return null;

            // Each continuation runs on the main thread, so it can start a coroutine and touch the
            // shared lists; a failed query goes to QueryFailed instead of its Process coroutine.
            complexesQuery.GetSnapshotAsync(Source.Default).ContinueWithOnMainThread(task => StartCoroutine(task.IsFaulted || task.IsCanceled ? QueryFailed(task, "complexes") : ProcessComplexes(task.Result)));
            // The yield between requests spreads issuing them over frames. Completion order does
            // not follow issue order, so tables can finish in any order and CheckDataReady only
            // counts them.
            yield return null;

            areasQuery.GetSnapshotAsync(Source.Default).ContinueWithOnMainThread(task => StartCoroutine(task.IsFaulted || task.IsCanceled ? QueryFailed(task, "areas") : ProcessAreas(task.Result)));
            yield return null;

            doorsQuery.GetSnapshotAsync(Source.Default).ContinueWithOnMainThread(task => StartCoroutine(task.IsFaulted || task.IsCanceled ? QueryFailed(task, "doors") : ProcessDoors(task.Result)));
            yield return null;

            festivalsQuery.GetSnapshotAsync(Source.Default).ContinueWithOnMainThread(task => StartCoroutine(task.IsFaulted || task.IsCanceled ? QueryFailed(task, "festivals") : ProcessFestivals(task.Result)));
            yield return null;

            eventsQuery.GetSnapshotAsync(Source.Default).ContinueWithOnMainThread(task => StartCoroutine(task.IsFaulted || task.IsCanceled ? QueryFailed(task, "events") : ProcessEvents(task.Result)));
            yield return null;

            zonesQuery.GetSnapshotAsync(Source.Default).ContinueWithOnMainThread(task => StartCoroutine(task.IsFaulted || task.IsCanceled ? QueryFailed(task, "zones") : ProcessZones(task.Result)));
            yield return null;

            tracksQuery.GetSnapshotAsync(Source.Default).ContinueWithOnMainThread(task => StartCoroutine(task.IsFaulted || task.IsCanceled ? QueryFailed(task, "tracks") : ProcessTracks(task.Result)));
            yield return null;

            actionsQuery.GetSnapshotAsync(Source.Default).ContinueWithOnMainThread(task => StartCoroutine(task.IsFaulted || task.IsCanceled ? QueryFailed(task, "actions") : ProcessActions(task.Result)));
            yield return null;

            translationsQuery.GetSnapshotAsync(Source.Default).ContinueWithOnMainThread(task => StartCoroutine(task.IsFaulted || task.IsCanceled ? QueryFailed(task, "translations") : ProcessTranslations(task.Result)));
            yield return null;

            imagesQuery.GetSnapshotAsync(Source.Default).ContinueWithOnMainThread(task => StartCoroutine(task.IsFaulted || task.IsCanceled ? QueryFailed(task, "images") : ProcessImages(task.Result)));
            yield return null;

            videosQuery.GetSnapshotAsync(Source.Default).ContinueWithOnMainThread(task => StartCoroutine(task.IsFaulted || task.IsCanceled ? QueryFailed(task, "videos") : ProcessVideos(task.Result)));
            yield return null;

            recommendationsQuery.GetSnapshotAsync(Source.Default).ContinueWithOnMainThread(task => StartCoroutine(task.IsFaulted || task.IsCanceled ? QueryFailed(task, "recommendations") : ProcessRecommendations(task.Result)));
            yield return null;
        }

        /// <summary>
        /// A failed query is logged and its table still counted, so OnDataReady is not held up.
        /// </summary>
        IEnumerator QueryFailed(System.Threading.Tasks.Task task, string table)
        {
            // The failed table keeps the empty list set in InitializeDatabase, so readers see no
            // records rather than null.
            UnityEngine.Debug.LogError("Loading " + table + " failed: " + task.Exception);
            CheckDataReady(table);
            yield break;
        }

        /// <summary>
        /// Converts one document per frame, so a collection of N documents needs at least N frames.
        /// A document that ConvertTo cannot map throws and ends this coroutine before
        /// CheckDataReady, which then holds up OnDataReady.
        /// </summary>
        public IEnumerator ProcessComplexes(QuerySnapshot snapshot)
        {

            foreach (DocumentSnapshot documentSnapshot in snapshot.Documents)
            {
                complexes.Records.Add(documentSnapshot.ConvertTo<Complex>());
                yield return null;
            }

            // OrderBy followed by ToList builds a new list, so any reference taken to Records
            // before this point still sees the unsorted list. OrderBy is stable: equal Sort values
            // keep their snapshot order.
            complexes.Records = complexes.Records.OrderBy(o => o.Sort).ToList();

            yield return null;
            CheckDataReady("complexes");
        }

        /// <summary>
        /// Areas are kept in snapshot order without sorting; the same holds for doors, zones,
        /// actions and translations.
        /// </summary>
        public IEnumerator ProcessAreas(QuerySnapshot snapshot)
        {

            foreach (DocumentSnapshot documentSnapshot in snapshot.Documents)
            {
                areas.Records.Add(documentSnapshot.ConvertTo<Area>());
                yield return null;
            }

            CheckDataReady("areas");
        }

        public IEnumerator ProcessDoors(QuerySnapshot snapshot)
        {
            foreach (DocumentSnapshot documentSnapshot in snapshot.Documents)
            {
                doors.Records.Add(documentSnapshot.ConvertTo<Models.Door>());
                yield return null;
            }

            CheckDataReady("doors");
        }

        public IEnumerator ProcessFestivals(QuerySnapshot snapshot)
        {

            foreach (DocumentSnapshot documentSnapshot in snapshot.Documents)
            {
                festivals.Records.Add(documentSnapshot.ConvertTo<Festival>());
                yield return null;
            }

            // Festivals are ordered ascending by Sort, e.g. Sort values 3, 1, 2 become 1, 2, 3.
            festivals.Records = festivals.Records.OrderBy(o => o.Sort).ToList();

            yield return null;
            CheckDataReady("festivals");
        }

        public IEnumerator ProcessEvents(QuerySnapshot snapshot)
        {

            foreach (DocumentSnapshot documentSnapshot in snapshot.Documents)
            {
                events.Records.Add(documentSnapshot.ConvertTo<Models.Event>());
                yield return null;
            }

            // Every sort happens before CheckDataReady, so by the time OnDataReady fires each list
            // is in its final order.
            events.Records = events.Records.OrderBy(o => o.Sort).ToList();

            yield return null;
            CheckDataReady("events");
        }

        public IEnumerator ProcessZones(QuerySnapshot snapshot)
        {

            foreach (DocumentSnapshot documentSnapshot in snapshot.Documents)
            {
                zones.Records.Add(documentSnapshot.ConvertTo<Models.Zone>());
                yield return null;
            }

            CheckDataReady("zones");
        }

        public IEnumerator ProcessTracks(QuerySnapshot snapshot)
        {

            foreach (DocumentSnapshot documentSnapshot in snapshot.Documents)
            {
                tracks.Records.Add(documentSnapshot.ConvertTo<Track>());
                yield return null;
            }

            tracks.Records = tracks.Records.OrderBy(o => o.Sort).ToList();

            yield return null;
            CheckDataReady("tracks");
        }

        public IEnumerator ProcessActions(QuerySnapshot snapshot)
        {

            foreach (DocumentSnapshot documentSnapshot in snapshot.Documents)
            {
                actions.Records.Add(documentSnapshot.ConvertTo<Models.Action>());
                yield return null;
            }

            CheckDataReady("actions");
        }

        public IEnumerator ProcessTranslations(QuerySnapshot snapshot)
        {

            foreach (DocumentSnapshot documentSnapshot in snapshot.Documents)
            {
                translations.Records.Add(documentSnapshot.ConvertTo<Translation>());
                yield return null;
            }

            CheckDataReady("translations");
        }

        public IEnumerator ProcessImages(QuerySnapshot snapshot)
        {

            foreach (DocumentSnapshot documentSnapshot in snapshot.Documents)
            {
                images.Records.Add(documentSnapshot.ConvertTo<Models.Image>());
                yield return null;
            }

            // Lookups by Id are unaffected by this order, but with duplicate Ids, List.Find
            // returns the record with the lowest Sort.
            images.Records = images.Records.OrderBy(o => o.Sort).ToList();

            yield return null;
            CheckDataReady("images");
        }

        public IEnumerator ProcessVideos(QuerySnapshot snapshot)
        {

            foreach (DocumentSnapshot documentSnapshot in snapshot.Documents)
            {
                videos.Records.Add(documentSnapshot.ConvertTo<Models.Video>());
                yield return null;
            }

            videos.Records = videos.Records.OrderBy(o => o.Sort).ToList();

            yield return null;
            CheckDataReady("videos");
        }

        public IEnumerator ProcessRecommendations(QuerySnapshot snapshot)
        {

            foreach (DocumentSnapshot documentSnapshot in snapshot.Documents)
            {
                recommendations.Records.Add(documentSnapshot.ConvertTo<Models.Recommendation>());
                yield return null;
            }

            recommendations.Records = recommendations.Records.OrderBy(o => o.Sort).ToList();

            yield return null;
            // Recommendations are the last table issued but not necessarily the last to finish;
            // whichever table's call brings the count to 12 raises OnDataReady.
            CheckDataReady("recommendations");
        }
    }
}
