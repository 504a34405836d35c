/*
 * Shows a blurred loading splash while AuthController starts Firebase, then loads the next scene
 * one second after the initialized event. That scene is Login on desktop and DataManager on
 * mobile. The handler is attached before RunFirebase is called and detached in OnDestroy, so the
 * static event never targets this component after it is destroyed.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using EvdaVo.Auth;

namespace Michsky.UI.Zone
{
    public class MenuSplashManager : MonoBehaviour
    {
        [Header("RESOURCES")]
        public GameObject splashScreen;
        public Animator backgroundAnimator;
        Animator splashScreenAnimator;
        BlurManager bManager;

        [Header("SETTINGS")]
        public bool disableSplashScreen = false;
        public bool enableLoginScreen = false;

        //Main Menu Start
        void Start()
        {
            AuthController.OnFirebaseInitialized += LoginMenu;
            bManager = gameObject.GetComponent<BlurManager>();
            splashScreenAnimator = splashScreen.GetComponent<Animator>();
            splashScreen.SetActive(true);
            bManager.BlurOutAnim();
            splashScreenAnimator.Play("Loading");
            AuthController.Instance.RunFirebase();
        }

        void OnDestroy()
        {
            AuthController.OnFirebaseInitialized -= LoginMenu;
        }
        //Main Menu End

        public void LoginMenu()
        {
            Debug.Log("All set, go to login screen");
            StartCoroutine(Change());
        }

        IEnumerator Change()
        {
            yield return new WaitForSeconds(1);
            // Mobile builds skip the Login scene and go straight to DataManager.
            if (!Application.isMobilePlatform)
            {
                SceneManager.LoadScene("Login");
            }
            else SceneManager.LoadScene("DataManager");
        }
    }
}
