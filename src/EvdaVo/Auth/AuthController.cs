/*
 * Wraps Firebase email and anonymous sign-in and reports the outcomes through static events, which
 * screens such as LogIn and Register subscribe to. RunFirebase must run first: it checks the
 * Firebase dependencies, and when they are available InitializeFirebase stores the default
 * FirebaseAuth, attaches the state and token handlers on non-mobile platforms and raises
 * OnFirebaseInitialized. The sign-in and register methods call that stored instance and pass
 * failures through LogTaskCompletion, which raises OnLoginError. AuthStateChanged compares the
 * current user with the user cached for the app name in userByAuth to tell a sign-in from a
 * sign-out. Unverified email accounts are sent a verification mail and signed out.
 */
using UnityEngine;
using Firebase.Auth;
using System;
using Firebase.Extensions;
using System.Threading.Tasks;
using System.Collections.Generic;
using Firebase;
using UnityEngine.SceneManagement;
using Firebase.Analytics;
using EvdaVo.Database;
using Firebase.Crashlytics;

namespace EvdaVo.Auth
{
    public class AuthController : MonoBehaviour
    {
         
        /// <summary>
        /// Set only by InitializeFirebase. Every sign-in and register method dereferences it, so
        /// they need RunFirebase to have completed with available dependencies. The two handlers
        /// act only on events whose sender is this same instance.
        /// </summary>
        protected FirebaseAuth auth;
        /// <summary>
        /// Last user seen for each FirebaseApp name. AuthStateChanged compares it with CurrentUser
        /// to detect a change, and stores null here after a sign-out.
        /// </summary>
        protected Dictionary<string, FirebaseUser> userByAuth =new Dictionary<string, FirebaseUser>();
        private DependencyStatus dependencyStatus = DependencyStatus.UnavailableOther;
        /// <summary>
        /// Set while a TokenAsync request from IdTokenChanged is pending, so further token changes
        /// start no second request; the continuation clears it.
        /// </summary>
        private bool fetchingToken =false ;
        /// <summary>
        /// Latest ID token from IdTokenChanged, written just before OnTokenReady is raised.
        /// </summary>
        public string apiToken;
        public bool isSignedIn = false; 
        /// <summary>
        /// Chooses the path in SigninWithEmailAsync: true signs in with
        /// SignInAndRetrieveDataWithCredentialAsync, whose metadata DisplaySignInResult logs; false
        /// uses plain credential sign-in.
        /// </summary>
        protected bool signInAndFetchProfile = true;
        
        //Eventos
        public static event Action OnFirebaseInitialized;
        public static event Action<FirebaseUser> OnLoginSucceeded;
        public static event Action OnTokenReady;
        public static event Action<string> OnLoginError;
        public static event Action OnRegisterSucceeded;
        public static event Action OnAccountNotVerified;
        public static event Action OnLogout;
        
        /// <summary>
        /// Set by the first Awake and never replaced; a later instance still calls
        /// DontDestroyOnLoad but does not become Instance.
        /// </summary>
        static AuthController _instance;
        /// <summary>
        /// Set when RunFirebase starts the check and cleared only when the check itself faults or
        /// is canceled. After an available or unavailable result, later RunFirebase calls return at
        /// once.
        /// </summary>
        private bool initializing = false;
        /// <summary>
        /// Set by RegisterWithEmailAsync so the state change from creating the account skips the
        /// verification mail in AuthStateChanged, because HandleRegisterWithUser sends one. It is
        /// cleared by that skip or by a failed registration.
        /// </summary>
        private bool isRegistering = false;

        public static AuthController Instance
        {
            get
            {
                return _instance;
            }
        }
        public void Awake()
        {
            DontDestroyOnLoad(gameObject);
            if (_instance == null)
            {
                _instance = this;
            }
        }
        
        /// <summary>
        /// The continuation runs on Unity's main thread through ContinueWithOnMainThread, so
        /// InitializeFirebase and the events it raises also run there.
        /// </summary>
        public void RunFirebase()
        {
            if (initializing)
                return;
            
            initializing = true;

             
                FirebaseApp.CheckAndFixDependenciesAsync().ContinueWithOnMainThread(task => {
                    // A failed check is logged and clears initializing, so a later call can run it
                    // again.
                    if (task.IsFaulted || task.IsCanceled)
                    {
                        initializing = false;
                        Debug.LogError("Could not check the Firebase dependencies: " + task.Exception);
                        return;
                    }
                    dependencyStatus = task.Result;
                    if (dependencyStatus == DependencyStatus.Available)
                    {
                        InitializeFirebase();
                        
                    }
                    else
                    {
                        Debug.LogError(String.Format(
                        "Could not resolve all Firebase dependencies: {0}", dependencyStatus));
                    }
                });
          
        }

        /// <summary>
        /// Detaches the handlers added in InitializeFirebase. The null check covers a component
        /// destroyed before initialization, and removing a handler that was never attached does
        /// nothing.
        /// </summary>
        public void OnDestroy()
        {
            if (auth != null)
            { 
                auth.StateChanged -= AuthStateChanged;
                auth.IdTokenChanged -= IdTokenChanged;
                auth = null;
            }
            
        }

        /// <summary>
        /// Signs out the default instance. When InitializeFirebase has attached AuthStateChanged,
        /// that handler sees the cached user go away and runs the return to Menu and OnLogout.
        /// </summary>
        public void Logout()
        {
            Debug.Log("Logging Out");
            FirebaseAuth.DefaultInstance.SignOut();
        }

        protected void InitializeFirebase()
        {
            Debug.Log("InitializeFirebase");
            
            auth = FirebaseAuth.DefaultInstance;

           

            // The handlers are attached only when Application.isMobilePlatform is false. On
            // mobile, AuthStateChanged and IdTokenChanged receive no Firebase callbacks, so
            // apiToken is not filled here.
            if (!Application.isMobilePlatform)
            {
                auth.StateChanged += AuthStateChanged;
                auth.IdTokenChanged += IdTokenChanged;
                AuthStateChanged(this, null);
            }
            
           
            
            Debug.Log("------------ OnFirebaseInitialized");
            // Raised on every platform once auth is set, whether or not the handlers were
            // attached.
            OnFirebaseInitialized?.Invoke();
            FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventAppOpen);
            Crashlytics.Log("Init");          
            
        }
       
        public void CheckUser()
        {
        if (FirebaseAuth.DefaultInstance.CurrentUser != null)
            {
            }
        }

        
        /// <summary>
        /// The test below compares the cached user with CurrentUser and reacts only when they
        /// differ. signedIn is then simply CurrentUser != null. Example: cache null and current A
        /// gives signedIn true, a sign-in. Cache A and current null gives false with a non-null
        /// cache, the sign-out case.
        /// </summary>
        private void AuthStateChanged(object sender, EventArgs eventArgs) {
            FirebaseAuth senderAuth = sender as FirebaseAuth;
            FirebaseUser user = null;
            
            if (senderAuth != null) userByAuth.TryGetValue(senderAuth.App.Name, out user);
            
            if (senderAuth == auth && senderAuth.CurrentUser != user) {
                bool signedIn = user != senderAuth.CurrentUser && senderAuth.CurrentUser != null;
                
                // A cached user with no current user means sign-out: OnLogout is raised, and away
                // from the Menu scene this also goes back to Menu.
                if(!signedIn && user != null)
                {
                    isSignedIn = false;
                    if(SceneManager.GetActiveScene().name != "Menu") 
                    {
                        SceneManager.LoadScene("Menu");
                    }
                    OnLogout?.Invoke();

                }; 

                // From here, user holds the new current user, which is null after a sign-out.
                user = senderAuth.CurrentUser;

                // The DataController mobile flag chooses between two paths. On mobile every new
                // user is cached and reported as signed in, with no check of email verification;
                // otherwise email accounts must be verified first.
                if (DataController.Instance.isMobile)
                {
                    userByAuth [senderAuth.App.Name]= user ;
                    
                    if(signedIn){
                    Debug.Log("AuthStateChanged Signed in " + user.UserId);
                    OnLoginSucceeded?.Invoke(user);
                    isSignedIn = true;
                   FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLogin);
                }
                } 
                else
                {
                    // Anonymous users have no email to verify, so only non-anonymous, unverified
                    // users take this branch. It does not write userByAuth, so the cached user
                    // stays as it was.
                    if(user != null && !user.IsAnonymous && !user.IsEmailVerified)
                    {
                // Because the unverified user was never cached, the SignOut below leads to an
                // event where, if the cache was null, cache and current user are both null. That
                // event is ignored, so no OnLogout is raised.
                if(!isRegistering){ 
                
                    user.SendEmailVerificationAsync().ContinueWithOnMainThread(task => {
                    var str = "Email Verification";
                      if (task.IsCanceled) {
                          Debug.Log(str + " canceled.");
                      } else if (task.IsFaulted) {
                          Debug.Log(str + " encounted an error.");
                          foreach (Exception exception in task.Exception.Flatten().InnerExceptions) {
                              string authErrorCode = "";
                              FirebaseException firebaseEx = exception as FirebaseException;
                              // Each Firebase error from the failed send raises OnLoginError with
                              // its message, and LogIn shows its error modal for it.
                              if (firebaseEx != null) {
                                  authErrorCode = String.Format("AuthError.{0}: ",
                                    ((AuthError)firebaseEx.ErrorCode).ToString());
                                    OnLoginError?.Invoke(firebaseEx.Message); 
                              }
                             Debug.Log(authErrorCode + exception.ToString());
                              
                          }
                      }
                      // The unverified user is signed out either way; only a sent mail tells the
                      // user to verify.
                      if (task.IsCompleted) {
                          bool sent = !task.IsCanceled && !task.IsFaulted;
                          if (sent) OnAccountNotVerified?.Invoke();
                          FirebaseAuth.DefaultInstance.SignOut();
                          if (sent) Debug.Log("Verification email sent....");
                      }
                      
                    });
                    }
                else{
                    // Registration already sends its own mail in HandleRegisterWithUser, so this
                    // skips one send and clears the flag for later sign-ins.
                    isRegistering = false;
                    }
                
                }
                else
                {
                    // Verified, or signed-out, users: the user is cached, null after a sign-out, and
                    // only a non-null one is reported as signed in.
                    userByAuth [senderAuth.App.Name]= user ;
                    if(user != null ){

                    // CurrentUser differs from the cache and is non-null here, so signedIn is true
                    // whenever this point is reached.
                    if(signedIn){
                        Debug.Log("AuthStateChanged Signed in " + user.UserId);
                        OnLoginSucceeded?.Invoke(user);
                        isSignedIn = true;
                        FirebaseAnalytics.LogEvent(FirebaseAnalytics.EventLogin);
                        CheckUser();
                    }
                }
                }
                }
            }
        }

        // Track ID token changes.
        private void IdTokenChanged(object sender, EventArgs eventArgs){
            FirebaseAuth senderAuth = sender as FirebaseAuth;
            // The guard drops events from other FirebaseAuth instances and events with no
            // signed-in user. Passing false to TokenAsync asks for the ID token without forcing a
            // refresh.
            if (senderAuth == auth && senderAuth.CurrentUser != null && !fetchingToken) {
                fetchingToken = true;
                senderAuth.CurrentUser.TokenAsync(false).ContinueWithOnMainThread(
                task => {
                    fetchingToken = false;
                    apiToken = task.Result;
                    OnTokenReady?.Invoke();
                });
            }
        }
        


        /// <summary>
        /// Returns the handler's continuation. A successful sign-in is reported by AuthStateChanged
        /// through OnLoginSucceeded, not by these handlers. Failures raise OnLoginError through
        /// LogTaskCompletion.
        /// </summary>
        public Task SigninWithEmailAsync(String email, String password){
            
            if (signInAndFetchProfile) {
                return auth.SignInAndRetrieveDataWithCredentialAsync(
                    EmailAuthProvider.GetCredential(email, password)).ContinueWithOnMainThread(
                    HandleSignInWithSignInResult);
            } else {
                return auth.SignInWithCredentialAsync(
                    EmailAuthProvider.GetCredential(email, password)).ContinueWithOnMainThread(
                    HandleSignInWithUser);
            }
        }

        public Task RegisterWithEmailAsync(String email, String password){
            // Set before the request starts so it is already true when the state change from
            // creating the account reaches AuthStateChanged.
            isRegistering = true;
            return auth.CreateUserWithEmailAndPasswordAsync(email, password).ContinueWithOnMainThread(
            HandleRegisterWithUser);
        }

        public Task LoginAnonymously(){
            Debug.Log("Loging in Anonymously");
            // Unlike the email path, success is reported here, through HandleLoginAnonymously.
            return auth.SignInAnonymouslyAsync().ContinueWithOnMainThread(
               HandleLoginAnonymously);
        }

        private void HandleSignInWithUser(Task<FirebaseUser> task) {
            if (LogTaskCompletion(task, "Sign-in")) {
                
                Debug.Log(String.Format("{0} signed in", task.Result.DisplayName));
            }
        }
        
        private void HandleSignInWithSignInResult(Task<SignInResult> task) {
            if (LogTaskCompletion(task, "Sign-in")) {
                DisplaySignInResult(task.Result, 1);
            }
            
        }

        /// <summary>
        /// On success the verification mail is sent, and OnRegisterSucceeded is raised when that
        /// send finishes, whether it succeeded or not. The log line then reports the registration
        /// task, not the send.
        /// </summary>
        private void HandleRegisterWithUser(Task<FirebaseUser> task) 
        {
            if (task.IsCanceled || task.IsFaulted)
            {
                // Cleared here because no account was created, so no state change will arrive to
                // clear it.
                isRegistering = false;
                LogTaskCompletion(task, "Register");
                return;
            }

            //Verify email 
             task.Result.SendEmailVerificationAsync().ContinueWithOnMainThread(task2 =>{
                   OnRegisterSucceeded?.Invoke();
                   LogTaskCompletion(task, "Register");
              });
          
        }

        private void HandleLoginAnonymously(Task<FirebaseUser> task) 
        {
            // Only a completed sign-in is reported; a failed one is logged and raises OnLoginError.
            if (LogTaskCompletion(task, "Login Anonymously"))
                OnLoginSucceeded?.Invoke(task.Result);
             
        }
        
        /// <summary>
        /// Returns true only for a task that finished without being canceled or faulting.
        /// IsCompleted is also true for canceled and faulted tasks, which is why those are tested
        /// first. Each FirebaseException among the flattened inner exceptions raises OnLoginError,
        /// so one failure can raise it more than once.
        /// </summary>
        protected bool LogTaskCompletion(Task task, string operation){
            bool complete = false;
            
              if (task.IsCanceled) {
                    Debug.Log(operation + " canceled.");
              } else if (task.IsFaulted) {
                    Debug.Log(operation + " encounted an error.");
                    foreach (Exception exception in task.Exception.Flatten().InnerExceptions) {
                        
                        string authErrorCode = "";
                        FirebaseException firebaseEx = exception as FirebaseException;
                        if (firebaseEx != null) {
                            // The numeric Firebase error code is cast to AuthError so the log
                            // shows its enum name as a prefix.
                            authErrorCode = String.Format("AuthError.{0}: ",
                              ((AuthError)firebaseEx.ErrorCode).ToString());

                            OnLoginError?.Invoke(firebaseEx.Message); 
                        }
                        Debug.Log(authErrorCode + exception.ToString());
                       
                        
                    }
            } else if (task.IsCompleted) {
                Debug.Log(operation + " completed");
                complete = true;    
                
                       
            }
            return complete;
        }

        protected void DisplaySignInResult(SignInResult result, int indentLevel) {
            // Two spaces per level: with level 1, as HandleSignInWithSignInResult passes, the
            // header lines get two spaces and the user-info lines four.
            string indent = new String(' ', indentLevel * 2);
            var metadata = result.Meta;
            if (metadata != null) {
              Debug.Log(String.Format("{0}Created: {1}", indent, metadata.CreationTimestamp));
              Debug.Log(String.Format("{0}Last Sign-in: {1}", indent, metadata.LastSignInTimestamp));
            }
            var info = result.Info;
            if (info != null) {
              Debug.Log(String.Format("{0}Additional User Info:", indent));
              Debug.Log(String.Format("{0}  User Name: {1}", indent, info.UserName));
              Debug.Log(String.Format("{0}  Provider ID: {1}", indent, info.ProviderId));
            }
        }
    }
}   
