/*
 * Shows a blurred loading splash while the database downloads, then switches to the Menu scene one
 * second after DataController signals that the data is ready. Start subscribes to the ready event
 * before requesting the download, so a signal raised during that request still reaches MainMenu.
 * OnDestroy removes the handler so the static event stops calling into this component once it is
 * gone.
 */
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;
using EvdaVo.Database;

namespace Michsky.UI.Zone
{
    public class MenuDataManager : MonoBehaviour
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
            DataController.OnDataReady += MainMenu;
            bManager = gameObject.GetComponent<BlurManager>();
            splashScreenAnimator = splashScreen.GetComponent<Animator>();
            splashScreen.SetActive(true);
            bManager.BlurOutAnim();
            splashScreenAnimator.Play("Loading");
            Run();
        }

        void Run()
        {
            DataController.Instance.DownloadDatabase();
        }

        void OnDestroy()
        {
            DataController.OnDataReady -= MainMenu;
        }
        //Main Menu End

        //Load into MainMenu
        public void MainMenu()
        {
            StartCoroutine(Change());
        }

        IEnumerator Change()
        {
            // WaitForSeconds counts scaled game time, so a time scale of zero would hold the scene
            // switch indefinitely.
            yield return new WaitForSeconds(1);
            SceneManager.LoadScene("Menu");
        }
    }
}
