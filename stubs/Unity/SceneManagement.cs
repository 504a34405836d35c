// Stand-in for Unity (headless): scene loading. A scene is what the builder the host registered under
// its name creates; loads and unloads are applied at the start of the next frame, as in Unity.
using System;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    /// <summary>
    /// Scene wraps an Engine.SceneData and compares by that reference, while SceneManager leaves
    /// Engine.ddolScene out of sceneCount and name lookups and passes every load and unload to
    /// Engine.QueueSceneOp.
    /// </summary>
    public enum LoadSceneMode { Single = 0, Additive = 1 }

    public struct Scene
    {
        readonly Engine.SceneData data;
        internal Scene(Engine.SceneData data) { this.data = data; }
        public string name => data?.name;
        public bool isLoaded => data != null && data.isLoaded;
        public bool IsValid() => data != null;
        public int handle => data?.handle ?? 0;
        public static bool operator ==(Scene a, Scene b) => a.data == b.data;
        public static bool operator !=(Scene a, Scene b) => a.data != b.data;
        public override bool Equals(object o) => o is Scene s && s.data == data;
        public override int GetHashCode() => handle;
    }

    public static class SceneManager
    {
        public static int sceneCount => Engine.scenes.Count(s => s != Engine.ddolScene);
        public static Scene GetActiveScene() => new Scene(Engine.activeScene);
        public static Scene GetSceneByName(string name) => new Scene(Engine.scenes.Find(s => s.name == name && s != Engine.ddolScene));

        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.QueueSceneOp(sceneName, mode, false);
        public static AsyncOperation LoadSceneAsync(string sceneName) => LoadSceneAsync(sceneName, LoadSceneMode.Single);
        public static AsyncOperation LoadSceneAsync(string sceneName, LoadSceneMode mode) => Engine.QueueSceneOp(sceneName, mode, false);
        public static AsyncOperation UnloadSceneAsync(string sceneName) => Engine.QueueSceneOp(sceneName, LoadSceneMode.Single, true);
        public static AsyncOperation UnloadSceneAsync(Scene scene) => UnloadSceneAsync(scene.name);
    }
}
