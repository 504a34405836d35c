/*
 * Runs the Init scene's startup as a chain of static events: Firebase start-up, config download,
 * version and maintenance checks, asset and database downloads, and a mobile anonymous login when
 * no user is known. The chain ends by loading Menu and unloading Init. Each step subscribes to the
 * next event before making the call that raises it, so an event raised right away is not missed.
 * Handlers unsubscribe themselves or in a later step, so none is left attached. The status text
 * shows the current stage in Spanish.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Firebase.Auth;
using UnityEngine;
using EvdaVo;
using EvdaVo.Auth;
using EvdaVo.Components;
using EvdaVo.Database;
using EvdaVo.Widgets;
using UnityEngine.SceneManagement;
using UnityEngine.UI;
using System.Linq;
using TMPro;
using EvdaVo.Models;

public class InitGame : MonoBehaviour
{
    [SerializeField]
    GameObject _loading;
    [SerializeField]
    TMP_Text _status;
    /// <summary>
    /// True only when OnAssetsDownloading fired and the progress handler was attached;
    /// AssetsDownloaded uses it to decide whether to detach that handler.
    /// </summary>
    bool downloadedAssets;

    void Awake()
    {
        AuthController.OnFirebaseInitialized += FirebaseInitialized;

        _status.text = "INICIALIZANDO";
        AuthController.Instance.RunFirebase();
    }

    void FirebaseInitialized ()
    {
        Debug.Log("Firebase Initialized");
        AuthController.OnFirebaseInitialized -= FirebaseInitialized;

        _status.text ="DESCARGANDO CONFIGURACIÓN";
        RemoteConfigController.OnConfigReady += ConfigReady;
        RemoteConfigController.Instance.DownloadConfig();
    }

    private void ConfigReady()
    {
        Debug.Log("Config ready");
        RemoteConfigController.OnConfigReady -= ConfigReady;

        Debug.Log("Let's clean the cache");

        Debug.Log("Check Version");
        // A failed check shows its message and hides the spinner. The chain stops there, and
        // nothing in this class retries.
        if (!CheckVersion()) { RejectVersion(); return; }

        if (!CheckMaintenance()) { RejectMaintenance(); return; }

        _status.text = "REVISANDO AREAS";
        // Both handlers are attached because AssetsDownloaded works whether or not
        // AssetsDownloading fired first.
        AssetDownloader.OnAssetsDownloading += AssetsDownloading;
        AssetDownloader.OnAssetsDownloaded += AssetsDownloaded;
        StartCoroutine(AssetDownloader.Instance.DownloadAssets());
    }

    List<string> GetVersions(Dictionary<string, object> versions, string key)
    {
        var stringList = new List<string>();

        // The config value must be enumerable, and each item is compared as its ToString text. A
        // plain string value would be split into single characters.
        foreach (var item in ((IEnumerable)versions[key]).Cast<object>())
        {
            stringList.Add(item.ToString());
        }

        return stringList;
    }

    void RejectVersion ()
    {
        _status.text = "POR FAVOR, ACTUALIZA TU APLICACIÓN";
        _loading.SetActive(false);
    }

    void RejectMaintenance ()
    {
        _status.text = "MANTENIMIENTO EN PROCESO";
        _loading.SetActive(false);
    }

    bool CheckMaintenance ()
    {
        bool allow = !RemoteConfigController.Instance.InMaintenance;

        if (allow)
        {
            Debug.Log("We are not in maintenance, let's proceed");
        }

        return allow;
    }

    bool CheckVersion ()
    {
        bool allow = false;
        string version = Application.version;
        Dictionary<string, object> versions = RemoteConfigController.Instance.config;

        // Get platform as string
        string platform = "";

        Debug.Log("Switching on platform");
        switch (Application.platform)
        {
            case (RuntimePlatform.WindowsEditor):
            case (RuntimePlatform.WindowsPlayer):
                platform = "windows_versions";
                break;
            case (RuntimePlatform.OSXEditor):
            case (RuntimePlatform.OSXPlayer):
                platform = "osx_versions";
                break;
            case (RuntimePlatform.IPhonePlayer):
                platform = "ios_versions";
                break;
            case (RuntimePlatform.Android):
                platform = "android_versions";
                break;
            default:
                Debug.Log("No platform matched the result");
                break;

        }

        // Platforms outside the switch, a missing key or a null list all leave allow false, so the
        // version is rejected. The match is exact text: version 1.2.0 passes only if the list
        // holds "1.2.0", not "1.2".
        if (!string.IsNullOrEmpty(platform) && versions.ContainsKey(platform) && versions[platform] != null)
        {
            if (GetVersions(versions, platform).Contains(version))
            {
                allow = true;
            }
        }

        return allow;
    }

    void AssetsDownloading()
    {
        downloadedAssets = true;
        _status.text = "DESCARGANDO AREAS";
        AssetDownloader.OnProgressUpdate += AssetsProgress;
    }

    void AssetsProgress(float progress)
    {
        // Progress is shown as a rounded percent, e.g. 42.6 becomes "DESCARGANDO AREAS: 43%".
        _status.text = "DESCARGANDO AREAS: " + Mathf.Round(progress) + "%";
    }

    void AssetsDownloaded()
    {
        if (downloadedAssets)
        {
            AssetDownloader.OnProgressUpdate -= AssetsProgress;
        }

        AssetDownloader.OnAssetsDownloading -= AssetsDownloading;
        AssetDownloader.OnAssetsDownloaded -= AssetsDownloaded;

        _status.text = "DESCARGANDO EVENTOS";
        // DataReady stays subscribed until Ready removes it.
        DataController.OnDataReady += DataReady;
        DataController.Instance.DownloadDatabase();
    }

    void DataReady()
    {
        _status.text = "FINALIZANDO";
        // Check if we need to login anonymously for mobile devices.
        if (VMCurrentUser.Instance.vmUser == null)
        {
            // Only a mobile device without a user logs in anonymously and waits for AnonLogin;
            // desktop goes to Menu with no user.
            if (DataController.Instance.isMobile)
            {
                AuthController.OnLoginSucceeded += AnonLogin;
                AuthController.Instance.LoginAnonymously();

            }
            else
            {
                StartCoroutine(Ready());
            }
        } else
        {
            StartCoroutine(Ready());
        }
    }

    void AnonLogin (FirebaseUser firebaseUser)
    {
        AuthController.OnLoginSucceeded -= AnonLogin;
        StartCoroutine(Ready());
    }

    IEnumerator Ready ()
    {
        // Unsubscribed before the load, because loading Menu in single mode destroys this object
        // and ends the coroutine.
        DataController.OnDataReady -= DataReady;

        var asyncLoad = SceneManager.LoadSceneAsync("Menu");

        while (!asyncLoad.isDone)
            yield return null;

        SceneManager.UnloadSceneAsync("Init");
    }
}
