/*
 * Keeps a singleton component that holds the FirebaseApp and FirebaseAuth and stores an ID token
 * for API use. Awake on the first instance keeps the object across scenes and awaits the
 * dependency check. When Firebase is available it caches the default app and raises
 * OnFirebaseInitialized. Instance, App and Auth each fill their field on first read: a missing
 * manager is created on a hidden GameObject, and a missing app is fetched synchronously, which
 * throws when dependencies are unavailable. SetToken saves a token to PlayerPrefs and raises
 * OnTokenReady.
 */
using UnityEngine;
using Firebase;
using System;
using Firebase.Auth;
using System.Threading.Tasks;
using Firebase.Extensions;
using Debug = UnityEngine.Debug;
using EvdaVo.Database;

namespace EvdaVo.Auth
{
    public class FirebaseManager : MonoBehaviour
    {
        private static FirebaseManager _instance;
        private FirebaseAuth _auth;
        
        
        public static FirebaseManager Instance
        {
            get
            {
                if (_instance == null)
                {
                    // AddComponent inside the lazy creation runs Awake at once. _instance is still
                    // null there, so Awake assigns it before this line writes the same component.
                    _instance = LazyInitFirebaseManager();
                }

                return _instance;
            }
        }
        
        public FirebaseAuth Auth
        {
            get
            {
                if (_auth == null)
                {
                    // Reading Auth before Awake has cached _app goes through App and so through
                    // GetAppSynchronous.
                    _auth = FirebaseAuth.GetAuth(App);
                }
                return _auth;
            }
        }

        private FirebaseApp _app;
        public FirebaseApp App
        {
            get
            {
                if (_app == null)
                {
                    _app = GetAppSynchronous();
                }
                return _app;
            }
        }

        public static event Action OnFirebaseInitialized;
        public static event Action OnTokenReady;

        [field: SerializeField] public string ApiToken { get; private set; }

        /// <summary>
        /// Unity does not wait for this async void method. Code after the await runs later on
        /// Unity's synchronization context, so App may be read before _app is set here, and the
        /// synchronous fallback then fills it.
        /// </summary>
        async void Awake()
        {
            
            
            if (_instance == null)
            {
               
                DontDestroyOnLoad(gameObject);
                _instance = this;

                var status = await FirebaseApp.CheckAndFixDependenciesAsync();

                if (status == DependencyStatus.Available)
                {
                    _app = FirebaseApp.DefaultInstance;
                    Debug.Log("Firebase is initialized");
                    OnFirebaseInitialized?.Invoke();
                }
                else
                {
                    Debug.LogError(String.Format("Failed to initialize Firebase with {0}", status));
                }
            }
            else
            {
                // A second instance only logs. It stays alive and is not made the singleton.
                Debug.LogError("An instance of FirebaseManager already exists!");
            }
        }
        void GetToken (FirebaseUser user)
        {
            // Captured from the calling thread so the continuation, and the events SetToken
            // raises, run on that thread's context, the main thread when called from Unity code.
            TaskScheduler scheduler = TaskScheduler.FromCurrentSynchronizationContext();
            user.TokenAsync(false).ContinueWith(task => {
            if (task.IsCanceled) {
                Debug.LogError("TokenAsync was canceled");
                return;
            }
            if (task.IsFaulted) {
                Debug.LogError("TokenAsync encountered an error: " + task.Exception);
                return;
            }  
            if (task.Exception != null) {
                Debug.LogError("TokenAsync2 encountered an error: " + task.Exception);
            }
            
            try
            {
                SetToken(task.Result);
            }
            catch (Exception ex)
            {
                 Debug.Log(ex);                
            }
           
            }, scheduler);
        }

        void SetToken(string token)
        {
            // A null or empty token is ignored, and the previous ApiToken and stored value stay in
            // place.
            if (string.IsNullOrEmpty(token))
            {
                return;
            }
            
            PlayerPrefs.SetString("ApiToken", token);
            Debug.Log("Api token updated");
            ApiToken = token;
            OnTokenReady?.Invoke();
        }

        private void OnDestroy()
        {
            _auth = null;
            _app = null;
            
            // Only the current singleton clears the static field, so destroying a rejected
            // duplicate leaves Instance intact.
            if (_instance == this)
            {
                _instance = null;
            }
        }

        private static FirebaseManager LazyInitFirebaseManager()
        {
            Debug.LogWarning(
                "Firebase Manager is being initialized Lazily. This is highly discouraged.");

            // Outside play mode nothing is created and null is returned, so Instance stays null
            // and the next read tries again.
            if (Application.isPlaying)
            {
                GameObject firebaseObj = new GameObject("FirebaseManager");
                // HideAndDontSave keeps the object out of the hierarchy and out of saved scenes.
                firebaseObj.hideFlags = HideFlags.HideAndDontSave;
                return firebaseObj.AddComponent<FirebaseManager>();
            }

            Debug.LogError("FirebaseManager requested before initialization");

            return null;
        }

        private FirebaseApp GetAppSynchronous()
        {
            Debug.LogWarning(
                "You are getting the FirebaseApp synchronously. You cannot resolve dependencies this way");
            if (FirebaseApp.CheckDependencies() != DependencyStatus.Available)
            {
                throw new Exception(
                    string.Format("Firebase not available with {0}",
                        FirebaseApp.CheckDependencies()
                    )
                );
            }

            return FirebaseApp.DefaultInstance;
        }
    }
} //Auth Namespace Close
