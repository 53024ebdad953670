// Stand-in for the Unity engine: ScriptableObject and asset bundles. A bundle holds no assets of its
// own: LoadAsset answers as Resources.Load does for a name with no file (a blank placeholder).

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)Cloner.Blank(typeof(T));
    }

    public class AssetBundle : Object
    {
        internal AssetBundle()
        {
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            // A bundle from a file; null when there is no such file, as Unity answers.
            Runtime.CompleteLater(request, () => request.bundle = System.IO.File.Exists(path) ? new AssetBundle { name = System.IO.Path.GetFileName(path) } : null);
            return request;
        }

        /// <summary>The bundle's main asset: the placeholder named like the bundle.</summary>
        public Object mainAsset => Resources.Load(name, typeof(GameObject));

        public bool Contains(string name) => false;

        public Object LoadAsset(string name) => Resources.Load(name, typeof(GameObject));

        public T LoadAsset<T>(string name) where T : Object => (T)Resources.Load(name, typeof(T));

        public AssetBundleRequest LoadAssetAsync(string name)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            Runtime.CompleteLater(request, () => request.loaded = LoadAsset(name));
            return request;
        }

        public void Unload(bool unloadAllLoadedObjects) => destroyed = true;
    }

    public sealed class AssetBundleCreateRequest : AsyncOperation
    {
        internal AssetBundle bundle;

        public AssetBundle assetBundle => bundle;
    }

    public sealed class AssetBundleRequest : AsyncOperation
    {
        internal Object loaded;

        public Object asset => loaded;
    }
}
