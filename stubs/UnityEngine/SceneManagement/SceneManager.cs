// Stand-in for UnityEngine.SceneManagement and AssetBundle: scenes are builders the host registers
// by name; bundles are contents the host registers under a file path.
using System.Collections.Generic;
using System.Linq;

namespace UnityEngine.SceneManagement
{
    public enum LoadSceneMode { Single, Additive }

    public static class SceneManager
    {
        public static void LoadScene(string sceneName) => LoadScene(sceneName, LoadSceneMode.Single);
        public static void LoadScene(string sceneName, LoadSceneMode mode) => Engine.LoadScene(sceneName, mode);
    }
}

namespace UnityEngine
{
    public class AssetBundle : Object
    {
        internal static readonly Dictionary<string, AssetBundle> registered = new Dictionary<string, AssetBundle>();
        readonly Dictionary<string, Object> assets = new Dictionary<string, Object>();
        readonly List<string> scenePaths = new List<string>();

        /// <summary>Host: a bundle holding these assets (by name) and scenes (registered scene names) at this path.</summary>
        public static AssetBundle Register(string path, IDictionary<string, Object> assets, params string[] scenes)
        {
            var bundle = new AssetBundle();
            if (assets != null) foreach (var a in assets) bundle.assets[a.Key] = a.Value;
            bundle.scenePaths.AddRange(scenes);
            registered[path] = bundle;
            return bundle;
        }

        public static AssetBundle LoadFromFile(string path) => registered.TryGetValue(path, out var b) && !b.loaded ? b.Loaded() : null;

        bool loaded;
        AssetBundle Loaded() { loaded = true; return this; }

        public string[] GetAllAssetNames() => assets.Keys.ToArray();
        public string[] GetAllScenePaths() => scenePaths.ToArray();
        public T LoadAsset<T>(string name) where T : Object => assets.TryGetValue(name, out var a) ? a as T : null;

        public void Unload(bool unloadAllLoadedObjects)
        {
            loaded = false;
        }
    }
}
