// Stand-in for Unity's Addressables package: locations and instances of the prefabs the host registered
// (HeadlessHost.RegisterAddressable), and a simulated content download. Plain stand-in, nothing is fetched.
using System;
using System.Collections.Generic;
using UnityEngine.ResourceManagement.AsyncOperations;
using UnityEngine.ResourceManagement.ResourceLocations;

namespace UnityEngine.AddressableAssets
{
    public static class Addressables
    {
        /// <summary>Bytes GetDownloadSizeAsync reports for a key whose content is not downloaded yet.</summary>
        public static long DownloadSize = 5 * 1024 * 1024;

        /// <summary>Frames a DownloadDependenciesAsync takes.</summary>
        public static int DownloadFrames = 5;

        static readonly HashSet<string> downloaded = new HashSet<string>();

        /// <summary>For the host and tests: every key counts as not downloaded again.</summary>
        public static void Reset() => downloaded.Clear();

        class Location : IResourceLocation
        {
            public string PrimaryKey { get; set; }
            public string InternalId => PrimaryKey;
            public Type ResourceType => typeof(GameObject);
        }

        static T Later<T>(T handle, Func<object> result) where T : AsyncOperationHandle
        {
            UnityEngine.HeadlessHost.Post(() =>
            {
                object value;
                try { value = result(); }
                catch (Exception e) { handle.Finish(null, e); return; }
                handle.Finish(value);
            });
            return handle;
        }

        /// <summary>One location when a prefab is registered under key, else none (completes next frame).</summary>
        public static AsyncOperationHandle<IList<IResourceLocation>> LoadResourceLocationsAsync(object key, Type type = null)
        {
            var locations = new List<IResourceLocation>();
            if (key != null && UnityEngine.HeadlessHost.Addressable(key.ToString()) != null)
                locations.Add(new Location { PrimaryKey = key.ToString() });
            return Later(new AsyncOperationHandle<IList<IResourceLocation>>(), () => locations);
        }

        /// <summary>Instantiates the location's prefab at position/rotation on the next frame.</summary>
        public static AsyncOperationHandle<GameObject> InstantiateAsync(IResourceLocation location, Vector3 position, Quaternion rotation, Transform parent = null)
        {
            return Later(new AsyncOperationHandle<GameObject>(), () =>
            {
                GameObject prefab = UnityEngine.HeadlessHost.Addressable(location.PrimaryKey);
                if (prefab == null) throw new InvalidOperationException("No addressable prefab under '" + location.PrimaryKey + "'");
                return parent == null ? Object.Instantiate(prefab, position, rotation) : Object.Instantiate(prefab, position, rotation, parent);
            });
        }

        /// <summary>Destroys an instance made by InstantiateAsync.</summary>
        public static bool ReleaseInstance(GameObject instance)
        {
            if (instance == null) return false;
            Object.Destroy(instance);
            return true;
        }

        public static void Release(AsyncOperationHandle handle) { }

        /// <summary>DownloadSize until a download of key completed, then 0 (completes next frame).</summary>
        public static AsyncOperationHandle<long> GetDownloadSizeAsync(object key)
        {
            string k = key?.ToString() ?? "";
            return Later(new AsyncOperationHandle<long>(), () => (object)(downloaded.Contains(k) ? 0L : DownloadSize));
        }

        /// <summary>PercentComplete rises over DownloadFrames frames; then the key counts as downloaded.</summary>
        public static AsyncOperationHandle DownloadDependenciesAsync(object key, bool autoReleaseHandle = false)
        {
            string k = key?.ToString() ?? "";
            var handle = new AsyncOperationHandle();
            int frame = 0;
            Action step = null;
            step = () =>
            {
                frame++;
                if (frame < DownloadFrames) { handle.PercentComplete = (float)frame / DownloadFrames; UnityEngine.HeadlessHost.Post(step); return; }
                downloaded.Add(k);
                handle.Finish(null);
            };
            UnityEngine.HeadlessHost.Post(step);
            return handle;
        }
    }
}
