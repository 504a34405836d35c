using System.Collections;
using UnityEngine;
using UnityEngine.AddressableAssets;

namespace EvdaVo
{
    /// <summary>
    /// Downloads the Addressables content of the areas (label "areas") when it is not cached yet.
    /// </summary>
    public class AssetDownloader : MonoBehaviour
    {
        public static event System.Action OnAssetsDownloading;
        public static event System.Action OnAssetsDownloaded;
        public static event System.Action<float> OnProgressUpdate;

        #region Singleton
        static AssetDownloader _instance;

        public static AssetDownloader Instance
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
        /// Reports progress from 0 to 100 each frame while downloading; OnAssetsDownloaded is raised
        /// whether or not there was anything to download.
        /// </summary>
        public IEnumerator DownloadAssets()
        {
            var sizeHandle = Addressables.GetDownloadSizeAsync("areas");
            yield return sizeHandle;

            if (sizeHandle.Result > 0)
            {
                OnAssetsDownloading?.Invoke();
                var download = Addressables.DownloadDependenciesAsync("areas");

                while (!download.IsDone)
                {
                    OnProgressUpdate?.Invoke(download.PercentComplete * 100);
                    yield return null;
                }

                OnProgressUpdate?.Invoke(100);
            }

            OnAssetsDownloaded?.Invoke();
        }
    }
}
