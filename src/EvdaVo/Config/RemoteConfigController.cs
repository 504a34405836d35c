using System.Collections.Generic;
using UnityEngine;
using Firebase.Firestore;
using Firebase.Extensions;

namespace EvdaVo
{
    /// <summary>
    /// Reads the remote configuration from the Firestore document config/remote: accepted versions
    /// per platform, the maintenance flag, the video host key and the IP check URLs.
    /// </summary>
    public class RemoteConfigController : MonoBehaviour
    {
        public static event System.Action OnConfigReady;

        public Dictionary<string, object> config = new Dictionary<string, object>();
        public bool InMaintenance;
        public string VimeoKey;

        #region Singleton
        static RemoteConfigController _instance;

        public static RemoteConfigController Instance
        {
            get { return _instance; }
        }

        void Awake()
        {
            if (_instance == null)
            {
                _instance = this;
            }
        }
        #endregion

        /// <summary>
        /// Reads the document and raises OnConfigReady on the main thread once the values are set.
        /// </summary>
        public void DownloadConfig()
        {
            FirebaseFirestore.DefaultInstance.Collection("config").Document("remote").GetSnapshotAsync()
                .ContinueWithOnMainThread(task => {
                    config = task.Result.ToDictionary();
                    InMaintenance = config.ContainsKey("maintenance") && (bool)config["maintenance"];
                    VimeoKey = config.ContainsKey("vimeo_key") ? config["vimeo_key"].ToString() : "";
                    OnConfigReady?.Invoke();
                });
        }
    }
}
