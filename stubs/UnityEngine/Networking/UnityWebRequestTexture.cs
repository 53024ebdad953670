// Stand-in for the Unity engine: the UnityWebRequest makers for textures and asset bundles.
namespace UnityEngine.Networking
{
    public static class UnityWebRequestTexture
    {
        public static UnityWebRequest GetTexture(string uri) => new UnityWebRequest(uri, "GET", new DownloadHandlerTexture(), null);
    }

    // No download cache in this stand-in: version and CRC are taken and not checked.
    public static class UnityWebRequestAssetBundle
    {
        public static UnityWebRequest GetAssetBundle(string uri, uint crc) => new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(uri), null);

        public static UnityWebRequest GetAssetBundle(string uri, uint version, uint crc) => new UnityWebRequest(uri, "GET", new DownloadHandlerAssetBundle(uri), null);
    }
}
