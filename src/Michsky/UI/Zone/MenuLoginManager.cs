/*
 * Drives the splash screen through login. Start shows the splash, asks AuthController to check for
 * an existing user and plays the login-in animation. A login success then either hands off to the
 * home panel or, while the database is still loading, leaves the splash on its loading animation.
 * LoginMenu and LoginScreenCheck are public entry points that Start does not call.
 */
using UnityEngine;
using UnityEngine.SceneManagement;
using EvdaVo.Auth;
using EvdaVo.Database;
using Firebase.Auth;

namespace Michsky.UI.Zone
{
    public class MenuLoginManager : MonoBehaviour
    {
        [Header("RESOURCES")]
        public GameObject splashScreen;
        public GameObject homePanel;
        public Animator backgroundAnimator;
        Animator splashScreenAnimator;
        Animator homePanelAnimator;
        BlurManager bManager;
        TimedAction ssTimedAction;
        /// <summary>
        /// Stays false until the first LoginMenu call or a login success, so the first LoginMenu
        /// call always replays the login-in animation, even for a user who is already signed in.
        /// </summary>
        bool initialized;

        [Header("SETTINGS")]
        public bool disableSplashScreen = false;
        public bool enableLoginScreen = false;

        // Start is called before the first frame update
        void Start()
        {
            AuthController.OnLoginSucceeded += LoginSucceeded;
            bManager = gameObject.GetComponent<BlurManager>();
            homePanelAnimator = homePanel.GetComponent<Animator>();
            splashScreenAnimator = splashScreen.GetComponent<Animator>();
            ssTimedAction = splashScreen.GetComponent<TimedAction>();
            splashScreen.SetActive(true);
            bManager.BlurOutAnim();
            // The success handler is attached above before this check runs, so a success raised by
            // the check can reach LoginSucceeded.
            AuthController.Instance.CheckUser();
            splashScreenAnimator.Play("Login Screen In");
        }

        void OnDestroy()
        {
            AuthController.OnLoginSucceeded -= LoginSucceeded;
        }
        

        public void LoginMenu()
        {
            if (initialized && AuthController.Instance.isSignedIn)
            {
                splashScreenAnimator.Play("Login Screen Out");
                GoToMainMenu();
            }
            else
            {
                initialized = true;
                splashScreenAnimator.Play("Login Screen In");

            }
        }

        public void LoginSucceeded(FirebaseUser user)
        {
            initialized = true;

            // With the data ready, the home panel takes over at once; otherwise the splash drops
            // to its loading animation.
            if (DataController.Instance.isDataReady)
            {
                splashScreenAnimator.Play("Login Screen Out");
                GoToMainMenu();
            }
            else
            {
                splashScreenAnimator.Play("Login Screen Out");
                splashScreenAnimator.Play("Loading");
            }
        }

        public void GoToMainMenu()
        {
            homePanelAnimator.Play("Wait");
        }

        public void LoginScreenCheck()
        {
            if (enableLoginScreen)
            {
                splashScreenAnimator.Play("Login Screen In");
            }
            else
            {
                splashScreenAnimator.Play("Loading");
                // The splash screen's TimedAction is started only on this path, when no login
                // screen is shown.
                ssTimedAction.StartIEnumerator();
            }
        }
    }
}
