/*
 * Keeps the signed-in player's profile, stored in the Firestore document users/{uid}, in memory;
 * counts what the player visits, plays and sees; and writes the changes back on a timer.
 * VMCurrentUser is a singleton that persists across scenes and listens to AuthController: on login
 * it reads the document (creating it first if missing), converts it to a VMUser and raises
 * OnUserSetup. Every 15 seconds it calls VMUser.UpdateUser and raises OnUserUpdate. VMUser keeps
 * one dirty flag for each count map and one for language; the local methods bump a count and set a
 * flag, and UpdateUser writes only the flagged fields plus the play time. Logout drops the
 * profile, so flushes do nothing until a later login loads it again.
 */
using System.Collections.Generic;
using UnityEngine;
using Firebase.Firestore;
using Firebase.Auth;
using Firebase.Extensions;
using EvdaVo.Auth;
using System;

namespace EvdaVo {
    public class VMCurrentUser : MonoBehaviour {
        /// <summary>
        /// Set on login and cleared on logout; its UserId is the document id that GetUser and
        /// CreateUser use.
        /// </summary>
        private FirebaseUser _firebaseUser;
        private FirebaseFirestore _db;
        /// <summary>
        /// Null until GetUser's read converts a document, and null again after Logout; the timer
        /// and ChangeLanguage skip while it is null.
        /// </summary>
        public VMUser vmUser;

        /// <summary>
        /// Raised on the main thread after each successful conversion, including the read that
        /// follows a newly created document.
        /// </summary>
        public static Action OnUserSetup;
        /// <summary>
        /// Raised after each timer flush, but only while a profile is loaded.
        /// </summary>
        public static Action OnUserUpdate;

        #region Singleton
        private static VMCurrentUser _instance;
        public static VMCurrentUser Instance {
            get { return _instance; }
        }

        private void Awake() {
            // Keeps the object across scene loads, so the loaded profile and the repeating flush
            // outlive the scene that created it.
            DontDestroyOnLoad(this.gameObject);

            // The first instance becomes the singleton; a later copy, from its scene loaded again,
            // is destroyed so only one profile and timer run.
            if (_instance == null) {
                _instance = this;
            }
            else {
                Destroy(gameObject);
            }
        }

        void Start() {
            AuthController.OnLoginSucceeded += LoginSucceeded;
            AuthController.OnLogout += Logout;
        }

        //Every 15 seconds
        void UpdateUser() {
            // The timer keeps firing after logout; this check turns those calls into no-ops until
            // a new profile is loaded.
            if (vmUser != null) {
                vmUser.UpdateUser();
                OnUserUpdate?.Invoke();
            }
        }

        void OnDestroy() {
            AuthController.OnLoginSucceeded -= LoginSucceeded;
            AuthController.OnLogout -= Logout;
        }
        #endregion

        //When the user logout, we are no longer interested by his data until a new login 
        void Logout() {
            // The repeating invoke is not cancelled here; LoginSucceeded cancels and restarts it
            // on the next login.
            vmUser = null;
            _firebaseUser = null;
        }

        void LoginSucceeded(FirebaseUser user) {
            Debug.Log($"LoginSucceeded From Current User: {user.Email}");

            // The repeating call of an earlier login is cancelled first, so there is one flush per
            // period whatever the number of logins in the session.
            CancelInvoke(nameof(UpdateUser));
            // The first flush comes 1 second after login, then every 15 seconds; VMUser.UpdateUser
            // adds 15 to SecondsPlayed per call to match this period.
            InvokeRepeating(nameof(UpdateUser), 1, 15);
            // _db and _firebaseUser must both be assigned before GetUser, which reads both.
            _db = FirebaseFirestore.DefaultInstance;
            _firebaseUser = user;
            GetUser();
        }

        #region User Methods
        /// <summary>
        /// These forward tracking calls to the loaded profile; the counts stay local until the next
        /// timer flush writes them.
        /// </summary>
        public void VisitFestival(string festivalId) {
            vmUser.VisitFestival(festivalId);
        }

        public void VisitEvent(string eventId) {
            vmUser.VisitEvent(eventId);
        }

        public void VisitArea(string areaId) {
            vmUser.VisitArea(areaId);
        }

        public void VideoPlayed(string videoId) {
            vmUser.VideoPlayed(videoId);
        }

        public void ImageSeen(string imageId) {
            vmUser.ImageSeen(imageId);
        }

        public void ChangeLanguage(string val) {
            // A language change made with no loaded profile is dropped rather than queued.
            if (vmUser != null) {
                vmUser.ChangeLanguage(val);
            }
        }
        #endregion

        #region Database
        public void GetUser() {
            // Runs the continuation with ContinueWithOnMainThread, so the conversion and the
            // OnUserSetup subscribers run on Unity's main thread.
            _db.Collection("users").Document(_firebaseUser.UserId).GetSnapshotAsync()
                .ContinueWithOnMainThread(task => {
                    // A failed read is logged and the profile stays null.
                    if (task.IsFaulted || task.IsCanceled) {
                        Debug.LogError("Reading the profile failed: " + task.Exception);
                        return;
                    }
                    var document = task.Result;

                    // A first login takes one read, one write in CreateUser, then a second read
                    // through GetUser that finally builds the profile.
                    if (document.Exists == false) {
                        CreateUser();
                        return;
                    }
                    else {
                        Debug.Log("Let's convert the user");
                        // ConvertTo maps fields by their FirestoreProperty names, and the
                        // FirestoreDocumentId property receives the document reference that
                        // UpdateUser writes through.
                        vmUser = document.ConvertTo<VMUser>();
                        OnUserSetup?.Invoke();
                        return;
                    }
                });
        }

        /// <summary>
        /// Does nothing when no Firebase user is set, for example after a logout that happens
        /// before the read finishes.
        /// </summary>
        void CreateUser() {
            if (_firebaseUser != null) {
                DocumentReference docRef = _db.Collection("users").Document(_firebaseUser.UserId);
                // Keys match VMUser's Firestore names, and language defaults to "es". role and the
                // count maps are left out, so after conversion they are null, IsAdmin returns
                // false, and each map is created on first use.
                Dictionary<string, object> user = new Dictionary<string, object>
                {
                    { "id", _firebaseUser.UserId },
                    { "name", _firebaseUser.DisplayName },
                    { "language", "es" },
                    { "email", _firebaseUser.Email },
                    { "timestamp", FieldValue.ServerTimestamp },
                };

                docRef.SetAsync(user).ContinueWithOnMainThread(task => {
                    // Only a write that succeeded is read back, so a failed SetAsync does not start
                    // the create again.
                    if (!task.IsFaulted && !task.IsCanceled) {
                        GetUser();
                    }
                });
            }
        }
        #endregion
    }
    #region VMUser
    /// <summary>
    /// Lets Firestore's ConvertTo map document fields onto the attributed properties; the private
    /// flags are not mapped, so they start false on every load.
    /// </summary>
    [FirestoreData]
    public class VMUser {
        /// <summary>
        /// Variable used to detect change in user's data, then update
        /// </summary>
        private bool updatedFestivals;
        private bool updatedEvents;
        private bool updatedAreas;
        private bool updatedVideosPlayed;
        private bool updatedImagesSeen;
        private bool updatedLanguage;

        [FirestoreDocumentId]
        public DocumentReference Reference { get; set; }

        [FirestoreProperty("id")]
        public string Id { get; set; }

        [FirestoreProperty("name")]
        public string Name { get; set; }

        [FirestoreProperty("email")]
        public string Email { get; set; }

        [FirestoreProperty("language")]
        public string Language { get; set; }

        /// <summary>
        /// Only read by IsAdmin; nothing here writes it.
        /// </summary>
        [FirestoreProperty("role")]
        public string Role { get; set; }

        //Patterns: [festivalId] = visits
        [FirestoreProperty("visited_festivals")]
        public Dictionary<string, int> VisitedFestivals { get; set; }

        //Patterns: [eventId] = visits
        [FirestoreProperty("visited_events")]
        public Dictionary<string, int> VisitedEvents { get; set; }

        //Patterns: [areaId] = visits
        [FirestoreProperty("visited_areas")]
        public Dictionary<string, int> VisitedAreas { get; set; }

        //Patterns: [videoId] = views
        [FirestoreProperty("videos_played")]
        public Dictionary<string, int> VideosPlayed { get; set; }

        //Patterns: [imageId] = views
        [FirestoreProperty("images_seen")]
        public Dictionary<string, int> ImagesSeen { get; set; }

        /// <summary>
        /// Grows by 15 on every UpdateUser call and is written each time, whether or not any flag
        /// is set.
        /// </summary>
        [FirestoreProperty("seconds_played")]
        public int SecondsPlayed { get; set; }

        [FirestoreProperty("timestamp")]
        public Timestamp TimeStamp { get; set; }

        /// <summary>
        /// Case-sensitive exact match: "admin" returns true, "Admin", null or "" return false.
        /// </summary>
        public bool IsAdmin() {
            if (string.IsNullOrEmpty(Role)) {
                return false;
            }

            if (Role == "admin") {
                return true;
            }

            return false;
        }

        //This method should be called every N seconds in VMCurrentUser , and will upload the user data if there's any change
        public bool UpdateUser() {

            bool processed = false;

            // Each flagged field is written alone with UpdateAsync on its own field path, leaving
            // the rest of the document untouched. The whole local map replaces the stored one, so
            // a local {a:3,b:1} becomes the stored visited_festivals.
            if (updatedFestivals) {
                Reference.UpdateAsync("visited_festivals", VisitedFestivals).ContinueWithOnMainThread(task => {
                    updatedFestivals = false;
                    processed = true;
                });
            }

            if (updatedEvents) {
                Reference.UpdateAsync("visited_events", VisitedEvents).ContinueWithOnMainThread(task => {
                    updatedEvents = false;
                    processed = true;
                });
            }

            if (updatedAreas) {
                Reference.UpdateAsync("visited_areas", VisitedAreas).ContinueWithOnMainThread(task => {
                    updatedAreas = false;
                    processed = true;
                });
            }

            if (updatedVideosPlayed) {
                Reference.UpdateAsync("videos_played", VideosPlayed).ContinueWithOnMainThread(task => {
                    updatedVideosPlayed = false;
                    processed = true;
                });
            }

            if (updatedImagesSeen) {
                Reference.UpdateAsync("images_seen", ImagesSeen).ContinueWithOnMainThread(task => {
                    updatedImagesSeen = false;
                    processed = true;
                });
            }

            if (updatedLanguage) {
                Reference.UpdateAsync("language", Language).ContinueWithOnMainThread(task => {
                    updatedLanguage = false;
                    processed = true;
                });
            }

            // Play time is sent on every call; for example, after four flushes from a loaded value
            // of 100, the stored value is 160.
            SecondsPlayed += 15;
            Reference.UpdateAsync("seconds_played", SecondsPlayed);


            return processed;
        }

        /// <summary>
        /// Only marks language dirty; the write happens on the next UpdateUser.
        /// </summary>
        public void ChangeLanguage(string val) {
            Language = val;
            updatedLanguage = true;
        }

        #region Local Methods 

        /// <summary>
        /// The map is created on first use because a profile loaded without this field converts to
        /// null. A first sighting stores 1 and later ones add 1, so three calls with "x" give
        /// {x:3}.
        /// </summary>
        public void ImageSeen(string imageId) {
            if (ImagesSeen == null) {
                ImagesSeen = new Dictionary<string, int>();
            }

            if (!ImagesSeen.ContainsKey(imageId)) {
                ImagesSeen[imageId] = 1;
            }
            else {
                ImagesSeen[imageId] += 1;
            }

            updatedImagesSeen = true;
        }

        /// <summary>
        /// Same pattern as ImageSeen for the videos_played map, followed by its dirty flag.
        /// </summary>
        public void VideoPlayed(string videoId) {
            if (VideosPlayed == null) {
                VideosPlayed = new Dictionary<string, int>();
            }

            if (!VideosPlayed.ContainsKey(videoId)) {
                VideosPlayed[videoId] = 1;
            }
            else {
                VideosPlayed[videoId] += 1;
            }

            updatedVideosPlayed = true;
        }

        /// <summary>
        /// Same pattern for visited_festivals; WorldGenerator.Setup calls it when a festival is
        /// selected.
        /// </summary>
        public void VisitFestival(string festivalId) {
            if (VisitedFestivals == null) {
                VisitedFestivals = new Dictionary<string, int>();
            }

            if (!VisitedFestivals.ContainsKey(festivalId)) {
                VisitedFestivals[festivalId] = 1;
            }
            else {
                VisitedFestivals[festivalId] += 1;
            }

            updatedFestivals = true;
        }

        /// <summary>
        /// Same pattern for visited_events; WorldGenerator.Setup calls it when an event is
        /// selected.
        /// </summary>
        public void VisitEvent(string eventId) {
            if (VisitedEvents == null) {
                VisitedEvents = new Dictionary<string, int>();
            }

            if (!VisitedEvents.ContainsKey(eventId)) {
                VisitedEvents[eventId] = 1;
            }
            else {
                VisitedEvents[eventId] += 1;
            }

            updatedEvents = true;
        }

        /// <summary>
        /// Same pattern for visited_areas; it is flushed on the next timer tick like the others.
        /// </summary>
        public void VisitArea(string areaId) {
            if (VisitedAreas == null) {
                VisitedAreas = new Dictionary<string, int>();
            }

            if (!VisitedAreas.ContainsKey(areaId)) {
                VisitedAreas[areaId] = 1;
            }
            else {
                VisitedAreas[areaId] += 1;
            }

            updatedAreas = true;
        }
        #endregion
    }
    #endregion
}
