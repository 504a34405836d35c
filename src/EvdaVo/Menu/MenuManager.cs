/*
 * Drives the menu scene's splash, language, login and main panels by playing Animator states.
 * Awake shows the splash and, once unused assets are unloaded, either asks for a language or goes
 * on to LanguageSelected. LanguageSelected routes on DataController.isMobile and the Firebase
 * user, either showing the main panels or waiting for a login. A successful login reloads the Menu
 * scene, and a logout goes back to the language or login screen. Start and OnDestroy add and
 * remove the event handlers.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using TMPro;
using EvdaVo.Database;
using static EvdaVo.Auth.AuthController;
using Firebase.Analytics;
using Firebase.Auth;

namespace EvdaVo.Menu
{
    public class MenuManager : MonoBehaviour
    {
        [Header("RESOURCES")]
        public GameObject splashScreen;
        public GameObject mainPanels;
        public GameObject homePanel;
        public GameObject modalWindows;
        public Animator backgroundAnimator;
        /// <summary>
        /// Cached in Awake from the public objects; every later method assumes Awake has already
        /// run.
        /// </summary>
        private Animator splashScreenAnimator;
        private Animator mainPanelsAnimator;
        private Animator homePanelAnimator;

        private BlurManager bManager;

        /// <summary>
        /// Static, so it is not tied to any one instance; LanguageSelected raises it.
        /// </summary>
        public static System.Action OnMenuChange;

        [Header("SETTINGS")]
        public bool enableLoginScreen;


        /// <summary>
        /// Awake is async void, so everything after the await runs once the unload finishes. Start,
        /// and with it the OnDataReady subscription, may run before that point.
        /// </summary>
        async void Awake()
        {
            Cursor.visible = true;
            Cursor.lockState = CursorLockMode.None;
            
            bManager = gameObject.GetComponent<BlurManager>();
            splashScreenAnimator = splashScreen.GetComponent<Animator>();
            mainPanelsAnimator = mainPanels.GetComponent<Animator>();
            homePanelAnimator = homePanel.GetComponent<Animator>();

            // These groups are switched on here so their animators can be driven below.
            modalWindows.SetActive(true);
            mainPanels.SetActive(true);
            splashScreen.SetActive(true);

            backgroundAnimator.Play("Switch");
            splashScreenAnimator.Play("Loading");
            // Child 0 of the background is shown again here; it is hidden while the language
            // picker is up.
            if (!backgroundAnimator.gameObject.transform.GetChild(0).gameObject.activeSelf)
                backgroundAnimator.gameObject.transform.GetChild(0).gameObject.SetActive(true);

            await Resources.UnloadUnusedAssets();

            mainPanelsAnimator.Play("Invisible");
            homePanelAnimator.Play("Wait");
            // Only a known user with an empty language gets the picker. A null vmUser or a set
            // language goes straight to LanguageSelected.
            if (VMCurrentUser.Instance.vmUser != null && string.IsNullOrEmpty(VMCurrentUser.Instance.vmUser.Language))
            {
                splashScreenAnimator.Play("Select Language In");
                backgroundAnimator.gameObject.transform.GetChild(0).gameObject.SetActive(false);
            } 
            else {
                LanguageSelected();
            }
        }

        void Start()
        {
            // When data becomes ready, the language picker animation plays whatever state the
            // splash is in.
            DataController.OnDataReady += DataIsReady;
            enableLoginScreen = DataController.Instance.isMobile;
            EvdaVo.Auth.AuthController.OnLogout += LogoutSucceeded;
        }

        void OnDestroy()
        {
            DataController.OnDataReady -= DataIsReady;
            // LoginSucceeded may have been added by LanguageSelected or LogoutSucceeded, so it is
            // removed here along with the rest.
            EvdaVo.Auth.AuthController.OnLoginSucceeded -= LoginSucceeded;
            EvdaVo.Auth.AuthController.OnLogout -= LogoutSucceeded;
        }

        public void DataIsReady()
        {
            splashScreenAnimator.Play("Select Language In");
        }
        
        /// <summary>
        /// LoadScene in its default single mode replaces the loaded scenes, so this object's
        /// OnDestroy removes its handlers before the new menu's Awake runs.
        /// </summary>
        public void LoginSucceeded(FirebaseUser user)
        {
            SceneManager.LoadScene("Menu");
        }

        public void LogoutSucceeded()
        {
            backgroundAnimator.Play("Switch");
            
            mainPanelsAnimator.Play("Invisible");
            homePanelAnimator.Play("Wait");

            // With no current language, the normal language flow decides what to show; otherwise
            // mobile goes back to the picker and desktop to the login screen.
            if(DataController.Instance._currentLanguage == null)
            {
                LanguageSelected();
            }
            else if (DataController.Instance.isMobile)
            {
                splashScreenAnimator.Play("Select Language In");
            }
            else
            {
                splashScreenAnimator.Play("Login Screen In");
                // A menu opened with a user signed in has no login callback yet; one is kept, so
                // signing in again reloads the scene.
                EvdaVo.Auth.AuthController.OnLoginSucceeded -= LoginSucceeded;
                EvdaVo.Auth.AuthController.OnLoginSucceeded += LoginSucceeded;
            }
        }

        /// <summary>
        /// Four cases follow. Mobile with a user and desktop with a user show the main panels.
        /// Mobile without a user signs in anonymously, and desktop without a user shows the login
        /// screen, both waiting for LoginSucceeded. On mobile with a user, OnMenuChange is raised
        /// twice: once above and once in that branch.
        /// </summary>
        public void LanguageSelected()
        {
            splashScreenAnimator.Play("Select Language Out");
            OnMenuChange?.Invoke();
            
            FirebaseUser currentUser = FirebaseAuth.DefaultInstance.CurrentUser;

            if (DataController.Instance.isMobile && currentUser != null)
            {
                Debug.Log("Is Mobile and has user");
                splashScreenAnimator.Play("Out");
                    
                mainPanelsAnimator.Play("Start");
                homePanelAnimator.Play("Panel In");
                backgroundAnimator.Play("Switch");

                OnMenuChange?.Invoke();
            }
            else if (DataController.Instance.isMobile && currentUser == null)
            {
                Debug.Log("Is Mobile and has no user");
                
                // A successful anonymous sign-in reaches LoginSucceeded, which reloads the Menu
                // scene.
                EvdaVo.Auth.AuthController.Instance.LoginAnonymously();
                EvdaVo.Auth.AuthController.OnLoginSucceeded += LoginSucceeded;
            }
            else if (!DataController.Instance.isMobile && currentUser != null)
            {
                Debug.Log("Is not Mobile and has user");
                splashScreenAnimator.Play("Out");
                
                mainPanelsAnimator.Play("Start");
                homePanelAnimator.Play("Panel In");
                backgroundAnimator.Play("Switch");
            }
            else if (!DataController.Instance.isMobile && currentUser == null)
            {
                Debug.Log("Is not Mobile and has no user");
                splashScreenAnimator.Play("Login Screen In");
                // Unlike LogoutSucceeded, this adds the handler without removing it first.
                EvdaVo.Auth.AuthController.OnLoginSucceeded += LoginSucceeded;
            }
        }
    }
}
