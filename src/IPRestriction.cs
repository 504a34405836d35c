/*
 * Resolves the device's country once remote config is ready. It fetches the ipcheck_url page, cuts
 * the address out of its body and puts it into countrycheck_url in place of {IP_ADDRESS}. The raw
 * reply is kept as CurrentCountryCode. Both requests are synchronous, so the calling thread waits
 * until they return.
 */
using System;
using System.IO;
using System.Net;
using UnityEngine;
using EvdaVo;
using EvdaVo.Database;
using Newtonsoft.Json;
using System.Collections.Generic;

public class IPRestriction : MonoBehaviour
{
    /// <summary>
    /// Both stay empty until a lookup succeeds.
    /// </summary>
    public string Address = "";
    public string CurrentCountryCode = "";

    #region Singleton
    static IPRestriction _instance;

    public static IPRestriction Instance
    {
        get { return _instance; }
    }

    void Awake()
    {
        if (_instance == null)
        {
            _instance = this;
        }

        // Every instance subscribes, not only the one that became Instance.
        RemoteConfigController.OnConfigReady += GetCountry;
    }
    #endregion

    bool ValidateConfig (Dictionary<string, object> config)
    {
        if (!config.ContainsKey("ipcheck_url"))
        {
            return false;
        }

        if (!config.ContainsKey("countrycheck_url"))
        {
            return false;
        }

        return true;
    }

    void GetCountry()
    {
        Debug.Log("Getting the country");

        Dictionary<string, object> config = RemoteConfigController.Instance.config;

        // Missing keys return before the unsubscribe at the end, so the handler runs again on the
        // next config-ready event.
        if (!ValidateConfig(config))
        {
            return;
        }


        var request = WebRequest.Create(config["ipcheck_url"].ToString());

        // A service that can't be reached or answers an error is logged and leaves the country
        // empty, so the other config-ready handlers still run.
        try
        {
            using (WebResponse response = request.GetResponse())
            using (StreamReader reader = new StreamReader(response.GetResponseStream()))
            {
                Address = reader.ReadToEnd();
            }

            // 9 is the length of "Address: ", so a body ending in "Address: X</body>" yields X.
            var firstIPIndex = Address.IndexOf("Address: ") + 9;
            var lastIPIndex = Address.LastIndexOf("</body>");
            Address = Address.Substring(firstIPIndex, lastIPIndex - firstIPIndex);

            var countryRequest = WebRequest.Create(config["countrycheck_url"].ToString().Replace("{IP_ADDRESS}", Address));

            using (var response = countryRequest.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
            {
                CurrentCountryCode = reader.ReadToEnd();
            }
        }
        catch (WebException e)
        {
            Debug.LogError("The country could not be resolved: " + e.Message);
        }

        // We validate only on app init for now..
        RemoteConfigController.OnConfigReady -= GetCountry;
    }
}
