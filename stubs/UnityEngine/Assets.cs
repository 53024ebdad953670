// Stand-in for the Unity engine: ScriptableObject and asset bundles. A bundle holds no assets of its
// own: LoadAsset answers as Resources.Load does for a name with no file (a blank placeholder).
using System;

namespace UnityEngine
{
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            ScriptableObject so = (ScriptableObject)Cloner.Blank(type);
            so.name = "";
            return so;
        }
    }

    public class AssetBundle : Object
    {
        internal AssetBundle()
        {
        }

        public static AssetBundleCreateRequest LoadFromFileAsync(string path)
        {
            AssetBundleCreateRequest request = new AssetBundleCreateRequest();
            Runtime.CompleteLater(request, () => request.bundle = LoadFromFile(path));
            return request;
        }

        /// <summary>A bundle from a file; null when there is no such file, as Unity answers.</summary>
        public static AssetBundle LoadFromFile(string path) =>
            System.IO.File.Exists(path) ? new AssetBundle { name = System.IO.Path.GetFileName(path) } : null;

        /// <summary>The bundle's main asset: the placeholder named like the bundle.</summary>
        public Object mainAsset => Resources.Load(name, typeof(GameObject));

        public bool Contains(string name) => false;

        public Object LoadAsset(string name) => LoadAsset(name, typeof(GameObject));

        public T LoadAsset<T>(string name) where T : Object => (T)LoadAsset(name, typeof(T));

        public Object LoadAsset(string name, Type type) => Resources.Load(name, type);

        public AssetBundleRequest LoadAssetAsync(string name) => LoadAssetAsync(name, typeof(GameObject));

        public AssetBundleRequest LoadAssetAsync(string name, Type type)
        {
            AssetBundleRequest request = new AssetBundleRequest();
            Runtime.CompleteLater(request, () => request.loaded = LoadAsset(name, type));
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
